/*
 * Value type for a board point that can also carry an end point, making a from→to coordinate.
 * Equality, hash and ToString use all four fields, so a combined coordinate differs from its own
 * start point. Parse and ToString convert between points and SGF letter text through Char2Int and
 * Int2Char.
 */
using System;
using System.Collections.Generic;

namespace BelsaVo
{
    /// <summary>
    /// 棋盘坐标（围棋、中象、国象共用），从 1 开始计数；Sgf 文本中以字母表示："a"=1 … "z"=26，"A"=27 … "Z"=52。
    /// (0,0) 表示停着（Pass）。组合坐标（起点→终点，用于象棋着法及箭头标记）的 Sgf 文本为 4 个字母，
    /// 也接受 "ab:cd"、"ab-cd" 的写法。
    /// </summary>
    public struct XY : IEquatable<XY>
    {
        public int x, y;
        // 组合坐标的终点，非组合坐标时为 0。
        int ex, ey;

        public XY(int x, int y)
        {
            this.x = x;
            this.y = y;
            ex = ey = 0;
        }

        public static readonly XY Pass = new XY(0, 0);
        public static readonly XY None = new XY(-1, -1);
        /// <summary>认输（不在棋盘上，不同于停着和 None）。</summary>
        public static readonly XY Resign = new XY(-2, -2);

        /// <summary>
        /// Requires a non-combined value, because Combine with a start of (0,0) also has x and y
        /// equal to 0.
        /// </summary>
        public bool IsPass => x == 0 && y == 0 && !IsCombine;
        public bool IsNone => this == None;

        /// <summary>是否是组合坐标（起点→终点）。</summary>
        public bool IsCombine => ex != 0 || ey != 0;
        public XY From => new XY(x, y);
        public XY To => IsCombine ? new XY(ex, ey) : new XY(x, y);

        /// <summary>
        /// A to point of (0,0) leaves ex and ey at 0, so the result is not combined and equals
        /// from.
        /// </summary>
        public static XY Combine(XY from, XY to)
        {
            var r = new XY(from.x, from.y);
            r.ex = to.x;
            r.ey = to.y;
            return r;
        }

        #region 相邻与距离

        /// <summary>相邻点：0 左，1 上，2 右，3 下，4..7 为四个斜角。</summary>
        public XY Dir(int dir)
        {
            switch (dir)
            {
                case 0: return new XY(x - 1, y);
                case 1: return new XY(x, y - 1);
                case 2: return new XY(x + 1, y);
                // Besides 0..7, -1 is also accepted as down and 8 as upper-left; any other value
                // throws.
                case -1: case 3: return new XY(x, y + 1);
                case 4: case 8: return new XY(x - 1, y - 1);
                case 5: return new XY(x + 1, y - 1);
                case 6: return new XY(x + 1, y + 1);
                case 7: return new XY(x - 1, y + 1);
                default: throw Gbl.Exception();
            }
        }

        /// <summary>上下左右的四个相邻点。</summary>
        public IEnumerable<XY> Dir4
        {
            get
            {
                for (int i = 0; i < 4; i++) yield return Dir(i);
            }
        }

        /// <summary>距离的平方：dx² + dy²（相邻为 1，斜邻为 2，马步为 5）。</summary>
        public int Distance(XY xy)
        {
            int dx = xy.x - x, dy = xy.y - y;
            return dx * dx + dy * dy;
        }

        /// <summary>横向、纵向的距离（绝对值）。</summary>
        public XY DistanceXY(XY xy) => new XY(Math.Abs(xy.x - x), Math.Abs(xy.y - y));

        /// <summary>是否上下左右相邻。</summary>
        public bool IsNearBy(XY xy) => Distance(xy) == 1;

        /// <summary>
        /// A combined coordinate is never in range; both axes use the same min and max.
        /// </summary>
        public bool InRange(int min, int max) => !IsCombine && x >= min && x <= max && y >= min && y <= max;

        /// <summary>Sgf 坐标文本是否在 19 路棋盘内。</summary>
        public static bool InRange19(string text)
        {
            XY xy;
            // Null or empty text parses as (0,0) and so fails InRange(1,19).
            return TryParse(text, out xy) && xy.InRange(1, 19);
        }

        #endregion

        #region Sgf 文本

        static int Char2Int(char c)
        {
            // Example: 'c' gives 3 and 'A' gives 27; any other character gives -1, which makes
            // TryParse fail.
            if (c >= 'a' && c <= 'z') return c - 'a' + 1;
            if (c >= 'A' && c <= 'Z') return c - 'A' + 27;
            return -1;
        }

        /// <summary>
        /// Inverse of Char2Int for 1..52: 3 gives 'c' and 27 gives 'A'.
        /// </summary>
        static char Int2Char(int n) => n > 26 ? (char)('A' + n - 27) : (char)('a' + n - 1);

        static bool TryParse(string text, out XY xy)
        {
            xy = Pass;
            if (text == null) return true;
            text = text.Trim();
            if (text == "" || text == "tt") return true;
            // "ab:cd" and "ab-cd" lose the separator and are then read as "abcd".
            if (text.Length == 5 && (text[2] == ':' || text[2] == '-')) text = text.Remove(2, 1);
            if (text.Length != 2 && text.Length != 4) return false;
            var vs = new int[text.Length];
            for (int i = 0; i < text.Length; i++)
                if ((vs[i] = Char2Int(text[i])) < 0) return false;
            xy = new XY(vs[0], vs[1]);
            // Example: "cdef" gives start (3,4) and end (5,6).
            if (text.Length == 4) xy = Combine(xy, new XY(vs[2], vs[3]));
            return true;
        }

        /// <summary>解析 Sgf 坐标文本："aa"，组合坐标 "aabb"（或 "aa:bb"、"aa-bb"）；空文本或 "tt" 为停着。</summary>
        public static XY Parse(string text)
        {
            XY xy;
            // Text of the wrong length or with a non-letter character throws, for example "abc" or
            // "a1".
            if (!TryParse(text, out xy)) throw Gbl.Exception("无法识别的坐标：" + text);
            return xy;
        }

        /// <summary>Sgf 坐标文本。停着为空串。</summary>
        public override string ToString()
        {
            // A combined point prints as two letter pairs; start (3,4) and end (5,6) give "cdef".
            if (IsCombine) return From.ToString() + To.ToString();
            // Covers Pass, None and Resign alike, since each has both coordinates at most 0.
            if (x <= 0 && y <= 0) return "";
            return new string(new[] { Int2Char(x), Int2Char(y) });
        }

        #endregion

        #region 相等

        public bool Equals(XY other) => x == other.x && y == other.y && ex == other.ex && ey == other.ey;
        public override bool Equals(object obj) => obj is XY && Equals((XY)obj);
        /// <summary>
        /// Six bits per field: (3,4) on its own hashes to 4 × 64 + 3 = 259.
        /// </summary>
        public override int GetHashCode() => ((ey * 64 + ex) * 64 + y) * 64 + x;
        public static bool operator ==(XY a, XY b) => a.Equals(b);
        public static bool operator !=(XY a, XY b) => !a.Equals(b);

        #endregion
    }
}
