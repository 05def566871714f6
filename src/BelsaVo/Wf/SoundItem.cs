/*
 * Defines the abstract playback contract for a sound that is identified by a resource key: play
 * (awaitable or with a callback), pause, resume, stop, position, volume, looping and error state.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace BelsaVo.Wf
{
    public abstract class SoundItem : Component
    {
        public readonly string ResKey;

        protected SoundItem(string rk)
        {
            this.ResKey = rk;
        }
        /// <summary>
        /// Divides Duration by 100 and rounds up: 250 gives 3, 200 gives 2, and 0 gives 0.
        /// </summary>
        public int Duration10 { get { return (Duration + 99) / 100; } }
        public static SoundItem Load(string path)
        {
            throw new System.NotSupportedException();
        }
        public abstract Task Play();
        public abstract void Play(Action cb);
        public abstract void Stop();
        public abstract int CurrentPosition { get; set; }
        public abstract int Duration { get; }
        public abstract string Text { get; set; }
        public abstract int Volume { get; set; }
        public abstract void Pause();
        public abstract bool IsPaused { get; }
        public abstract bool IsPlaying { get; }
        public abstract bool IsLoop { get; set; }
        public abstract bool HasError { get; }
        public abstract void Resume();
    }

}
