/*
 * Adds output formatting helpers and component-wise PointF arithmetic to the shared global
 * helpers.
 */
using System;
using System.Drawing;

using BelsaVo.Wf;
using static BelsaVo.Wf.Ad;

namespace BelsaVo.Svg
{
    public class Gbl : BelsaVo.Wf.Gbl
    {
        public static Action PlayMouseOnEffect;
        public static Action PlayMouseClickEffect;

        public static void Speak(string msg, Action callback)
        {
        }

        /// <summary>
        /// At most one decimal with trailing zeros dropped, e.g. 3.14 gives "3.1" and 3.0 gives
        /// "3".
        /// </summary>
        public static string ToStr1(float f)
        {
            return f.ToString("0.#");
        }

        /// <summary>
        /// Always two decimals, e.g. 3.1 gives "3.10".
        /// </summary>
        public static string ToStr2(float f)
        {
            return f.ToString("0.00");
        }

        public static string ToString2(PointF v2)
        {
            return "(" + ToStr2(v2.X) + "," + ToStr2(v2.Y) + ")";
        }

    }

    /// <summary>
    /// Each method works per component, e.g. (1,2).Add(3,4) gives (4,6).
    /// </summary>
    public static class ExtendedMethods_For_PointF
    {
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
    }
}
