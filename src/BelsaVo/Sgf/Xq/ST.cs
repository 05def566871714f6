/*
 * Represents a xiangqi piece as a single int: 0 is empty, 1 to 7 are the red pieces and 8 to 14
 * are the black pieces in the same order, and -1 is a border marker. The colour and kind queries
 * test value ranges, or pairs of values seven apart, and Opp shifts a piece by seven to swap its
 * side. The character and name tables are indexed by the same value. The From overloads therefore
 * map text back to a piece by its table position, and Char, ChnChar and ToString map a piece
 * forward to its text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;


namespace BelsaVo.Sgf.Xq
{
    /// <summary>象棋的子。</summary>
    public struct ST
    {
        /// <summary>
        /// The four tables share the piece index, so entry val describes the piece with that value;
        /// only ChessNames starts at the first red piece instead of at the empty value.
        /// </summary>
        public static char[] StdCharList = { '-', 'K', 'R', 'N', 'C', 'A', 'B', 'P', 'k', 'r', 'n', 'c', 'a', 'b', 'p' };
        public static char[] ChnCharList = { '空', '帅', '车', '马', '炮', '仕', '相', '兵', '将', '车', '马', '炮', '士', '象', '卒' };
        public static string[] StringList = { "空", "红帅", "红车", "红马", "红炮", "红仕", "红相", "红兵", "黑将", "黑车", "黑马", "黑炮", "黑士", "黑象", "黑卒" };
        public static string[] ChessNames = { "红帅", "红车", "红马", "红炮", "红仕", "红相", "红兵", "黑将", "黑车", "黑马", "黑炮", "黑士", "黑象", "黑卒" };
        public bool IsRed { get { return IsStone && val <= 7; } }
        public bool IsBlack { get { return val > 7; } }
        public bool IsEmpty { get { return val == 0; } }
        public bool IsStone { get { return val > 0; } }
        public bool Is马士象 { get { return Is马 || Is士 || Is象; } }
        public bool Is将帅 { get { return val == 1 || val == 8; } }
        public bool Is兵卒 { get { return val == 7 || val == 14; } }
        public bool Is车 { get { return val == 2 || val == 9; } }
        public bool Is马 { get { return val == 3 || val == 10; } }
        public bool Is炮 { get { return val == 4 || val == 11; } }
        public bool Is士 { get { return val == 5 || val == 12; } }
        public bool Is象 { get { return val == 6 || val == 13; } }
        /// <summary>
        /// Swaps side by shifting seven, so 3 (红马) becomes 10 (黑马) and 10 goes back to 3; it
        /// asserts that the value is a piece rather than empty.
        /// </summary>
        public ST Opp { get { Gbl.Assert(IsStone); return new ST(IsBlack ? val - 7 : val + 7); } }
        /// <summary>
        /// Values 1 to 7 are red, values above 7 are black, and 0 has no colour.
        /// </summary>
        public ColorType Color { get { return IsEmpty ? ColorType.无 : (val <= 7 ? ColorType.红 : ColorType.黑); } }
        public ColorType OppColor { get { return IsEmpty ? ColorType.无 : (val <= 7 ? ColorType.黑 : ColorType.红); } }
        public Brush Brush { get { return IsBlack ? Brushes.Black : Brushes.Red; } }
        public Pen Pen { get { return IsBlack ? Pens.Black : Pens.Red; } }
        public static bool operator ==(ST r1, ST r2) { return r1.val == r2.val; }
        public static bool operator !=(ST r1, ST r2) { return r1.val != r2.val; }
        public override bool Equals(object obj) { return obj is ST && ((ST)obj) == this; }
        public override int GetHashCode() { return val.GetHashCode(); }

        private int val;

        private ST(int val) { this.val = val; }
        public static ST From(int val) { return new ST(val); }
        public static ST From(char engChar)//这是个转换函数
        {
            // A negative result from IndexOf is clamped to 0, which gives the empty piece.
            int st = StdCharList.IndexOf(engChar);
            return new ST(Math.Max(0, st));
        }
        /// <summary>根据中文返回棋子。</summary>
        public static ST From(char chnChar, ColorType bw)
        {
            // The shared characters 车, 马 and 炮 are found first at their red index, and a black
            // request adds seven, so 马 with 黑 gives 3 + 7 = 10. 将, 士, 象 and 卒 are found at black
            // indices above 7 and are kept as found.
            int st = ChnCharList.IndexOf(chnChar);
            if (st <= 0) return 空;
            if (bw == ColorType.黑 && st <= 7) st += 7;
            return new ST(st);
        }
        public static ST From(string text2)
        {
            // Only full names at index 1 to 14 are accepted; anything else, including 空, gives the
            // empty piece.
            int st = StringList.IndexOf(text2);
            return (st < 1 || st > 14) ? From(0) : From(st);
        }
        /// <summary>
        /// These tables are indexed directly by val, covering values 0 to 14.
        /// </summary>
        public char Char { get { return StdCharList[val]; } }
        public char ChnChar { get { return ChnCharList[val]; } }
        public int Int { get { return val; } }
        /// <summary>
        /// Yields the fourteen pieces, red 1 to 7 and then black 8 to 14, skipping the empty value.
        /// </summary>
        public static IEnumerable<ST> Stones { get { for (int i = 1; i <= 14; i++) yield return new ST(i); } }

        public override string ToString() { return StringList[val]; }


        public static ST 空 = new ST(0);
        public static ST 红帅 = new ST(1);
        public static ST 红车 = new ST(2);
        public static ST 红马 = new ST(3);
        public static ST 红炮 = new ST(4);
        public static ST 红仕 = new ST(5);
        public static ST 红相 = new ST(6);
        public static ST 红兵 = new ST(7);
        public static ST 黑将 = new ST(8);
        public static ST 黑车 = new ST(9);
        public static ST 黑马 = new ST(10);
        public static ST 黑炮 = new ST(11);
        public static ST 黑士 = new ST(12);
        public static ST 黑象 = new ST(13);
        public static ST 黑兵 = new ST(14);
        /// <summary>
        /// Value -1 lies outside the tables; IsRed, IsBlack and IsStone are all false for it.
        /// </summary>
        public static ST 边 = new ST(-1);
    }
}
