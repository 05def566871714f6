/*
 * An immutable chess piece value: one int from 0 (empty) to 12, with lookup arrays indexed by that
 * int for FEN letters, Unicode symbols and names. From parses a FEN letter; equality and hashing
 * use the int alone.
 */
using System;

namespace BelsaVo.Sgf.Yq
{
    /// <summary>国际象棋的子（FEN 字符：白方大写 KQRNBP，黑方小写）。</summary>
    public struct ST
    {
        /// <summary>
        /// Values 1 to 6 are White and 7 to 12 Black, which is why IsBlack tests val &gt;= 7.
        /// </summary>
        public const int CONST_空 = 0;
        public const int CONST_白王 = 1, CONST_白后 = 2, CONST_白车 = 3, CONST_白马 = 4, CONST_白象 = 5, CONST_白兵 = 6;
        public const int CONST_黑王 = 7, CONST_黑后 = 8, CONST_黑车 = 9, CONST_黑马 = 10, CONST_黑象 = 11, CONST_黑兵 = 12;
        /// <summary>国象没有“士”：这两个值不对应任何棋子（StoneBoard.Can放置 沿用象棋的分支）。</summary>
        public const int CONST_白士 = 13, CONST_黑士 = 14;

        /// <summary>
        /// Index matches the CONST_ values, with the empty square at position 0.
        /// </summary>
        static readonly char[] StdCharList = { '-', 'K', 'Q', 'R', 'N', 'B', 'P', 'k', 'q', 'r', 'n', 'b', 'p' };
        static readonly char[] PicCharList = { '＋', '♔', '♕', '♖', '♘', '♗', '♙', '♚', '♛', '♜', '♞', '♝', '♟' };
        /// <summary>
        /// StringList has 空 at 0; ChessNames leaves it out, so ChessNames[i] is the name for value
        /// i+1.
        /// </summary>
        static readonly string[] StringList = { "空", "白王", "白后", "白车", "白马", "白象", "白兵", "黑王", "黑后", "黑车", "黑马", "黑象", "黑兵" };
        /// <summary>各棋子的名字（与 ToString 相同），缩略图资源 "YqMisc.名字" 用它。</summary>
        public static readonly string[] ChessNames = { "白王", "白后", "白车", "白马", "白象", "白兵", "黑王", "黑后", "黑车", "黑马", "黑象", "黑兵" };

        /// <summary>
        /// The only state; default(ST) holds 0 and so equals 空.
        /// </summary>
        private readonly int val;
        private ST(int val) { this.val = val; }

        public static readonly ST 空 = new ST(CONST_空);
        public static readonly ST 白王 = new ST(CONST_白王);
        public static readonly ST 白后 = new ST(CONST_白后);
        public static readonly ST 白车 = new ST(CONST_白车);
        public static readonly ST 白马 = new ST(CONST_白马);
        public static readonly ST 白象 = new ST(CONST_白象);
        public static readonly ST 白兵 = new ST(CONST_白兵);
        public static readonly ST 黑王 = new ST(CONST_黑王);
        public static readonly ST 黑后 = new ST(CONST_黑后);
        public static readonly ST 黑车 = new ST(CONST_黑车);
        public static readonly ST 黑马 = new ST(CONST_黑马);
        public static readonly ST 黑象 = new ST(CONST_黑象);
        public static readonly ST 黑兵 = new ST(CONST_黑兵);

        /// <summary>由 FEN 字符得到棋子，不认识的字符为空。</summary>
        public static ST From(char fenChar)
        {
            // IndexOf gives -1 for unknown characters and Max lifts it to 0: 'x' gives 空, 'N'
            // gives 白马 (4) and 'p' gives 黑兵 (12).
            return new ST(Math.Max(0, Array.IndexOf(StdCharList, fenChar)));
        }

        public int Int { get { return val; } }
        public bool IsEmpty { get { return val == CONST_空; } }
        public bool IsStone { get { return val != CONST_空; } }
        public bool IsBlack { get { return val >= CONST_黑王; } }
        /// <summary>
        /// Char and PicChar read the arrays by val, so 白后.Char is 'Q'.
        /// </summary>
        public char Char { get { return StdCharList[val]; } }
        public char PicChar { get { return PicCharList[val]; } }

        public static bool operator ==(ST a, ST b) { return a.val == b.val; }
        public static bool operator !=(ST a, ST b) { return a.val != b.val; }
        /// <summary>
        /// Matches only boxed ST values with the same int.
        /// </summary>
        public override bool Equals(object obj) { return obj is ST && ((ST)obj).val == val; }
        public override int GetHashCode() { return val; }
        public override string ToString() { return StringList[val]; }
    }
}
