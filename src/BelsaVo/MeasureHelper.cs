/*
 * Measures text through one shared GDI+ Graphics, which the static constructor creates over a 1×1
 * bitmap, and wraps text to a pixel width. GetString finds the longest front piece of a string
 * that fits, cutting at an earlier line break when there is one. It then removes that piece from
 * the caller's string. GetStrings calls it until nothing is left, which gives the lines in order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace BelsaVo
{
    public static class MeasureHelper
    {
        public static Graphics g;
        /// <summary>
        /// Image behind g, held in a field for as long as the class lives.
        /// </summary>
        static Bitmap bmp;

        static MeasureHelper()
        {
            bmp = new Bitmap(1, 1);
            MeasureHelper.g = Graphics.FromImage(bmp);
        }
        public static SizeF Measure(string txt, Font font) { return MeasureHelper.g.MeasureString(txt, font); }
        public static SizeF Measure(string txt, Font font, int width) { return MeasureHelper.g.MeasureString(txt, font, width); }
        public static SizeF Measure(string txt, Font font, int width, StringFormat sf) { return MeasureHelper.g.MeasureString(txt, font, width, sf); }
        /// <summary>
        /// Measures a fixed sample of Latin capitals and CJK characters, so the height does not
        /// depend on the text that is later drawn.
        /// </summary>
        public static float MeasureHeight(this Font font) { return MeasureHelper.g.MeasureString("ABCG字体", font).Height; }

        /// <summary>
        /// Binary search on the cut length: min is a length known to fit and max one known not to
        /// fit, with txt.Length + 1 as the upper sentinel.
        /// </summary>
        public static string GetString(ref string txt, Font font, int maxWidth)
        {
            int min = 0;
            int max = txt.Length + 1;
            int pos = txt.Length / 2;  // 第一个试在0.5处进行截取
            // Strings of length 0 or 1 are returned whole without measuring.
            if (max <= 2)
            {
                string t = txt;
                txt = "";
                return t;
            }
            while (true)  // 根据maxWidth测试截取位置
            {
                string left = txt.Left(pos);
                float width = MeasureHelper.g.MeasureString(left, font).Width;
                if (width <= maxWidth)
                {
                    int i = left.IndexOf('\r');
                    if (i > 0) { pos = i; break; }  // 如果含有回车，则优先根据回车截取
                    i = left.IndexOf('\n');  // 有些环境下回车是换行符号
                    if (i > 0) { pos = i; break; }
                    if (pos == max - 1) break;
                    min = pos;
                }
                else
                {
                    // Adjacent bounds mean min is the longest fitting length. Example with
                    // "abcde": 2 fits, 4 fails, 3 fails, so the cut is 2.
                    if (pos == min + 1) { pos = min; break; }
                    max = pos;
                }
                pos = (min + max) / 2;
            }
            // Zero here means not even the first character fits maxWidth; a line break at index 0
            // is never used as a cut.
            if (pos == 0) throw Gbl.Exception();
            string result = txt.Left(pos);
            txt = txt.Substring(pos);
            // Drops one line break after the piece; a \r\n pair is removed by both checks.
            if (txt.StartsWith("\r")) txt = txt.Substring(1);
            if (txt.StartsWith("\n")) txt = txt.Substring(1);
            return result;
        }

        public static List<string> GetStrings(string txt, Font font, int maxWidth)
        {
            List<string> list = new List<string>();
            while (!String.IsNullOrEmpty(txt))
                list.Add(GetString(ref txt, font, maxWidth));
            return list;
        }
    }
}
