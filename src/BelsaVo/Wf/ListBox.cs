/*
 * Extends the list box with owner-drawn item text, a context menu rebuilt each time it opens, and
 * rebinding of PkElm lists. Register sets a text selector and switches to fixed owner draw, and
 * OnDrawItem then draws each item with that selector. The list bound through BindElms is kept in
 * Tag so that OnDataChanged can reload the items from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using BelsaVo;

namespace BelsaVo.Wf
{
    public class ListBox : System.Windows.Forms.ListBox
    {
        [Browsable(false), ReadOnly(true)]
        public Action<ContextMenuStrip> CmsOpening
        {
            get { return contextMenuStripOpening; }
            set
            {
                contextMenuStripOpening = value;
                if (contextMenuStripOpening == null)
                    ContextMenuStrip = null;
                else
                {
                    ContextMenuStrip = new ContextMenuStrip();
                    // Each time the menu opens, its items are cleared and the first selected item
                    // is set as the menu's BindingObject before the callback fills it in.
                    ContextMenuStrip.Opening += (s, e) =>
                    {
                        ContextMenuStrip.Items.Clear();
                        var old = SelectedItems.Count == 0 ? null : SelectedItems[0];
                        var xcms = (ContextMenuStrip)ContextMenuStrip;
                        xcms.BindingObject = SelectedItems.Count == 0 ? null : SelectedItems[0];
                        CmsOpening?.Invoke(xcms);
                        // A menu the callback left empty is not shown.
                        e.Cancel = ContextMenuStrip.Items.Count == 0;
                    };
                }
            }
        }
        private System.Action<ContextMenuStrip> contextMenuStripOpening;


        /// <summary>
        /// Casts each item to ELM before calling func, so every item must be of that type or null.
        /// </summary>
        public void Register<ELM>(Func<ELM, string> func) where ELM : class
        {
            AttrGetter = elm => func((ELM)elm);
            DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;

        }
        Func<object, string> AttrGetter = null;
        StringFormat Sf { get { return AlignType.左边.StringFormat(); } }
        string GetText(int index)
        {
            return AttrGetter(Items[index]);
        }
        /// <summary>
        /// Without a registered selector, drawing falls back to the base. An index below 0 draws
        /// only the background and focus rectangle.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (AttrGetter == null) { base.OnDrawItem(e); return; }
            e.DrawBackground();
            if (e.Index >= 0)
                e.Graphics.DrawString(GetText(e.Index), e.Font, new SolidBrush(e.ForeColor), e.Bounds, Sf);
            e.DrawFocusRectangle();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // Adds 0.95 before truncating, which almost always rounds up. For example, 15.1 gives
            // 16, while 15.04 gives 15.
            ItemHeight = (int)(this.Font.MeasureHeight() + 0.95f);
        }


        /// <summary>
        /// A click below or between the items clears the selection.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var p = IndexFromPoint(e.X, e.Y);
            if (p < 0) this.SelectedIndex = -1;
        }

        public PkElm SelectedPk { get { return SelectedItem as PkElm; } }

        /// <summary>
        /// Stores the source sequence in Tag so OnDataChanged can enumerate it again.
        /// </summary>
        public void BindElms(IEnumerable<PkElm> list)
        {
            this.Tag = list;
            Items.Clear();
            Items.AddRange(list.ToArray());
        }

        public void OnDataChanged()
        {
            BindElms(this.Tag as IEnumerable<PkElm>);
        }

        /// <summary>
        /// Redraws the selected item so a changed item text is shown.
        /// </summary>
        public void FreshSelectedItem()
        {
            if (this.SelectedIndex >= 0)
            {
                this.RefreshItem(this.SelectedIndex);
                this.Invalidate(GetItemRectangle(this.SelectedIndex));
            }
        }
    }


    public static class ListBoxEx
    {
        /// <summary>
        /// Makes the item collection enumerable as typed objects, for LINQ use.
        /// </summary>
        public static IEnumerable<object> EnumItem(this System.Windows.Forms.ListBox lb)
        {
            foreach (var i in lb.Items) yield return i;
        }
    }
}
