/*
 * Adds layout constants and shades the group box slightly darker than its parent when it shares
 * the parent's color. FirstYb and BorderX are constants for placing child controls.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using BelsaVo;

namespace BelsaVo.Wf
{
    /// <summary>
    /// GroupBox
    /// </summary>
    public class GroupBox : System.Windows.Forms.GroupBox
    {
        /// <summary>
        /// 第一控件的Y坐标
        /// </summary>
        public const int FirstYb = 18;
        public const int BorderX = 5;
        
        public override Color BackColor
        {
            get
            {
                // A color set apart from the parent's is reported as is. A matching one is lowered
                // by 10 per channel, stopping at 0; for example, (5,100,200) becomes (0,90,190).
                if (Parent == null || base.BackColor != Parent.BackColor)
                    return base.BackColor;
                return Color.FromArgb(Math.Max(0, Parent.BackColor.R - 10), Math.Max(0, Parent.BackColor.G - 10), Math.Max(0, Parent.BackColor.B - 10));
            }
            set { base.BackColor = value; }
        }
    }
}
