/*
 * A block of text wrapped to the element's width. OnKeyDataChanged clears the old children, splits
 * MultilineText into lines that fit OrgWidth, and appends one TextElm per line. Each line is
 * shifted by a translate transform so the block as a whole follows Align. The child lines read
 * their font, colour and anchor from this element through their fallback properties.
 */
using System;

namespace BelsaVo.Wf.Svg
{
    /// <summary>
    /// 多行文本元素
    /// </summary>
    public class TextGElm : GElm, ITextElm
    {
        public AlignType Align
        {
            get { return this.Enum("Align", AlignType.左上); }
            set { this.SetEnum("Align", value); }
        }
        /// <summary>
        /// These read only this element's own attributes, with no fallback, and serve as the
        /// defaults for the child lines.
        /// </summary>
        public string Anchor => this.Attr("text-anchor");
        public string FontSize => Attr("font-size");
        public string FontWeight => Attr("font-weight");
        public string Fill => Attr("fill");
        public string Stroke => Attr("stroke");

        [Obsolete] public string InnerText { get => MultilineText; set => MultilineText = value; }
        /// <summary>
        /// 原始文本，用于根据宽度折行
        /// </summary>
        public string MultilineText
        {
            // The source text is kept in an attribute, separate from the generated child lines.
            get => this.Attr("MultilineText"); set => this.SetAttr("MultilineText", value);
        }
        public int MaxLines
        {
            get => this.Int("MaxLines");
        }

        public TextGElm(SubBuilder bb)
            : base(bb)
        {
        }

        protected override PkElm BuildSub(SubBuilder bb)
        {
            // Only text child elements are accepted, each built as a TextElm; any other tag
            // throws.
            if (bb.XmlElement.Name != "text") throw Gbl.Exception(null);
            return new TextElm(bb); // 把子元素也设为可点击的
        }


        protected override void OnKeyDataChanged()
        {
            var inner = this.MultilineText;
            RemoveChildren();
            // Children are removed before the empty check, so clearing the text also clears the
            // drawn lines.
            if (string.IsNullOrEmpty(inner)) return;

            // 多行文本换行的基准点
            SetAttr("text-anchor", 获取水平对行类型()).SetAttr("dominant-baseline", "hanging");

            // 根据文本长度和宽度，自动换行
            var font = this.GetFont();
            // Lines are measured with this element's own font against OrgWidth.
            var strings = MeasureHelper.GetStrings(inner, font, OrgWidth);
            // Unless MaxLines is 9, lines beyond MaxLines are dropped from the end.
            while (MaxLines != 9 && strings.Count > MaxLines)
                strings.RemoveAt(strings.Count - 1);
            var strHeight = (int)MeasureHelper.MeasureHeight(font);
            var lineMargin = 0; // 改失效属性，以便每一行根据其本省高度显示，免得不好调位置
            // lineMargin is 0, so total is simply line height times line count: 3 lines of 20 px
            // make 60.
            var total = strHeight * strings.Count + lineMargin * (strings.Count - 1);
            int yy = 0;

            // Chinese text starts every line lower by a twelfth of the line height.
            if (Gbl.Has中文字符(inner))
                yy += strHeight / 12; // 猜测其它行一律向下调。由于我不知道该如何判断其发生了缩紧多少行。

            foreach (var str in strings)
            {
                // The local function reads yy at call time, so each line gets the running offset.
                // For 左下 with OrgHeight 100 and three 20 px lines, they land at y 40, 60 and 80.
                var tb = (TextElm)Append("text&transform=translate" + 获取每一行的位置(Align));
                tb.Text = str;

                yy += strHeight + lineMargin;

                // Saves the finished line markup as its OrgXml.
                tb.OrgXml = tb.OuterXml;
            }

            // 根据行类型算出位置
            string 获取每一行的位置(AlignType type)
            {
                switch (type)
                {
                    case AlignType.左上:
                        return $"(0,{yy})";
                    case AlignType.左边:
                        return $"(0,{(OrgHeight - total + 1) / 2 + yy})";
                    case AlignType.左下:
                        return $"(0,{OrgHeight - total + yy})";
                    case AlignType.上边:
                        return $"({OrgWidth / 2},{yy})";
                    case AlignType.中间:
                        return $"({OrgWidth / 2},{(OrgHeight - total + 1) / 2 + yy})";
                    case AlignType.下边:
                        return $"({OrgWidth / 2},{OrgHeight - total + yy})";
                    case AlignType.右上:
                        return $"({OrgWidth},{yy})";
                    case AlignType.右边:
                        return $"({OrgWidth},{(OrgHeight - total + 1) / 2 + yy})";
                    case AlignType.右下:
                        return $"({OrgWidth},{OrgHeight - total + yy})";
                    default: throw Gbl.Exception(null);
                }
            }

            string 获取水平对行类型()
            {
                // The first character of the Align name picks the shared anchor: 左 gives none, 右
                // gives end, anything else gives middle.
                switch (Align.ToString()[0])
                {
                    case '左': return null; case '右': return "end"; default: return "middle";
                }
            }
        }
    }
}
