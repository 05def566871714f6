/*
 * Converts a list of points to and from compact text made of base-60 digits, written by Gbl.SetN60
 * and read back by Gbl.GetN60, with coordinates kept to hundredths. The first point is written
 * absolutely as four digits. Each later point is written as a delta from the one before it: two
 * digits for a small step, or '*' plus four digits for a larger one. While encoding, consecutive
 * small steps in the same direction are folded into one step tracked in the shared static
 * LastDelta, so decoding yields only the end points of such straight runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace BelsaVo.Dortatix
{
    public static class FreehandHelper
    {
        /// <summary>
        /// Last small step written, in hundredths; Point.Empty (0,0) means the next step cannot be
        /// merged. Being static, it is shared by every call, and PointListToSgfText resets it at
        /// the start.
        /// </summary>
        private static Point LastDelta;

        private static string PointTo第一个坐标(PointF pt)
        {
            var x = Convert.ToInt32(pt.X * 100);
            var y = Convert.ToInt32(pt.Y * 100);
            // Example: X=1.5 gives 150, written as the digits 2 and 30.
            var x60 = x / 60;
            var x60r = x % 60;
            var y60 = y / 60;
            var y60r = y % 60;
            return Gbl.SetN60(x60).ToString() + Gbl.SetN60(x60r).ToString() + Gbl.SetN60(y60).ToString() + Gbl.SetN60(y60r).ToString();
        }

        private static PointF 第一个坐标ToPoint(string sgf)
        {
            var x = Gbl.GetN60(sgf[0]) * 60 + Gbl.GetN60(sgf[1]);
            var y = Gbl.GetN60(sgf[2]) * 60 + Gbl.GetN60(sgf[3]);
            return new PointF(x/100F, y/100F);
        }

        private static PointF 相对坐标ToPoint(ref int ptr, string sgf, PointF last)
        {
            var head = sgf[ptr++];
            if (head=='*')
            {
                var dx = Gbl.GetN60(sgf[ptr++]) * 60 + Gbl.GetN60(sgf[ptr++]);
                var dy = Gbl.GetN60(sgf[ptr++]) * 60 + Gbl.GetN60(sgf[ptr++]);
                // The offset 1799 lets four digits (0..3599) cover steps from -17.99 to 18.00.
                return new PointF(last.X + (dx - 1799) / 100.0F, last.Y + (dy - 1799) / 100.0F);
            }
            var x30 = Gbl.GetN60(head);
            var y30 = Gbl.GetN60(sgf[ptr++]);
            // Short form uses one digit per axis with offset 29, covering -0.29 to 0.30.
            return new PointF(last.X + (x30 - 29) / 100.0F, last.Y + (y30 - 29) / 100.0F);
        }

        private static bool 可以合并两个相对坐标(int dx,int dy)
        {
            if (LastDelta.IsEmpty) return false;
            if (LastDelta.X * dx < 0 || LastDelta.Y * dy < 0) return false;
            // Cross-product test: the new step must be collinear with LastDelta. For example,
            // (10,5) followed by (4,2) gives 20 == 20 and merges into (14,7).
            if (LastDelta.X * dy != LastDelta.Y * dx) return false;
            LastDelta = new Point(LastDelta.X + dx, LastDelta.Y + dy);
            // If the sum leaves the short range, LastDelta is cleared and the caller writes a
            // fresh pair.
            if (LastDelta.X > -30 && LastDelta.X <= 30 && LastDelta.Y > -30 && LastDelta.Y <= 30) return true;
            LastDelta = Point.Empty;
            return false;
        }

        public static string PointListToSgfText(List<PointF> list)
        {
            if (list.Count < 2) throw Gbl.Exception();
            var p1 = list[0];
            LastDelta = Point.Empty;
            string sgf = PointTo第一个坐标(p1);
            for (int i = 1; i < list.Count;i++ )
            {
                var p2 = list[i];
                var dx = Convert.ToInt32((p2.X - p1.X) * 100);
                var dy = Convert.ToInt32((p2.Y - p1.Y) * 100);
                if (dx > -30 && dx <= 30 && dy > -30 && dy <= 30) 
                {
                    if (可以合并两个相对坐标(dx,dy))
                    {
                        // Overwrites the previous pair's two digits with the merged step, dropping
                        // the intermediate point.
                        sgf = sgf.Substring(0, sgf.Length - 2) + Gbl.SetN60(LastDelta.X + 29) + Gbl.SetN60(LastDelta.Y + 29);
                    }
                    else
                    {
                        sgf = sgf + Gbl.SetN60(dx + 29) + Gbl.SetN60(dy + 29);
                        LastDelta = new Point(dx, dy);
                    }
                } 
                else
                {
                    dx = dx + 1799;
                    dy = dy + 1799;
                    var x60 = dx / 60;
                    var x60r = dx % 60;
                    var y60 = dy / 60;
                    var y60r = dy % 60;
                    sgf = sgf + "*" + Gbl.SetN60(x60) + Gbl.SetN60(x60r) + Gbl.SetN60(y60) + Gbl.SetN60(y60r);
                    LastDelta = Point.Empty;
                }
                p1 = p2;
            }
            return sgf;
        }

        public static PointF[] FromSgfText(string sgf)
        {
            List<PointF> list = new List<PointF>();
            var p1 = 第一个坐标ToPoint(sgf);
            list.Add(p1);
            // Reading resumes after the four absolute digits; 相对坐标ToPoint advances ptr by 2 or 5.
            int ptr = 4;
            while (ptr < sgf.Length) 
            {
                var p2 = 相对坐标ToPoint(ref ptr, sgf, p1);
                list.Add(p2);
                p1 = p2;
            }
            return list.ToArray();
        }

    } // end of Helper

} // end of name
