namespace BelsaVo
{
    /// <summary>
    /// 显示面板。
    /// </summary>
    public interface IDisplayBox
    {
        /// <summary>
        /// 显示消息框
        /// </summary>
        /// <param name="msg">消息文本</param>
        void Display(string msg);
        /// <summary>
        /// 显示消息框，并显示已成功提示。
        /// </summary>
        /// <param name="lastMsg">最后一条消息</param>
        void DisplayOK(string lastMsg);

        /// <summary>
        /// 显示消息框，并在抬头加Error.
        /// </summary>
        /// <param name="msg">消息文本</param>
        void DisplayError(string msg);
    }
}
