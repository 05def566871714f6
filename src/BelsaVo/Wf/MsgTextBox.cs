/*
 * Read-only text box that shows progress messages: appended when Multiline, otherwise replacing
 * the text, with red for errors.
 */
using BelsaVo;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelsaVo.Wf
{
    public partial class MsgTextBox : TextBox, IDisplayBox
    {
        public MsgTextBox()
        {
            this.ReadOnly = true;
        }

        Color defaultForeColor;
        /// <summary>
        /// Remembers the last non-red colour so that Display and DisplayOK can restore it after
        /// DisplayError has turned the text red.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                if (value != Color.Red)
                {
                    defaultForeColor = value;
                }
                base.ForeColor = value;
            }
        }

        public void Display(string msg)
        {
            if (this.Multiline) AddMsg(msg);
            else
            {
                // In single-line mode, messages starting with "[Debug]" go to the console only and
                // leave the box untouched.
                if (msg != null && msg.StartsWith("[Debug]"))
                {
                    Console.WriteLine(msg); return;
                }
                this.Text = msg;
                ForeColor = defaultForeColor;
            }
            // Forces an immediate repaint so the message shows even while the UI thread is still
            // busy.
            this.Update();
        }

        public void DisplayOK(string lastText)
        {
            if (this.Multiline)
            {
                // Inserts "OK" right after the last occurrence of lastText. "Loading...\r\n" with
                // lastText "Loading..." becomes "Loading...OK\r\n". If lastText is absent,
                // "lastText" plus "OK" is added as a new message.
                var i = this.Text.LastIndexOf(lastText);
                if (i < 0)
                {
                    Display(lastText + "OK");
                    return;
                }
                i += lastText.Length;
                this.Text = this.Text.Substring(0, i) + "OK" + this.Text.Substring(i);
            }
            else
            {
                this.Text = lastText + "OK";
                ForeColor = defaultForeColor;
            }
        }

        public void DisplayError(string errorMsg)
        {
            if (this.Multiline) AddMsg(errorMsg);
            else
            {
                this.Text = errorMsg;
                ForeColor = Color.Red;
            }
            this.Update();
        }
    }
}
