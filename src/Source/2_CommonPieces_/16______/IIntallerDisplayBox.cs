namespace BelsaVo.Wf.DzSetup
{
    /// <summary>
    /// 安装器显示面板。
    /// </summary>
    public interface IIntallerDisplayBox
    {
        /// <summary>
        /// 产品编码。
        /// </summary>
        string ProductKey { get; set; }

        /// <summary>
        /// 页面实例。
        /// </summary>
        PageService Page { get; }

        /// <summary>
        /// 显示进度框，用于显示更新过程
        /// </summary>
        /// <param name="总数">总数</param>
        /// <param name="已复制数">已复制数</param>
        void ShowCopyCount(int 总数, int 已复制数);

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="msg">消息文字</param>
        void ShowMsg(string msg);

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="error">消息文字</param>
        void ShowError(string error);

        /// <summary>
        /// 设置取消按钮可以使用
        /// </summary>
        /// <param name="Is允许取消">取消按钮可以使用</param>
        void SetCancel(bool Is允许取消);
    }
}
