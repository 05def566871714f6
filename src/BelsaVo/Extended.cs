/*
 * Small helpers: one-step grid moves for Point and PointF, vector add and subtract, a rectangle's
 * centre and "x,y" text, the exception types for text that cannot be read as Sgf or Yml, and
 * reading a resource id from an element's Rid or RID attribute.
 */
using System;
using System.Drawing;
using Stream = System.IO.Stream;

namespace BelsaVo
{
    public static class PointEx
    {
        /// <summary>
        /// Returns 3 minus the value, so the values 1 and 2 swap with each other.
        /// </summary>
        public static ColorType Opp(this ColorType clr)
        {
            return (ColorType)(3 - (int)clr);
        }

        /// <summary>
        /// Moves one unit: 0 is X-1, 1 is Y-1, 2 is X+1, and 3 or -1 is Y+1. 4 to 7 are the
        /// diagonals (-1,-1), (+1,-1), (+1,+1) and (-1,+1), and 8 repeats 4. Any other value
        /// throws.
        /// </summary>
        public static Point Dir(this Point pt, int dir)
        {
            switch (dir)
            {
                case 0: return new Point(pt.X - 1, pt.Y);
                case 1: return new Point(pt.X, pt.Y - 1);
                case 2: return new Point(pt.X + 1, pt.Y);
                case -1: case 3: return new Point(pt.X, pt.Y + 1);
                case 4: return new Point(pt.X - 1, pt.Y - 1);
                case 5: return new Point(pt.X + 1, pt.Y - 1);
                case 6: return new Point(pt.X + 1, pt.Y + 1);
                case 7: return new Point(pt.X - 1, pt.Y + 1);
                case 8: return new Point(pt.X - 1, pt.Y - 1);
                default: throw Gbl.Exception(null);
            }
        }

        /// <summary>
        /// Uses the same direction table as the Point overload, applied to float coordinates.
        /// </summary>
        public static PointF Dir(this PointF pt, int dir)
        {
            switch (dir)
            {
                case 0: return new PointF(pt.X - 1, pt.Y);
                case 1: return new PointF(pt.X, pt.Y - 1);
                case 2: return new PointF(pt.X + 1, pt.Y);
                case -1: case 3: return new PointF(pt.X, pt.Y + 1);
                case 4: return new PointF(pt.X - 1, pt.Y - 1);
                case 5: return new PointF(pt.X + 1, pt.Y - 1);
                case 6: return new PointF(pt.X + 1, pt.Y + 1);
                case 7: return new PointF(pt.X - 1, pt.Y + 1);
                case 8: return new PointF(pt.X - 1, pt.Y - 1);
                default: throw Gbl.Exception(null);
            }
        }

        public static PointF Add(this PointF p1, PointF p2)
        {
            return new PointF(p1.X + p2.X, p1.Y + p2.Y);
        }
        public static PointF Add(this PointF p1, float x, float y)
        {
            return new PointF(p1.X + x, p1.Y + y);
        }
        public static PointF Minus(this PointF p1, PointF p2)
        {
            return new PointF(p1.X - p2.X, p1.Y - p2.Y);
        }
        public static PointF Minus(this PointF p1, float x, float y)
        {
            return new PointF(p1.X - x, p1.Y - y);
        }
        /// <summary>
        /// The centre is the top-left corner plus half the size, e.g. location (10,20) with size
        /// 4×6 gives (12,23).
        /// </summary>
        public static PointF CenterPoint(this RectangleF r) => r.Location.Add(r.Width / 2, r.Height / 2);

        public static string Str(this PointF pt) => $"{pt.X},{pt.Y}";
        public static string Str(this Point pt) => $"{pt.X},{pt.Y}";
    }



    /// <summary>
    /// Derives from YmlException, so a handler that catches YmlException also catches Sgf failures.
    /// </summary>
    public class SgfException : YmlException
    {
        public SgfException(string msg = "无法解释Sgf文本！") : base(msg) { }
        #region DEBUG
        public static bool Debug方式遇到错误时中断 = true;
        #endregion
    }
    public class YmlException : Exception
    {
        public YmlException(string msg = "无法解释Yml文本！") : base(msg) { }
    }

    /// <summary>
    /// 扩展方法
    /// </summary>
    public static class Extended
    {
        public static string FullPath(this PkElm elm)
        {
            // Reads Rid first and falls back to RID. The path is Def.Common8Path combined with the
            // id's string form and its file extension.
            Res8 rid = (Res8)(elm.Attr("Rid") ?? elm.Attr("RID"));
            return System.IO.Path.Combine(Def.Common8Path, (string)rid + "." + rid.FileExt);
        }
        /// <summary>
        /// Does the same attribute lookup as FullPath but builds no path.
        /// </summary>
        public static Res8 RID(this PkElm elm)
        {
            return (Res8)(elm.Attr("Rid") ?? elm.Attr("RID"));
        }
    }
}
