/*
 * Extension methods for WinForms controls: finding the owning page, creating child controls while
 * a global page owner is set, and reading list items, text boxes and nested controls.
 */
using BelsaVo;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelsaVo.Wf
{
    public static class Extended_Methods
    {
        /// <summary>
        /// 获取当前控件所在的PageUI
        /// </summary>
        public static PageService GetPage(this Control ctrl)
        {
            // Checks Form first, then IPage, then recurses up through Parent. It returns null when
            // the top is reached without either.
            if (ctrl is Form) return (ctrl as Form).Page;
            if (ctrl is IPage) return (ctrl as IPage).Page;
            var p = ctrl.Parent;
            if (p != null) return p.GetPage();
            return null;
        }

        /// <summary>
        /// PageUI专用
        /// 避免控件加入 parent 控件时，控件初始化的过程中加载其拥有的 PageService
        /// </summary>
        public static CTRL CreateInstance<CTRL>(this Control parent) where CTRL : Control, new()
        {
            // Only the outermost call sets and clears InitialingPageOwner. A nested creation sees
            // it already set and leaves it for the outer call to reset. GetPage must not return
            // null here.
            if (Gbl.InitialingPageOwner == null)
            {
                Gbl.InitialingPageOwner = parent.GetPage().Owner;
                var it = new CTRL();
                it.Parent = parent;
                Gbl.InitialingPageOwner = null;
                return it;
            }
            else
            {
                var it = new CTRL();
                it.Parent = parent;
                return it;
            }
        }

        /// <summary>
        /// PageUI专用
        /// 避免控件加入 parent 控件时，控件初始化的过程中加载其拥有的 PageService
        /// </summary>
        public static CTRL CreateInstance_Params<CTRL>(this Control parent, params object[] pars)
            where CTRL : Control
        {
            // Same flow as CreateInstance, but the control is built by ControlReflector from pars
            // instead of a parameterless constructor.
            if (Gbl.InitialingPageOwner == null)
            {
                Gbl.InitialingPageOwner = parent.GetPage().Owner;
                var it = Gbl.ControlReflector.Invoke<CTRL>(pars);
                it.Parent = parent;
                Gbl.InitialingPageOwner = null;
                return it;
            }
            else
            {
                var it = Gbl.ControlReflector.Invoke<CTRL>(pars);
                it.Parent = parent;
                return it;
            }
        }

        /// <summary>
        /// PageUI专用
        /// 放大之前的初始位置，主要用于ListView的放大功能
        /// </summary>
        public static Rectangle GetEnlargeOldBound(this Control ctrl)
        {
            throw Gbl.Exception("非PageUI项目不支持！");
        }

        public static void DoDefaultEnlarge(this Control ctrl)
        {
        }

        /// <summary>
        /// 取子项元素，并默认返回 null
        /// </summary>
        public static string SubItem(this ListViewItem lvi, string columnName)
        {
            // Looks the column up by key first, then by header text. For columns with keys "id"
            // and "name", SubItem("name") gives index 1.
            var ci = lvi.ListView.Columns.IndexOfKey(columnName);
            if (ci < 0)
            {
                //兼容以前通过title查找的方式
                for (int i = 0; i < lvi.ListView.Columns.Count; i++)
                {
                    if (lvi.ListView.Columns[i].Text == columnName)
                    {
                        ci = i;
                        break;
                    }
                }
            }

            // Returns null for an unknown column, for an item with fewer subitems than the index,
            // and for empty text.
            if (ci < 0 || ci >= lvi.SubItems.Count) return null;
            var r = lvi.SubItems[ci].Text;
            if (!string.IsNullOrEmpty(r)) return r;
            return null;
        }

        /// <summary>
        /// 支持 val 为 null 的比较
        /// null == String.Empty
        /// </summary>
        public static bool IsEqual(this TextBox tb, string val)
        {
            // A null val matches only empty text, so null and "" compare alike.
            if (val == null) 
                return tb.Text == string.Empty;
            else
                return tb.Text == val;
        }

        /// <summary>
        /// Depth-first search: each control is tested before its own children. A null name matches
        /// any control of type T. A control with the right name but the wrong type still has its
        /// children searched.
        /// </summary>
        public static T Find<T>(this Control parent, string name) where T : class
        {
            if (parent == null) return null;
            foreach (Control c in parent.Controls)
            {
                if (name == null || c.Name == name)
                {
                    if (c is T) return c as T;
                }
                var rr = Find<T>(c, name);
                if (rr != null) return rr;
            }
            return null;
        }

        public static string TextOrNull(this TextBox tb)
        {
            // Whitespace-only text gives null. Any other text is returned untrimmed.
            if (!string.IsNullOrWhiteSpace(tb.Text)) return tb.Text;
            return null;
        }

        public static string TextOrNull(this ComboBox cb)
        {
            if (!string.IsNullOrWhiteSpace(cb.Text)) return cb.Text;
            return null;
        }

    }
}
