/*
 * TabControl briefly selects each tab page that has not been created yet, so every page gets
 * created, and then restores the original selection. TabControlSingle keeps a single visible page
 * at run time.
 */
using System.Windows.Forms;
using BelsaVo;
namespace BelsaVo.Wf
{
    public class TabControl : System.Windows.Forms.TabControl
    {
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            TabPage old = SelectedTab;
            foreach (TabPage item in TabPages)
            {
                if (!item.Created)
                    SelectedTab = item;
            }
            SelectedTab = old;
        }

    }
    public class TabControlSingle : System.Windows.Forms.TabControl
    {
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (Gbl.RunTime)
            {
                // At run time, only the first page is kept, and the rest are detached.
                while (TabPages.Count > 1)
                    TabPages[TabPages.Count - 1].Parent = null;
            }
    

        }

        /// <summary>
        /// Appends the page. When that makes two pages, the old first page is removed, so the new
        /// page remains alone.
        /// </summary>
        public void SetActive(System.Windows.Forms.TabPage page)
        {
            page.Parent = this;
            if (TabPages.Count == 2)
                TabPages[0].Parent = null;
        }

        /// <summary>
        /// Empty and does not call the base, so ControlAdded handlers are not raised.
        /// </summary>
        protected override void OnControlAdded(System.Windows.Forms.ControlEventArgs e)
        {
        }
    }
}
