using System;

namespace BelsaVo
{
    /// <summary>
    /// 供WF使用的声音播放接口
    /// </summary>
    public interface ISound
    {
        /// <summary>
        /// 音量：0到100
        /// </summary>
        int Volume { get; set; }

        /// <summary>
        /// 当前位置：0-Duration
        /// </summary>
        int CurrentPosition { get; set; }

        /// <summary>
        /// 总时长
        /// </summary>
        int Duration { get; }

        /// <summary>
        /// 文本
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// 表示是否正在播放
        /// </summary>
        bool IsPlaying { get; }

        /// <summary>
        /// 表示是否已暂停
        /// </summary>
        bool IsPaused { get; }

        /// <summary>
        /// 表示是否循环播放
        /// </summary>
        bool IsLoop { get; set; }

        /// <summary>
        /// 开始播放
        /// </summary>
        void Play();

        /// <summary>
        /// 开始播放
        /// </summary>
        /// <param name="callback">播放完毕后的回调程序</param>
        void Play(Action callback);

        /// <summary>
        /// 停止播放
        /// </summary>
        void Stop();

        /// <summary>
        /// 暂停播放
        /// </summary>
        void Pause();

        /// <summary>
        /// 继续播放
        /// </summary>
        void Resume();
    }
}
