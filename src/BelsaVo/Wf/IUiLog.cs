/*
 * Hooks for a request's start, completion and awaitable failure in the UI, plus two empty marker
 * interfaces.
 */
using System.Threading.Tasks;

namespace BelsaVo.Wf
{
    /// <summary>
    /// 请求过程在界面上的提示
    /// </summary>
    public interface IUiLog
    {
        void On请求开始();
        void On请求完成();
        Task On请求失败Abort();
    }
    public interface IPageLog { }
    public interface IAutoDownload { }
}
