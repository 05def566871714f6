/*
 * Chooses the cursor shown on one form. It maps the base class's wait count, app-starting count
 * and requested cursor type onto a cursor. Inva applies that mapping, and the CurrentDisplay
 * setter writes the result straight to the cursor of the form that owns the given PageMng.
 */
using System.Windows.Forms;

namespace BelsaVo.Wf
{
    /// <summary>
    /// 每个窗体(主应用程序窗体、ImgViewer、Dzsw、七牛的窗体、四巨头的窗体)都应有一个 CursorManager 的实例
    /// </summary>
    public class CursorManager : CursorManagerBase
    {
        PageMng Page;

        public System.Windows.Forms.Cursor CurrentDisplay
        {
            get
            {
                return Page.Owner.Cursor;
            }
            private set
            {
                Page.Owner.Cursor = value;
            }
        }

        public override void SetWait()
        {
            base.SetWait();
        }

        public override void EndWait()
        {
            base.EndWait();
        }

        /// <summary>
        /// Wait takes priority over everything else. The app-starting cursor only replaces a
        /// Default request, so a Hand request still shows while something starts. Any other type
        /// hits Gbl.Break and falls back to Default.
        /// </summary>
        protected override void Inva()
        {
            if (WaitCount > 0)
            {
                CurrentDisplay = Cursors.WaitCursor;
            }
            else if (StartingCount > 0 && Current == CursorType.Default)
            {
                CurrentDisplay = Cursors.AppStarting;
            }
            else
            {
                switch (Current)
                {
                    case CursorType.Default:
                        CurrentDisplay = Cursors.Default;
                        break;
                    case CursorType.Hand:
                        CurrentDisplay = Cursors.Hand;
                        break;
                    default:
                        Gbl.Break();
                        CurrentDisplay = Cursors.Default;
                        break;
                }
            }
        }

        public CursorManager(PageMng page)
        {
            Page = page;
        }
    }
}
