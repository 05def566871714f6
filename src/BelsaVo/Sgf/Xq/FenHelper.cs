/*
 * Validates, reads and writes FEN text for the 9 by 10 board, and keeps a game root's side-to-move
 * field in step. Board text is built from a StoneBoard with the same run-length rule SetPositions
 * reads. The standard starting position is represented by null instead of its FEN string, both in
 * CreateFrom and in Set黑先.
 */
using System;
using System.Linq;

namespace BelsaVo.Sgf.Xq
{
    public static class FenHelper
    {
        #region Constants
        // http://en.wikipedia.org/wiki/Forsyth–Edwards_Notation
        public const string DefaultBoard = "rnbakabnr/9/1c5c1/p1p1p1p1p/9/9/P1P1P1P1P/1C5C1/9/RNBAKABNR w - - 0 1";
        //“红先黑后”开局
        public const string EmptyBoard = "9/9/9/9/9/9/9/9/9/9 w - - 0 1";
        public const string EmptyBoardButKing = "4k4/9/9/9/9/9/9/9/9/4K4 w - - 0 1";
        #endregion

        #region Valid
        private static bool IsValidChar(char c)
        {
            if (c.Between('1', '9')) return true;
            return char.ToUpper(c).In('P', 'R', 'N', 'B', 'A', 'K', 'C');
        }

        /// <summary>
        /// A digit counts as its value (c - 0x30 for an ASCII digit) and a letter counts as one
        /// point; a rank is valid only when the total is 9. Example: 1c5c1 gives 1+1+5+1+1 = 9.
        /// </summary>
        private static bool IsValidLine(string line)
        {
            return line.Sum(c => char.IsDigit(c) ? c - 0x30 : 1) == BoardBase.SizeX;
        }

        /// <summary>
        /// A null value passes. Fields are split on space, tab and newline, with empty fields
        /// dropped. The check accepts 1, 2 or 6 fields and requires 10 ranks. When a second field
        /// is present it must be w or b in either case. Any failure throws SgfException.
        /// </summary>
        public static void CheckValid(string val)
        {
            if (val == null) return;
            string[] ws = val.Split(' ', '\t', '\n').Where(s => !string.IsNullOrEmpty(s)).ToArray();
            if (!ws.Length.In(1, 2, 6)) throw new SgfException("不可识别的FEN格式！");
            string[] names = ws[0].Split('/');
            if (names.Length != BoardBase.SizeY) throw new SgfException("不可识别的FEN格式！");
            if (!names.All(s => s.All(IsValidChar))) throw new SgfException("不可识别的棋子字符！");
            if (!names.All(IsValidLine)) throw new SgfException("不可识别的FEN格式！");
            if (ws.Length >= 2 && !ws[1].In("w", "W", "b", "B")) throw new SgfException("不可识别的FEN先后手描述内容！");
        }
        #endregion VALID

        #region Count Func
        /// <summary>
        /// Counts letters up to the first Unicode separator. A space is a separator but tab and
        /// newline are not, so with normal spacing the side-to-move letter is not counted.
        /// </summary>
        public static int StoneCount(string fenText)
        {
            int n = 0;
            foreach (char c in fenText)
            {
                if (char.IsLetter(c)) n++;
                else if (char.IsSeparator(c)) break;
            }
            return n;
        }

        public static string GetBoardData(string fenText)
        {
            if (fenText == null) return null;
            return fenText.Split(' ', '\t', '\n').First();
        }

        /// <summary>
        /// Each run of empty points becomes its length, written before the next stone and at the
        /// end of a rank. result starts as null, which concatenation treats as empty, so an empty
        /// rank gives 9.
        /// </summary>
        public static string Create第一段文字(StoneBoard bd)
        {
            int nSpace = 0;
            string result = null;
            for (int y = 1; y <= BoardBase.SizeY; y++)
            {
                for (int x = 1; x <= BoardBase.SizeX; x++)
                {
                    var stone = bd[x, y];
                    if (stone == ST.空)
                    {
                        nSpace++;
                        continue;
                    }
                    else
                    {
                        if (nSpace > 0)
                        {
                            result += nSpace.ToString();
                            nSpace = 0;
                        }
                    }
                    result += stone.Char;
                }
                if (nSpace > 0)
                {
                    result += nSpace.ToString();
                    nSpace = 0;
                }
                if (y < BoardBase.SizeY) result += "/";
            }
            return result;
        }
        /// <summary>
        /// Returns null when the text equals DefaultBoard, so callers read null as the standard
        /// start.
        /// </summary>
        public static string CreateFrom(StoneBoard bd, string rest = " w - - 0 1")
        {
            string s = Create第一段文字(bd) + rest;
            if (s == DefaultBoard) return null;
            return s;
        }


        /// <summary>
        /// Compares the board with DefaultBoard's placement field character by character, without
        /// building a string. i steps through that field and skips each '/' after a rank. A run is
        /// at most 9, so one character covers each run.
        /// </summary>
        public static bool IsDefaultPosition(StoneBoard bd)
        {
            string[] ws = DefaultBoard.Split(' ', '\t', '\n');
            string s = ws[0];
            int nSpaceCnt = 0;
            int i = 0; //'s chars pointer
            for (int y = 1; y <= BoardBase.SizeY; y++)
            {
                for (int x = 1; x <= BoardBase.SizeX; x++)
                {
                    var stone = bd[x, y];
                    if (stone == ST.空)
                    {
                        nSpaceCnt++;
                        continue;
                    }
                    else
                    {
                        if (nSpaceCnt > 0)
                        {
                            if (nSpaceCnt.ToString() != s[i].ToString()) return false;
                            nSpaceCnt = 0;
                            i++; //for space
                        }
                    }
                    if (stone.Char != s[i++]) return false;
                }
                if (nSpaceCnt > 0)
                {
                    if (nSpaceCnt.ToString() != s[i].ToString()) return false;
                    nSpaceCnt = 0;
                    i++; //for space
                }
                i++; //for "/"
            }
            return true;
        }
        #endregion Count Func

        #region Who Move First
        /// <summary>
        /// Red moves first unless the second space-separated field is b or B. A missing FEN or a
        /// one-field FEN means red moves first.
        /// </summary>
        public static bool Is黑先(SgfFen fen)
        {
            if (fen == null) return false;
            string[] ws = fen.Val.Split(' ');
            return (ws.Length > 1 && ws[1].In("b", "B"));
        }

        /// <summary>
        /// With no FEN stored, the standard start is implied. Black first stores DefaultBoard with
        /// its only w changed to b, and red first needs nothing. A one-field FEN gets " b - - 0 1"
        /// appended. Red first only rewrites an existing second field, and stores null when the
        /// result equals the default.
        /// </summary>
        public static void Set黑先(SgfNode root, bool is黑先)
        {
            if (root.Fen == null)
            {
                if (is黑先) root.SetProp("FEN", DefaultBoard.Replace('w', 'b'));
            }
            else
            {
                string[] ws = root.Fen.Val.Split(' ');
                if (is黑先)
                {
                    if (ws.Length == 1)
                    {
                        root.SetProp("FEN", root.Fen.Val + " b - - 0 1");
                    }
                    else
                    {
                        ws[1] = "b";
                        root.SetProp("FEN", ws.JoinSP());
                    }
                }
                else
                {
                    if (ws.Length > 1)
                    {
                        ws[1] = "w";
                        string s = ws.JoinSP();
                        root.SetProp("FEN", (s == DefaultBoard ? null : s));
                    }
                }
            }
        }
        #endregion Color Order
    }
}
