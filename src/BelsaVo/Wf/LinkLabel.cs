/*
 * A link label that auto-sizes by default and centers its text vertically on the left. LinkText
 * turns a marked span into the link.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelsaVo;
using System.ComponentModel;

namespace BelsaVo.Wf
{
    /// <summary>
    /// LinkLabel
    /// </summary>
    public class LinkLabel : System.Windows.Forms.LinkLabel
    {
        [DefaultValue(true)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                base.AutoSize = value;
            }
        }
        public LinkLabel()
        {
            AutoSize = true;
            TextAlign = ContentAlignment.MiddleLeft;
        }
        private string linkText;
        /// <summary>
        /// The first '&lt;' and first '&gt;' mark the link. Both are removed from the shown text,
        /// and the link area covers the text between them. For example, "Go &lt;here&gt; now" shows
        /// "Go here now" with the area at start 3, length 4. Without a valid pair, the text is
        /// shown unchanged and the link area is empty.
        /// </summary>
        public string LinkText
        {
            get { return linkText; }
            set
            {
                if (linkText == value) return;
                linkText = value;
                var start = linkText.IndexOf("<");
                var end = linkText.IndexOf(">");
                if (start < 0 || start >= end)
                {
                    this.Text = linkText;
                    LinkArea = new LinkArea();
                }
                else
                {
                    this.Text = linkText.Substring(0, start) + linkText.Substring(start + 1, end - start - 1) + linkText.Substring(end + 1);
                    LinkArea = new LinkArea(start, end - start - 1);
                }

            }
        }
    }
}
