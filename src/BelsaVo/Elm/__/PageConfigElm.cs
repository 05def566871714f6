/*
 * Describes one page or menu entry: visibility, editing flags, width, captions and a spoken text
 * with a character. Several text properties fall back to the node name or key, and Charactor
 * searches the element, then its parent, then the text.
 */
using BelsaVo;
using System;
using System.Windows.Forms;

namespace BelsaVo
{
    public class PageConfigElm : ElmBase<PageConfigElm>
    {
        static PageConfigElm()
        {
            // Registers Chinese display names for the editable attributes under the
            // "PageConfigElm" key. Each entry is written as attribute:display name.
            EditableChineseAttrNamesCollection.Add("PageConfigElm", Gbl.CreateCollection(
                "Caption:定制名称",
                "NeedValue:必填",
                "Width:宽度",
                "ReadOnly:只读",
                "Visible:显示",
                "Ime:中文输入",
                "Ver:版本"));
        }
        public bool IsSeperator { get { return NodeName == "Seperator"; } }

        public bool Visible { get { return BoolDefTrue("Visible"); } }

        public bool ReadOnly { get { return Bool("ReadOnly"); } }

        public bool NeedValue { get { return Bool("NeedValue"); } }

        public int Width { get { return Int("Width"); } }

        public bool Ime { get { return Bool("Ime"); } }

        public string DefValue { get { return Attr("DefValue"); } }

        public bool UseLayer { get { return BoolDefTrue("UseLayer");} }

        public bool UseDisplayBox { get { return BoolDefTrue("UseDisplayBox"); } }

        public bool Is保存窗体位置 { get { return Bool("Is保存窗体位置"); } }

        public bool Is统计使用频率 { get { return BoolDefTrue("Is统计使用频率"); } }

        /// <summary>
        /// FullName falls back to the node name. Menu and Caption below fall back to Key when their
        /// attribute is absent.
        /// </summary>
        public string FullName { get { return Attr("FullName") ?? NodeName; } }

        public string Menu { get { return Attr("Menu") ?? Key; } }

        public string Caption { get { return Attr("Caption") ?? Key; } }

        public string SpeakingText
        {
            get
            {
                var r = Text;
                if (r == null) return null;
                // Turns the literal two-character sequences \n and \r into real newlines. Both map
                // to "\n".
                r = r.Replace("\\n", "\n").Replace("\\r", "\n");
                // The return value is ignored here. Only the change GetCharactor makes through ref
                // to r is kept, so the result is the text after that processing.
                Gbl.GetCharactor(ref r);
                return r;
            }
        }

        public string Charactor
        {
            get
            {
                // The lookup order is this element's attribute, then the parent's attribute, then
                // the value GetCharactor derives from Text. It returns null when Text is also
                // null.
                var r = Attr("Charactor");
                if (r != null) return r;
                r = this.Parent.Attr("Charactor");
                if (r != null) return r;
                r = this.Text;
                if (r == null) return null;
                return Gbl.GetCharactor(ref r);
            }
        }
    }
}
