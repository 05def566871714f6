/*
 * Parses a comma-separated font spec of face, size in em and a one-letter style into a pixel-sized
 * Font. The number of parts picks the layout: "2em" and "宋体" set one field, "2em,B", "宋体,2em" and
 * "宋体,B" set two, and "宋体,1.5em,I" sets all three.
 */
using System;
using System.Drawing;

using BelsaVo.Wf;
using static BelsaVo.Wf.Ad;

namespace BelsaVo.Svg
{
    public static class Fonts
    {
        public static Font From(string fontName)
        {
            string[] fs = fontName.Split(',');
            float size = 1f;
            string face = "黑体";
            FontStyle style = FontStyle.Regular;

            // With one part, an em suffix makes it the size; otherwise it is the face.
            if (fs.Length == 1)
            {
                if (fs[0].EndsWith("em"))
                {
                    if (!float.TryParse(fs[0].Replace("em", ""), out size))
                        Gbl.Exception("未能识别的字体：" + fontName);
                }
                else
                {
                    face = fs[0];
                }
            }
            else if (fs.Length == 2)
            {
                if (fs[0].EndsWith("em"))
                {
                    if (!float.TryParse(fs[0].Replace("em", ""), out size))
                        Gbl.Exception("未能识别的字体：" + fontName);

                    style = GetFontStyle(fs[1]);
                }
                else if (fs[1].EndsWith("em"))
                {
                    if (!float.TryParse(fs[1].Replace("em", ""), out size))
                        Gbl.Exception("未能识别的字体：" + fontName);

                    face = fs[0];
                }
                else
                {
                    style = GetFontStyle(fs[1]);
                    face = fs[0];
                }
            }
            else
            {

                // Three or more parts are read as face, size and style; the size is parsed with
                // any em removed, and parts after the third are ignored.
                if (!float.TryParse(fs[1].Replace("em", ""), out size))
                    Gbl.Exception("未能识别的字体：" + fontName);

                style = GetFontStyle(fs[2]);
                face = fs[0];
            }


            // One em is 16 pixels, e.g. "1.5em" gives a 24 px font; with no size given it is 16
            // px.
            return new Font(face, size * 16, style, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Maps one letter to one style, so styles cannot be combined; any other text gives
        /// Regular.
        /// </summary>
        private static FontStyle GetFontStyle(string s)
        {
            var style = FontStyle.Regular;
            switch (s)
            {
                case "B":
                    style = FontStyle.Bold;
                    break;
                case "I":
                    style = FontStyle.Italic;
                    break;
                case "S":
                    style = FontStyle.Strikeout;
                    break;
                case "U":
                    style = FontStyle.Underline;
                    break;
            }
            return style;
        }
    }
}
