/*
 * A multiline TextBox that serves as an ILog message view. Prompt parses leading "[...]" tags from
 * each message. It sends E and D tagged messages to Error and Debug, and otherwise appends a line.
 * With an R tag it can instead rewrite the last line, and with an O or OK tag it can instead mark
 * a recent line with "=>OK". The caret state is saved before each edit and restored after it. A
 * caret that was at the end follows the new text, and one placed elsewhere keeps its index.
 * LastPrompt remembers the last appended message, so a message made only of tags reuses it.
 */
namespace BelsaVo.Wf {
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// 一个可以显示消息的控件
    /// </summary>
    public class DisplayBox : TextBox,ILog, INoEnlarge {
        /// <summary>
        /// Set by 保存光标状态 before an edit and read by 恢复光标状态 after it.
        /// </summary>
        private bool Is操作前光标位于结尾;
        private int 操作前光标位置;
        private string LastPrompt;
        private void 保存光标状态() {
            Is操作前光标位于结尾 = this.SelectionStart == this.TextLength;
            操作前光标位置 = this.SelectionStart;
        }
        private void 恢复光标状态() {
            if (Is操作前光标位于结尾) {
                this.SelectionStart = this.TextLength;
                this.ScrollToCaret();
            } else {
                this.SelectionStart = 操作前光标位置;
            }
        }


        public DisplayBox() {
            this.Multiline = true;
            this.ScrollBars = ScrollBars.Vertical;
            // An empty ContextMenu takes the place of the TextBox's default right-click edit menu.
            ContextMenu = new ContextMenu();
        }

        /// <summary>
        /// Debug text is dropped unless a subclass overrides this.
        /// </summary>
        public virtual void Debug(string text) { }

        public virtual void Prompt(string text) {
            if (IsDisposed) return;
            if (string.IsNullOrEmpty(text)) return;
            // PrefixMng rewrites text through ref. For example, "[R] Loading: 50%" leaves text as
            // "Loading: 50%" and records the tag "R".
            var mng = new PrefixMng(ref text);
            // A message such as "[OK]" with nothing after its tags takes the previous prompt as
            // its text, so it marks that prompt done.
            if (text == "") mng.Msg = text = LastPrompt;
            var prefix = mng?.ToString();
            // ToString echoes back only tags longer than one letter, so control tags like R and O
            // are not shown in the line.
            var line = prefix + text;
            // 通过前缀修饰
            if (mng.IsError) { Error(line); return; }
            if (mng.IsDebug) { Debug(line); return; }
            保存光标状态();
            // 覆盖前面的请求中的内容：理论上只会覆盖最后一条请求，但还是用一种算法实现
            if (mng.IsRecover && 覆盖最后重复内容行(mng)) {
                LastPrompt = null;
                恢复光标状态();
                return;
            }
            // 覆盖OK状态
            if (mng.IsOK && 显示Ok(mng)) {
                LastPrompt = null;
                恢复光标状态();
                return;
            } else if(mng.IsOK) {
                // When no recent line matches, the OK mark goes on the new line itself.
                line += "=>OK";
            }
            LastPrompt = text;
            // Literal backslash-n sequences in the message become real line breaks.
            line = line.Replace("\\n", "\r\n");
            // A CRLF separator is added only when the box already has text, so the first line has
            // no blank line above it.
            AppendText(string.IsNullOrEmpty(Text) ? line : ("\r\n" + line));
            恢复光标状态();
        }

        public virtual void Error(string text) {
            if (IsDisposed) return;
            保存光标状态();
            text = "[E]" + text;
            AppendText(string.IsNullOrEmpty(Text) ? text : ("\r\n" + text));
            恢复光标状态();
        }

        /// <summary>
        /// Takes the message up to its first space, period or colon (ASCII or full-width). It then
        /// requires the last occurrence of that head in Text to begin the last line, right after
        /// the echoed prefix. For example, a last line "Loading: 10%" followed by "Loading: 50%"
        /// shares the head "Loading", so the last line is replaced.
        /// </summary>
        private bool 覆盖最后重复内容行(PrefixMng mng) {
            var msg = mng.Msg;
            if (msg == null) return false;
            var p1 = msg.IndexOfAny(new char[] { ' ', '.', '：', ':' });
            if (p1 < 0) return false;
            var left = msg.Left(p1);
            p1 = Text.LastIndexOf(left);
            if (p1 < 0) return false;
            int p2 = Text.LastIndexOf("\r\n");
            // With no CRLF present, p2 becomes -2, so p2 + 2 is index 0 and the first line can
            // match too.
            if (p2 == -1) p2--;
            if (p2 != p1 - 2 - mng.ToString().Length) return false;
            SelectionStart = p2 + 2;
            SelectionLength = TextLength - p2 + 2;
            SelectedText = mng + msg;
            SelectionLength = 0;
            return true;
        }

        private bool 显示Ok(PrefixMng prefix) {
            var msg = prefix.Msg;
            if (msg == null) return false;
            int p3 = Text.LastIndexOf(msg);
            // The message must lie near the end, starting at or after Text.Length - 3 ×
            // msg.Length. For a 10-character message, that means within the last 30 characters.
            if (p3 < 0 || p3 < Text.Length - 3 * msg.Length) return false;
            SelectionStart = p3;
            SelectionLength = msg.Length;
            SelectedText = (SelectedText + "=>OK");
            return true;
        }

        /// <summary>
        /// A list of the tags read from the head of a message, with Msg holding the remaining text.
        /// </summary>
        protected class PrefixMng : List<string> {
            public string Msg;
            public bool IsDebug => Contains("D");
            public bool IsError => Contains("E");
            public bool IsBreak => Contains("B");
            public bool IsOK => Contains("O");
            public bool IsRecover => Contains("R");
            public PrefixMng(ref string msg) {
                msg = msg.TrimStart();
                while (msg.StartsWith("[")) {
                    int p = msg.IndexOf(']');
                    // An unclosed "[" ends parsing and leaves the rest in Msg.
                    if (p < 0) break;
                    var prefix = msg.Substring(1, p - 1);
                    // "[OK]" is stored as "O", so IsOK detects it and ToString leaves it out.
                    if (prefix == "OK") prefix = "O";
                    Add(prefix);
                    msg = msg.Substring(p + 1);
                    msg = msg.TrimStart();
                }
                Msg = msg;
            }

            public override string ToString() {
                // One-letter tags are skipped. The rest are wrapped as "[tag]" and combined by
                // Merge, and a non-empty result gets a trailing space.
                string rt = this.Where(s => s.Length > 1).Merge(s => "[" + s + "]");
                return string.IsNullOrEmpty(rt) ? "" : rt + " ";
            }
        }
    }
}
