/*
 * Contract with an access flag plus operations that report back through callbacks: a success
 * action, or a string on failure.
 */
using System;

namespace BelsaVo.Svg.Ds
{
    public interface ISuData
    {
        bool Is拒绝访问 { get; set; }

        void Run获取安装文件(
            string productKey,
            Action<byte[]> callback,
            Action<string> callbackIfFail
        );

        void Run重定向(int resSize, Action callbck, Action<string> callbackIfFail);

        void StartDownload(string rid, Action callbackIfSuccess, Action<string> callbackIfFail);
    }
}
