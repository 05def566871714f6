/*
 * A single line of SVG-style text drawn with GDI+. OnKeyDataChanged turns the Align choice into x,
 * y, text-anchor and dominant-baseline attributes. Drawing reads those back, maps anchor and
 * baseline onto a StringFormat and nudges y for Chinese text. It then either fills the string or,
 * when a stroke is set, outlines and fills its glyph path. Style properties fall back to a parent
 * TextGElm, so lines created by that group inherit its font, colour and anchor.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BelsaVo.Wf.Svg
{
    /// <summary>
    /// 文本元素
    /// </summary>
    public class TextElm : VisElm, ITextElm, IDrawable
    {
        /// <summary>
        /// Defaults to 左上 when no Align attribute is present.
        /// </summary>
        public AlignType Align
        {
            get { return this.Enum("Align", AlignType.左上); }
            set { this.SetEnum("Align", value); }
        }
        public string Anchor
        {
            // A missing attribute is taken from a TextGElm parent; any other parent gives null.
            get { return this.Attr("text-anchor") ?? (this.Parent as TextGElm)?.Anchor; }
        }
        public string Baseline => this.Attr("dominant-baseline");
        public string FontSize
        {
            get { return this.Attr("font-size") ?? (this.Parent as TextGElm)?.FontSize; }
        }
        public string FontWeight
        {
            get { return this.Attr("font-weight") ?? (this.Parent as TextGElm)?.FontWeight; }
        }
        public string Fill
        {
            get { return this.Attr("fill") ?? (this.Parent as TextGElm)?.Fill; }
        }
        public string Stroke
        {
            get { return this.Attr("stroke") ?? (this.Parent as TextGElm)?.Stroke; }
        }


        public TextElm(Builder bb)
            : base(bb)
        {
        }

        public string Text
        {
            set
            {
                // Writes the raw element text and flags a key-data change; the getter returns
                // InnerText带格式, not this raw value.
                this.E.InnerText = value;
                this.IsKeyDataChanged = true;
            }
            get
            {
                return InnerText带格式;
            }
        }
        string ITextElm.MultilineText { get => Text; set => Text = value; } // 用于换行

        protected override void OnKeyDataChanged()
        {
            // Lines inside a parent whose Type is "Text" keep the position their group gave them.
            if (Parent.Type == "Text") return; // 仅为多行的行节点，则不获取Location

            // The Align string sets four attributes at once, replacing any x, y, anchor or
            // baseline set earlier.
            SetAttr(获取Loc());
        }

        void IDrawable.DrawCore()
        {
            var ft = this.GetFont();
            using (var br = this.GetBrush())
            using (var sf = GetStringFormat(ft))
            {
                var v2 = GetLocation(ft);
                // A stroke switches from plain DrawString to the path-based outline drawing.
                if (Stroke == null)
                    JvgElm.Gr.DrawString(Text, ft, br, v2, sf);
                else
                    DrawCharacterEdge(ft, br, v2, sf);
            }
            // Only a font that GetFont created is disposed; the shared default font must stay
            // alive.
            if (ft != Doc.DefaultFont) ft.Dispose();
        }

        private string 获取Loc()
        {
            switch (Align)
            {
                case AlignType.左上: return "x=&y=&text-anchor=&dominant-baseline=hanging";
                case AlignType.左边: return $"x=&y={获取y坐标()}&text-anchor=&dominant-baseline=middle";
                case AlignType.左下: return $"x=&y={OrgHeight}&text-anchor=&dominant-baseline=ideographic";
                case AlignType.上边: return $"x={OrgWidth / 2}&y=&text-anchor=middle&dominant-baseline=hanging";
                // With OrgWidth 200 and OrgHeight 50 this gives x=100, y=25, text-anchor middle
                // and dominant-baseline middle.
                case AlignType.中间: return $"x={OrgWidth / 2}&y={获取y坐标()}&text-anchor=middle&dominant-baseline=middle";
                case AlignType.下边: return $"x={OrgWidth / 2}&y={OrgHeight}&text-anchor=middle&dominant-baseline=ideographic";
                case AlignType.右上: return $"x={OrgWidth}&y=&text-anchor=end&dominant-baseline=hanging";
                case AlignType.右边: return $"x={OrgWidth}&y={获取y坐标()}&text-anchor=end&dominant-baseline=middle";
                case AlignType.右下: return $"x={OrgWidth}&y={OrgHeight}&text-anchor=end&dominant-baseline=ideographic";
                default: throw Gbl.Exception(null);
            }

            float 获取y坐标() => OrgHeight / 2f;
        }

        /// <summary>
        /// 取得在绘图过程中实际使用的点位。
        /// </summary>
        private PointF GetLocation(Font ft)
        {
            var y = (float)Float("y");
            // Only middle and ideographic baselines with Chinese text are shifted down: for a 24
            // px font, middle adds 2 and ideographic about 3.43.
            if (Baseline == "middle")
            {
                if (Text.Has中文字符()) y += ft.Size / 12; // 这些数据无法解释，只是我试验得到的。
            }
            else if (Baseline == "ideographic")
            {
                if (Text.Has中文字符()) y += ft.Size / 7;
            }
            return new PointF(Float("x"), y);
        }

        /// <summary>
        /// 根据水平和垂直对齐方式，计算每个方向的比例。
        /// </summary>
        private StringFormat GetStringFormat(Font ft)
        {
            var sf = new StringFormat();

            //获取水平对齐方式
            switch (Anchor)
            {
                // text-anchor chooses the horizontal alignment and dominant-baseline the vertical
                // one. A null value acts like start or hanging, and any unknown value throws.
                case "start":
                case null:
                    sf.Alignment = StringAlignment.Near;
                    break;
                case "middle":
                    sf.Alignment = StringAlignment.Center;
                    break;
                case "end":
                    sf.Alignment = StringAlignment.Far;
                    break;
                default:
                    throw Gbl.Exception("不可识别的text-anchor：" + Anchor);
            }

            switch (Baseline)
            {
                case "hanging":
                case null:
                    sf.LineAlignment = StringAlignment.Near;
                    break;
                case "middle":
                    sf.LineAlignment = StringAlignment.Center;
                    break;
                case "ideographic":
                    sf.LineAlignment = StringAlignment.Far;
                    break;
                default:
                    throw Gbl.Exception("不可识别的dominant-baseline：" + Baseline);
            }

            return sf;
        }

        /// <summary>
        /// 获取笔刷。笔刷考虑了篡改后的透明度。
        /// </summary>
        private SolidBrush GetBrush()
        {
            // The fill colour defaults to black and gets an alpha from the combined opacity of
            // this element and its ancestors: a total of 0.2 gives alpha 51.
            var opacity = GetTotalOpacity();
            var color = Fill == null ? Color.Black : ParserColor(Fill);
            return opacity == 1 ?
                new SolidBrush(color) :
                new SolidBrush(Color.FromArgb((255 * opacity).Round(), color));
        }

        private void DrawCharacterEdge(Font ft, SolidBrush br, PointF v2, StringFormat sf)
        {
            using (var gp = new GraphicsPath())
            {
                // The glyph path reuses the font's family, style and size, with the same layout
                // point and StringFormat as DrawString.
                gp.AddString(Text, ft.FontFamily, (int)ft.Style, ft.Size, v2, sf);
                using (var pen = GetPen())
                {
                    pen.LineJoin = LineJoin.Round;
                    // The outline is drawn before the fill, so the fill covers the inner half of
                    // the 1.5-wide stroke.
                    JvgElm.Gr.DrawPath(pen, gp);
                    JvgElm.Gr.FillPath(br, gp);
                }
            }
        }

        private Pen GetPen()
        {
            var color = Stroke == null ? Color.Black : ParserColor(Stroke);
            // The stroke colour takes its alpha from this element's own Opacity only, and the
            // stroke defaults to black.
            if (Opacity != 1) color = Color.FromArgb((255 * Opacity).Round(), color);
            return new Pen(color, 1.5f);
        }
    }
}
