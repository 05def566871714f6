/*
 * Contract for a product element with ProductKey and PageMng properties. It adds progress
 * callbacks that take done and total counts, a cancel toggle, and failure and 激活 hooks.
 */
using BelsaVo.Wf;

namespace BelsaVo.Svg.Ds
{
    public interface IProductElm
    {
        string ProductKey { get; set; }

        /// <summary>
        /// 只是为按钮提供页面访问
        /// </summary>
        PageMng Page { get; set; }
        void 获取安装文件进度(int downloadedSize, int totalSize);
        void 获取资源文件进度(int downloadedSize, int totalSize);
        void 创建快捷方式进度(int step, int allSetps);
        void SetCancel(bool allowCancel);
        void Run安装失败();
        void Run激活();
    }
}
