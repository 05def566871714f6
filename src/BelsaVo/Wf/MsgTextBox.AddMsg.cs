/*
 * Appends a message, adding a CRLF first only when the box already holds text.
 */
namespace BelsaVo.Wf
{
    public partial class MsgTextBox
    {
        /// <summary>
        /// 多行时，把消息添加为新的一行
        /// </summary>
        private void AddMsg(string msg)
        {
            AppendText(string.IsNullOrEmpty(Text) ? msg : ("\r\n" + msg));
        }
    }
}
