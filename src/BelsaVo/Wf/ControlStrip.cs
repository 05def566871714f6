/*
 * Builds on WinForms controls in two ways: control extensions, and a context menu that remembers
 * what it was opened for. GetPage looks for the PageMng by walking up the Parent chain. The
 * TextOrNull overloads turn blank text into null, and the combo helpers work with PkElm items.
 * GetNs pulls a namespace segment out of the control's runtime type name. ContextMenuStrip records
 * the ListViewItem or TreeNode it belongs to in BindingObject. ContextMenuStripEx adds menu items,
 * submenus and separators, and can build a whole menu tree from a PkElm hierarchy.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BelsaVo.Wf
{
    public static class ControlEx
    {
        /// <summary>
        /// An IPage supplies its page directly and an IRedi supplies it through its Redi. Any other
        /// control defers to its parent recursively, so the first such ancestor wins. The result is
        /// null when no ancestor qualifies, for example on a control not yet added to a form.
        /// </summary>
        public static PageMng GetPage(this Control ctrl)
        {
            var page = ctrl as IPage;
            if (page != null) return page.Page;
            var redi = ctrl as IRedi;
            if (redi != null) return redi.Redi.Page;
            var parent = ctrl.Parent;
            if (parent != null) return parent.GetPage();
            return null;
        }

        /// <summary>
        /// Returns null when the extension IsNullOrWhiteSpace reports the text as blank, so callers
        /// can test one value instead of checking for empty and whitespace separately.
        /// </summary>
        public static string TextOrNull(this TextBox tb)
        {
            return tb.Text.IsNullOrWhiteSpace() ? null : tb.Text;
        }
        public static string TextOrNull(this ComboBox cb)
        {
            return cb.Text.IsNullOrWhiteSpace() ? null : cb.Text;
        }
        public static string TextOrNull(this Label lb)
        {
            return lb.Text.IsNullOrWhiteSpace() ? null : lb.Text;
        }
        public static PkElm SelectedPk(this ComboBox cb)
        {
            return cb.SelectedItem as PkElm;
        }
        public static ELM SelectedElm<ELM>(this ComboBox cb) where ELM : PkElm
        {
            return cb.SelectedItem as ELM;
        }
        /// <summary>
        /// The foreach casts every item to PkElm, so an item of another type throws
        /// InvalidCastException. The first item accepted by func is selected and the method returns
        /// true. With no match the current selection is left as it was and the method returns
        /// false.
        /// </summary>
        public static bool SetSelectedItem(this ComboBox cb, Func<PkElm, bool> func)
        {
            foreach (PkElm item in cb.Items) if (func(item))
                {
                    cb.SelectedItem = item;
                    return true;
                }
            return false;
        }

        /// <summary>
        /// The segment directly after Def.Namespace and its dot is returned. The type must sit at
        /// least one level below that namespace; otherwise IndexOf returns -1 and Substring throws.
        /// </summary>
        public static string GetNs(this Control ctrl)
        {
            string s = ctrl.GetType().FullName; // 如 BelsaVo.Wf.Hotel.公益管理
            BelsaVo.Gbl.Assert(s.StartsWith(Def.Namespace));
            var pos0 = Def.Namespace.Length + 1;
            var pos1 = s.IndexOf('.', pos0);
            return s.Substring(pos0, pos1 - pos0);
        }
        /// <summary>
        /// Returns at once for an already created control. Otherwise the returned task completes on
        /// the first HandleCreated event.
        /// </summary>
        public static async Task UntilCreated(this Control ctrl)
        {
            if (ctrl.Created) return;
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            ctrl.HandleCreated += (s, e) => tcs.TrySetResult(true);
            await tcs.Task;
        }

    }

    public class ContextMenuStrip : System.Windows.Forms.ContextMenuStrip
    {
        #region misc
        /// <summary>
        /// Holds the ListViewItem or TreeNode the menu was opened for; Lvi, Tn and Elm all read
        /// from it.
        /// </summary>
        internal object BindingObject { get; set; }
        public ListViewItem Lvi { get { return BindingObject as ListViewItem; } }
        public TreeNode Tn { get { return BindingObject as TreeNode; } }
        /// <summary>
        /// Reads the ListViewItem's Tag first and falls back to the TreeNode's. The result is null
        /// when neither is bound or the Tag is not a PkElm.
        /// </summary>
        public PkElm Elm { get { return (Lvi?.Tag ?? Tn?.Tag) as PkElm; } }
        #endregion

        public ContextMenuStrip()
        {
            Opacity = 0.9;
        }

        public ContextMenuStrip(IContainer container)
          : base(container)
        {
            Opacity = 0.9;
        }
    }

    public static class ContextMenuStripEx
    {
        /// <summary>
        /// Adds nothing to an empty menu or after an existing separator, so consecutive calls never
        /// produce a leading or doubled separator. This relies on Add("-") creating a
        /// ToolStripSeparator.
        /// </summary>
        public static void AddSeperator(this ContextMenuStrip cms)
        {
            if (cms.Items.Count == 0) return;
            if (cms.Items[cms.Items.Count - 1] is System.Windows.Forms.ToolStripSeparator) return;
            cms.Items.Add("-");
        }
        /// <summary>
        /// The item's own text is passed to action, which lets one handler serve several items.
        /// </summary>
        public static void AddClick(this ContextMenuStrip cms, string name, Action<string> action)
        {
            var tsmi = cms.Items.Add(name);
            tsmi.Click += (s, e) => action(name);
        }
        public static void AddClick(this ContextMenuStrip cms, string name, Action action)
        {
            var tsmi = cms.Items.Add(name);
            tsmi.Click += (s, e) => action();
        }
        public static ToolStripMenuItem AddMenu(this ContextMenuStrip cms, string name)
        {
            return (ToolStripMenuItem)cms.Items.Add(name);
        }
        public static void AddClick(this ToolStripMenuItem cms, string name, Action<string> action)
        {
            var tsmi = cms.DropDownItems.Add(name);
            tsmi.Click += (s, e) => action(name);
        }
        public static void AddClick(this ToolStripMenuItem cms, string name, Action action)
        {
            var tsmi = cms.DropDownItems.Add(name);
            tsmi.Click += (s, e) => action();
        }
        /// <summary>
        /// Unlike the ContextMenuStrip overload, this always adds a separator, even when one is
        /// already last.
        /// </summary>
        public static void AddSeperator(this ToolStripMenuItem cms)
        {
            cms.DropDownItems.Add("-");
        }
        public static ToolStripMenuItem AddMenu(this ToolStripMenuItem cms, string name)
        {
            return (ToolStripMenuItem)cms.DropDownItems.Add(name);
        }
        public static void ShowBelowLeft(this ContextMenuStrip cms)
        {
            cms.Show(System.Windows.Forms.Control.MousePosition, System.Windows.Forms.ToolStripDropDownDirection.BelowLeft);
        }

        /// <summary>
        /// The root itself gets no item; each child of root is added at the top level. A child
        /// whose Count is 0 becomes a clickable item that calls action with that element. Any other
        /// child becomes a submenu, and addSub repeats the same rule at every depth.
        /// </summary>
        public static void AddClicks(this ContextMenuStrip cms, PkElm root, Action<PkElm> action)
        {
            // Declared as null before it is assigned so the lambda can refer to itself
            // recursively.
            Action<ToolStripMenuItem, PkElm> addSub = null;
            addSub = (menu, pk) =>
            {
                if (pk.Count == 0) menu.AddClick(pk.名称, () => action(pk));
                else
                {
                    var menu2 = (ToolStripMenuItem)menu.DropDownItems.Add(pk.名称);
                    pk.Children.ForEach(pk2 => addSub(menu2, pk2));
                }
            };
            root.Children.ForEach(pk =>
            {
                if (pk.Count == 0) cms.AddClick(pk.名称, () => action(pk));
                else
                {
                    var menu2 = cms.AddMenu(pk.名称);
                    pk.Children.ForEach(pk2 => addSub(menu2, pk2));
                }
            });
        }
    }

}
