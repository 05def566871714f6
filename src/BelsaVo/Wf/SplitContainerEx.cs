/*
 * Scales a split container's splitter position and panel padding with its size, relative to the
 * values captured when the control was created. OnCreateControl must run first, because
 * OnSizeChanged divides by the captured width and height. OnSizeChanged skips all work before
 * creation.
 */
using System;
using System.Windows.Forms;
using BelsaVo;

namespace BelsaVo.Wf
{
    public class SplitContainerEx : SplitContainer
    {
        private Padding OrgPadding1, OrgPadding2;
        private int orgSplitDistance;
        private float orgWidth;
        private float orgHeight;

        /// <summary>
        /// OnCreateControl
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl(); this.OrgPadding1 = this.Panel1.Padding;
            this.OrgPadding2 = this.Panel2.Padding;
            this.orgSplitDistance = this.SplitterDistance;
            this.orgWidth = this.Width;
            this.orgHeight = this.Height;
        }

        /// <summary>
        /// OnSizeChanged
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (!this.Created) return;
            if (this.Height != 1 && this.Width != 1)
                this.SplitterDistance = (((int)this.Orientation == (int)Orientation.Horizontal ? this.Height / this.orgHeight : this.Width / this.orgWidth) * this.orgSplitDistance).Round();
            var rateX = orgWidth / this.Width;
            var rateY = orgHeight / this.Height;
            // Padding.All is 0 only when all four sides are 0, so any padding that was set gets
            // scaled. Each side is divided by the old/new size ratio.
            if (OrgPadding1.All != 0)
            {
                Panel1.Padding = new Padding((OrgPadding1.Left / rateX).Round(), (OrgPadding1.Top / rateY).Round(), (OrgPadding1.Right / rateX).Round(), (OrgPadding1.Bottom / rateY).Round());
            }
            if (OrgPadding2.All != 0)
            {
                Panel2.Padding = new Padding((OrgPadding2.Left / rateX).Round(), (OrgPadding2.Top / rateY).Round(), (OrgPadding2.Right / rateX).Round(), (OrgPadding2.Bottom / rateY).Round());
            }
        }


    }
    /// <summary>
    /// Adds the ILayout interface to the split container, with no members.
    /// </summary>
    public class SplitContainer : System.Windows.Forms.SplitContainer, ILayout
    {

    }
}
