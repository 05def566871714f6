/*
 * Adds its own undo/redo, indentation and selection handling to a rich text box used for editing
 * code. Every assignment to Text goes through SetTextCore. SetTextCore turns CRLF into LF, sets
 * the tab stops and, unless an undo or redo is running, starts the history again from one
 * snapshot. Edits by the user reach OnTextChanged, which records a snapshot. Two flags keep these
 * paths apart: Is正在修改 stops the control from re-entering while it changes its own text, and Is正在撤销
 * keeps undo and redo replays from being recorded or clearing the history.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BelsaVo;
using System.Drawing;

namespace BelsaVo.Wf
{
    ///<summary>
    /// 带撤销重做功能
    /// </summary> 
    public class CodeTextBox : RichTextBox
    {
        /// <summary>
        /// Is正在撤销 is set only while RunUndo or RunRedo writes a snapshot back. Is正在修改 is set while
        /// SetTextCore or OnTextChanged runs, so that nested Text changes are ignored.
        /// </summary>
        private bool Is正在撤销, Is正在修改;

        /// <summary>
        /// One undo step: the whole text, plus the selection to restore with it.
        /// </summary>
        class HistoryData
        {
            public string Text;
            public int Start, Length;
        }

        public CodeTextBox()
        {
            AutoWordSelection = false;
            this.WordWrap = false;
            ContextMenuStrip = new ContextMenuStrip();
            // Reformats the current text through SetTextCore, which also clears the undo history.
            ContextMenuStrip.Items.Add("刷新显示格式").Click += (s, e) => SetTextCore(FormatText(this.Text));

        }
        /// <summary>
        /// Each line's leading whitespace is measured in columns and replaced by width/4 tabs; any
        /// remainder is dropped, and the rest of the line is trimmed at both ends, which also
        /// removes a trailing '\r'. For example, six spaces then "x" gives width 6, so one tab then
        /// "x". Blank lines become empty. Null input returns null.
        /// </summary>
        static string FormatText(string txt)
        {
            if (txt == null) return null;
            var lines = txt.Split('\n');
            Str rt = new Str("\r\n");
            lines.ForEach(line =>
            {
                if (Str.IsNullOrWhiteSpace(line))
                {
                    rt.Join("");
                    return;
                }
                var c = GetSpaces(line);
                var left = c / 4;
                rt.Join(new string('\t', left) + line.Trim());

            });
            return (string)rt;
        }

        /// <summary>
        /// Counts the width of the leading whitespace, with tab stops every 4 columns. For example,
        /// " \t" gives 1 for the space, then 4 - 1 % 4 = 3 for the tab, so 4.
        /// </summary>
        static int GetSpaces(string line)
        {
            var c = 0;
            foreach (var i in line.TakeWhile(char.IsWhiteSpace))
            {
                if (i == '\t')
                    c += 4 - c % 4;
                else
                    c++;
            }
            return c;
        }

        /// <summary>
        /// -1 means no mouse button is down. Otherwise it holds the character index where the drag
        /// started.
        /// </summary>
        int DownCharIndex = -1;//移动选中支持

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            DownCharIndex = GetCharIndexFromPosition(e.Location);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {

            base.OnMouseUp(mevent);
            DownCharIndex = -1;
        }
        /// <summary>
        /// While the button is held, selects from the press point to the character under the
        /// cursor, in either direction.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (DownCharIndex >= 0)
            {
                var i = GetCharIndexFromPosition(e.Location);
                if (i < DownCharIndex)
                    Select(i, DownCharIndex - i);
                else
                    Select(DownCharIndex, i - DownCharIndex);
            }
        }
        /// <summary>
        /// Double-clicking a bracket selects up to the nearest bracket that pairs with it,
        /// searching forward from '&lt;' or '{' and backward from '&gt;' or '}'. Nested pairs are
        /// not counted.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var i = GetCharIndexFromPosition(e.Location);
            if (i < 0 || i >= Text.Length) return;
            var a = Text[i];
            if (a == '<')
            {
                var j = Text.IndexOf('>', i);
                if (j > 0)
                    Select(i, j - i + 1);
            }
            else if (a == '>')
            {
                var j = Text.LastIndexOf('<', i);
                if (j >= 0)
                    Select(j, i - j + 1);
            }
            else if (a == '{')
            {
                var j = Text.IndexOf('}', i);
                if (j > 0)
                    Select(i, j - i + 1);
            }
            else if (a == '}')
            {
                var j = Text.LastIndexOf('{', i);
                if (j >= 0)
                    Select(j, i - j + 1);
            }
        }

        /// <summary>
        /// After Enter (key value 13), if the caret sits at the left edge (X of 3 px or less) with
        /// nothing selected, the previous line's count of leading spaces is typed as spaces.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.KeyValue == 13 && SelectionLength == 0 && GetPositionFromCharIndex(SelectionStart).X <= 3)
            {
                var lineIndex = GetLineFromCharIndex(SelectionStart);
                if (lineIndex == 0) return;
                var lastLine = Lines[lineIndex - 1];
                for (int i = GetFirstCharPos(lastLine); i > 0; i--)
                    SendKeys.Send(" ");
            }
        }

        /// <summary>
        /// Counts only ' ' characters, not tabs. A line that is empty or all spaces gives 0.
        /// </summary>
        int GetFirstCharPos(string txt)
        {
            for (int i = 0; i < txt.Length; i++)
                if (txt[i] != ' ') return i;
            return 0;
        }

        #region 撤销重做

        /// <summary>
        /// KeyChar 26 is Ctrl+Z and 25 is Ctrl+Y. These two keys run the history and are not passed
        /// to the base control.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (e.KeyChar == 26)
                RunUndo();
            else if (e.KeyChar == 25)
                RunRedo();
            else
                base.OnKeyPress(e);
        }

        /// <summary>
        /// Is正在撤销 makes SetTextCore keep the history, and makes OnTextChanged skip recording the
        /// restored text.
        /// </summary>
        void RunUndo()
        {
            if (Histories.GotoPrev())
            {
                Is正在撤销 = true;
                Text = Histories.Current.Text;
                SelectionStart = Histories.Current.Start;
                SelectionLength = Histories.Current.Length;
                Is正在撤销 = false;
            }
        }

        void RunRedo()
        {
            if (Histories.GotoNext())
            {
                Is正在撤销 = true;
                Text = Histories.Current.Text;
                SelectionStart = Histories.Current.Start;
                SelectionLength = Histories.Current.Length;
                Is正在撤销 = false;
            }
        }

        GsListBase<HistoryData> Histories = new GsListBase<HistoryData>();

        /// <summary>
        /// Skips the snapshot if the text equals the current one. Otherwise it drops any redo
        /// entries after the current position, appends the snapshot, and keeps at most 100 entries
        /// by removing the oldest.
        /// </summary>
        void AddHistory()
        {
            if (Histories.Current != null && Text == Histories.Current.Text)
                return;
            if (Histories.HasNext)
                Histories.RemoveRange(Histories.CurrentPos + 1, Histories.Count - Histories.CurrentPos - 1);
            Histories.Add(new HistoryData { Text = Text, Start = SelectionStart, Length = SelectionLength });

            if (Histories.Count > 100)
                Histories.RemoveAt(0);
        }
        #endregion




        /// <summary>
        /// Text set before the handle existed was stored unformatted, so it is formatted and
        /// recorded here. The control then starts out as unmodified.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (Text != "")
            {
                SetTextCore(FormatText(Text));
                AddHistory();
            }
            Modified = false;
        }


        public override string Text
        {
            get => base.Text;
            // Ignored while the control is changing its own text, which stops re-entry from
            // SetTextCore and OnTextChanged.
            set
            {
                if (!Is正在修改)
                    SetTextCore(value);
            }
        }

        void SetTextCore(string val)
        {
            Is正在修改 = true;
            if (Created)
            {
                var ModifyFlag = Modified;
                base.Text = val.Replace("\r\n", "\n");
                // Tab stops apply to the selection, so all text is selected, the stops are set,
                // and the caret is then moved back to the start.
                SelectAll();
                var charWidth = (Fonts.Ratio * 24f).Round();
                SelectionTabs = Gbl.Range(charWidth, charWidth * 20, charWidth).ToArray();
                Select(0, 0);

                if (!Is正在撤销)
                {
                    Histories.Clear();
                    AddHistory();
                }


                // Replacing base.Text can clear Modified. The flag is restored only when it was
                // true before.
                if (ModifyFlag && !Modified) Modified = ModifyFlag;

            }
            else
            {
                // Before the handle exists, the raw value is stored. OnCreateControl formats it
                // later.
                base.Text = val;
            }
            Is正在修改 = false;
        }

        #region 检测新增文本并设置字体大小  
        int lastSelectionStart = 0;
        int lastLength = 0;

        /// <summary>
        /// When the caret moved forward by exactly as many characters as the text grew, that span
        /// is treated as newly entered text and given the control's Font. The caret and selection
        /// length are then restored. For example, caret 10→15 and length 100→105 resets characters
        /// 10 to 14.
        /// </summary>
        void 修正字体()
        {
            int start = SelectionStart;
            int countChar = this.TextLength;
            if (lastSelectionStart < start && start - lastSelectionStart == countChar - lastLength)
            {//当前的 - 上次的
                int SelectionLength = this.SelectionLength;
                Select(lastSelectionStart, start - lastSelectionStart);//只选中被修改行
                SelectionFont = this.Font;
                SelectionStart = start;
                this.SelectionLength = SelectionLength;
            }
            lastSelectionStart = start;
            lastLength = countChar;

        }
        #endregion

        /// <summary>
        /// Changes made by the control itself return early. User edits get their font fixed and are
        /// then recorded, unless an undo or redo is replaying.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (Is正在修改) return;
            修正字体();
            Is正在修改 = true;
            if (!Is正在撤销)
                AddHistory();
            Is正在修改 = false;
        }

    }


}
