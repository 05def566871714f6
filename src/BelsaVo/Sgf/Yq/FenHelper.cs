/*
 * Checks, reads and writes FEN strings for the 8 by 8 board, and stores the side to move in an SGF
 * root's FEN property. The board field is validated by counting characters, built from a board by
 * run-length encoding empty squares, and compared with the start position. The start position with
 * white to move is represented by having no FEN at all: CreateFrom returns null for it and Set黑先
 * passes null.
 */
using System;
using System.Linq;

namespace BelsaVo.Sgf.Yq
{
    public static class FenHelper
    {
        //初始态的FEN串
        public static string DefaultBoard { get { return "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1"; } }
        public static string EmptyBoard { get { return "8/8/8/8/8/8/8/8 w - - 0 1"; } }
        public static string EmptyBoardButKing { get { return "3k4/8/8/8/8/8/8/3K4 w - - 0 1"; } }

        private static bool IsValidChar(char c)
        {
            // Allows digits 1 to 8 and the six piece letters in either case.
            if (c.Between('1', '8'))
                return true;
            return char.ToUpper(c).In('P', 'R', 'N', 'B', 'Q', 'K');
        }
        private static bool IsValidLine(string line)
        {
            // Digits count as that many squares and letters as one, so "3k4" sums to 3 + 1 + 4 =
            // 8.
            return line.Sum(c => char.IsDigit(c) ? c - '0' : 1) == 8;
        }

        //========================================================================
        //
        //  合法性检验
        //
        //========================================================================
        public static void CheckValid(string val)
        {
            // A null value passes without error.
            if (val == null)
                return;

            // Fields are split on spaces, tabs or newlines, with empty ones dropped; only 1, 2 or
            // 6 fields are accepted.
            string[] parts = val.Split(' ', '\t', '\n').Where(s=>!string.IsNullOrEmpty(s)).ToArray();

            if (!parts.Length.In(1, 2, 6))
                throw new SgfException("不可识别的FEN格式！");

            string[] line = parts[0].Split('/');
            if (line.Length != BoardBase.Size)
                throw new SgfException("不可识别的FEN格式！");
            if (!line.All(s=>s.All(IsValidChar)))
                throw new SgfException("不可识别的棋子字符！");

            if (!line.All(IsValidLine))
                throw new SgfException("不可识别的FEN格式！");

            // The side to move is checked only when present; later fields are not examined.
            if (parts.Length >= 2 && !parts[1].In("w", "W", "b", "B"))
                throw new SgfException("不可识别的FEN先后手描述内容！");
        }

        public static int StoneCount(string fenText)
        {
            int cnt = 0;
            // Counts letters up to the first Unicode separator, such as the space before the side
            // field; digits and slashes are not counted.
            foreach (char c in fenText)
            {
                if (char.IsLetter(c))
                    cnt++;
                else if (char.IsSeparator(c))
                    break;
            }
            return cnt;
        }

        public static string GetBoardData(string fenText)  //获取FEN的第1段字符串
        {
            if (fenText == null) return null;
            return fenText.Split(' ', '\t', '\n')[0];
        }

        public static string Create第一段文字(StoneBoard bd)
        {
            int nSpaceCount = 0;
            string s = null;
            // Row y 1 is written first. Each run of empty squares becomes its count, flushed
            // before the next piece or at the row end, so an empty board gives 8/8/8/8/8/8/8/8.
            for (int y = 1; y<=BoardBase.Size ; ++y)
            {
                for (int x=1 ; x<=BoardBase.Size ; ++x)
                {
                    ST st = bd[x, y];
                    if (st == ST.空)
                    {
                        nSpaceCount++;
                    }
                    else
                    {
                        if (nSpaceCount > 0)
                        {
                            s += nSpaceCount.ToString();
                            nSpaceCount = 0;
                        }
                        s += st.Char.ToString();
                    }
                }
                if (nSpaceCount > 0)
                {
                    s += nSpaceCount.ToString();
                    nSpaceCount = 0;
                }
                if (y < BoardBase.Size) s += "/";
            }
            return s; 
        }

        public static string CreateFrom(StoneBoard bd, string rest = " w KQkq - 0 1")
        {
            string s1 = Create第一段文字(bd) + rest;
            // The start position with white to move comes back as null.
            if (s1 == DefaultBoard ) return null;
            return s1;
        }

        public static bool IsDefaultPosition(StoneBoard bd)
        {
            // Only the board field is compared; all its runs are single digits, so each run
            // matches one character.
            string[] arr = FenHelper.DefaultBoard.Split(' ', '\t', '\n');
            string s1 = arr[0];

            int nSpaceCount = 0;
            int iCount1 = 0;
            for (int y = 1; y <= BoardBase.Size; ++y)
            {
                for (int x = 1; x <= BoardBase.Size; ++x)
                {
                    ST st = bd[new XY(x,y)];
                    if (st == ST.空)
                    {
                        nSpaceCount++;
                    }
                    else
                    {
                        if (nSpaceCount>0)
                        {
                            if (nSpaceCount.ToString()!=s1[iCount1].ToString())
                                return false;
                            nSpaceCount = 0;
                            iCount1 ++;
                        }

                        //只有当结束一个空格区之后，才能走s1[iCount++]，
                        //否则iCount1和nSpaceCount可能对应一个数，不能一起++
                        if (st.Char != s1[iCount1++])
                            return false;
                    }
                }

                if (nSpaceCount > 0)
                {
                    if (nSpaceCount.ToString() != s1[iCount1].ToString())
                        return false;
                    nSpaceCount = 0;
                    iCount1 ++;
                }
                // Steps over the slash between rows.
                iCount1 ++;
            }
            return true;
        }

        //判断黑先
        public static bool Is黑先(SgfFen fen)
        {
            if (fen == null)
                return false;

            // Splits on single spaces only; a second field of b or B means black moves first.
            string[] parts = fen.Val.Split(' ');
            return (parts.Length > 1 && parts[1].In("b", "B"));
        }

        //========================================================================
        //
        //  设置相关方法
        //
        //========================================================================
        //为一个对象设置黑白先
        public static void Set黑先(SgfNode root, bool is黑先)
        {
            if (root.Fen == null)
            {
                if (is黑先)
                    root.SetProp("FEN", FenHelper.DefaultBoard.Replace('w', 'b'));
            }
            else
            {
                string[] arr = root.Fen.Val.Split(' ');
                if (is黑先)
                {
                    if (arr.Length == 1)
                    {
                        // A board-only FEN gets black to move plus default values for the
                        // remaining fields.
                        root.SetProp("FEN", root.Fen.Val + " b - - 0 1");
                    }
                    else
                    {
                        arr[1] = "b";
                        root.SetProp("FEN", arr.JoinSP());
                    }
                }
                else if (arr.Length > 1)
                {
                    // Setting white on a one-field FEN changes nothing; otherwise a result equal
                    // to DefaultBoard is passed as null.
                    arr[1] = "w";
                    string val = arr.JoinSP();
                    root.SetProp("FEN", val == FenHelper.DefaultBoard  ? null : val);
                }
            }
        }
    }
}
