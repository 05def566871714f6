/*
 * Builds the font a text element draws with, starting from the document's default font and
 * applying the element's font-size and font-weight. When the weight is null or "normal" and no
 * size is set, the default font object itself is returned. Otherwise a new font is created, which
 * TextElm disposes after drawing.
 */
using BelsaVo;
using System;
using System.Drawing;

namespace BelsaVo.Wf.Svg
{
    public static class ITextElmEx
    {
        /// <summary>
        /// 使用fontSize重新创建了字体。在绘制文本时，需要调用此方法创建字体。
        /// </summary>
        public static Font GetFont(this ITextElm elm)
        {
            Font ft = elm.Doc.DefaultFont;
            GetFontSize(elm.FontSize, elm.FontWeight, ref ft);
            return ft;
        }

        private static void GetFontSize(string sz, string fw, ref Font ft)
        {
            // Any weight other than null or "normal" goes through GetFontStyle. Without a size it
            // keeps the default font's size and unit and only changes the style.
            if (fw.In(null, "normal"))
            {
                if (sz == null) return;

                var size = GetFontSize(ref ft, ref sz);
                ft = new Font(ft.FontFamily, size, GraphicsUnit.Pixel);
            }
            else
            {
                var fStyle = GetFontStyle(ref fw);

                if (sz == null)
                {
                    ft = new Font(ft, fStyle);
                }
                else
                {
                    var size = GetFontSize(ref ft, ref sz);
                    ft = new Font(ft.FontFamily, size, fStyle, GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// 获取字号。实际上并未改变原字体的Size属性值。
        /// </summary>
        private static float GetFontSize(ref Font ft, ref string fontSize)
        {
            if (fontSize.EndsWith("em"))
            {
                // An em size scales the default font's Size: "1.5em" with a 16 px default gives
                // 24.
                var fontSizeX = float.Parse(fontSize.LeftMinus(-2));
                return fontSizeX * ft.Size;
            }
            else
            {
                // A "px" suffix is stripped; a bare number is parsed as pixels as it is.
                if (fontSize.EndsWith("px")) fontSize = fontSize.LeftMinus(-2);
                return float.Parse(fontSize);
            }
        }

        /// <summary>
        /// 获取字形。
        /// </summary>
        private static FontStyle GetFontStyle(ref string fontWeight)
        {
            switch (fontWeight)
            {
                // Only "bold" and "bolder" map to Bold; every other weight, such as "600", draws
                // Regular.
                case "bold": case "bolder": return FontStyle.Bold;
                default: return FontStyle.Regular;
            }
        }
    }
}
