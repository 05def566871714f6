/*
 * Holds a xiangqi position in a bordered 121-cell array and converts between moves and
 * four-character classic Chinese move notation. Squares are addressed 1-based, x 1–9 and y 1–10,
 * with black's palace at small y and red's at large y, and every cell outside that grid stays as
 * the border value. Make经典读法 writes notation from the board as it stands before a move is played.
 * CreateMoveFrom经典读法 parses notation: it stores the text in a static field that the Explain and
 * CreateMoveFrom helpers read, scans columns for candidate pieces and keeps the first one that
 * CanPlayInRule accepts. The same rule check drives the check test in Is将军.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Dortatix.Xq
{
    /// <summary>
    /// Enumerating a board yields the 90 playable squares row by row, from (1,1) to (9,10).
    /// </summary>
    public class BoardBase : IEnumerable<XY>
    {
        /// <summary>
        /// Cell count of Data. The row stride in the indexers is SizeY (10), so playable squares
        /// use indices 11 to 109: (5,1) maps to 15 and (9,10) to 109.
        /// </summary>
        public static int Length { get { return 121; } }
        public static int SizeX { get { return 9; } }
        public static int SizeY { get { return 10; } }

        /// <summary>
        /// Cells outside the 9x10 grid hold ST.边 and are never reached by enumeration.
        /// </summary>
        public ST[] Data;
        /// <summary>
        /// Static, so every BoardBase instance shares the text currently being parsed.
        /// CreateMoveFrom经典读法 sets it, and the red parsing helpers and the not-found error messages
        /// read it.
        /// </summary>
        private static string text4;

        public BoardBase()
        {
            // Fill everything with the border value first; Clear then empties only the enumerated
            // squares, which leaves the frame around them.
            Data = new ST[Length];
            for (int i = 0; i < Length; i++) Data[i] = ST.边;
            Clear();
        }

        public BoardBase(BoardBase src)
        {
            Data = new ST[Length];
            // Copies all 121 cells, border included, so the new board needs no Clear.
            src.CopyTo(this);
        }

        public void Clear()
        {
            foreach (XY xy in this)
                this[xy] = ST.空;
        }

        /// <summary>
        /// Overwrites the target's array element by element; the target keeps its own Data array.
        /// </summary>
        public void CopyTo(BoardBase bd)
        {
            for (int i = 0; i < Length; i++)
                bd.Data[i] = this.Data[i];
        }

        public ST this[XY xy]
        {
            get
            {
                return Data[xy.y * SizeY + xy.x];
            }
            set
            {
                int i = xy.y * SizeY + xy.x;
                if (Data[i] == value) return;
                Data[i] = value;
            }
        }

        public ST this[int x, int y]
        {
            get
            {
                return Data[y * SizeY + x];
            }
            set
            {
                // Routes through the XY indexer so both setters share one write path.
                this[new XY(x, y)] = value;
            }
        }
        /// <summary>
        /// Builds a move for the piece standing on from and plays it on this board, so the board is
        /// left in the position after the move. The notation must be computed before PlayMove,
        /// because Make经典读法 counts pieces in the source column of the unmoved position. The check
        /// test runs afterwards, against the side opposite the mover.
        /// </summary>
        public Move CreateMove(XY from, XY to)
        {
            Move m = new Move()
            {
                St = this[from],
                From = from,
                To = to,
            };
            m.经典读法 = Make经典读法(m);
            m.Type = MoveType.正常;
            PlayMove(m);
            if (Is将军(m.St.OppColor))
                m.Type = MoveType.将军;
            return m;
        }
        public void PlayMove(Move m)
        {
            // Precondition: the From square holds m.St.
            Gbl.Assert(this[m.From] == m.St);
            // The piece on To, if any, is stored as Prisoner before it is overwritten; an empty To
            // leaves Prisoner unchanged.
            if (this[m.To] != ST.空)
                m.Prisoner = this[m.To];
            this[m.From] = ST.空;
            this[m.To] = m.St;
        }
        /// <summary>
        /// True when any piece of the other side could, by CanPlayInRule, move onto this side's
        /// general.
        /// </summary>
        public bool Is将军(ColorType 将帅方)
        {
            return !CheckMatePosition(将帅方).IsNone;
        }
        XY CheckMatePosition(ColorType 将帅方)
        {
            var 将帅位置 = Get将帅位置(将帅方);
            // Derives the other side arithmetically from the enum value, so it relies on the two
            // sides' ColorType values summing to 3.
            var 攻方 = (ColorType)(3 - (int)将帅方);
            foreach (XY xy in this)
            {
                if (this[xy].Color != 攻方) continue;
                // Returns the general's square at the first attacker that can reach it; XY.None
                // means no attacker can.
                if (CanPlayInRule(xy, 将帅位置)) return 将帅位置;
            }
            return XY.None;
        }
        /// <summary>
        /// Searches only the palace: columns 4–6 with rows 1–3 for black, or rows 10 down to 8 for
        /// red. Returns XY.None if the general is not there.
        /// </summary>
        XY Get将帅位置(ColorType who)
        {
            if (who == ColorType.黑)
            {
                for (int i = 4; i <= 6; i++)
                {
                    for (int j = 1; j <= 3; j++)
                    {
                        if (this[i, j] == ST.黑将)
                            return new XY(i, j);
                    }
                }
            }
            else // 红
            {
                for (int i = 4; i <= 6; i++)
                {
                    for (int j = SizeY; j >= 8; j--)
                    {
                        if (this[i, j] == ST.红帅) return new XY(i, j);
                    }
                }
            }
            return XY.None;
        }
        /// <summary>
        /// Parses four characters into a Move for this board without playing it. The last character
        /// picks the side: a Chinese numeral means red, a full-width digit means black, and
        /// anything else throws.
        /// </summary>
        public Move CreateMoveFrom经典读法(string txt4)
        {
            Gbl.Assert(txt4.Length == 4);
            // Must be stored before dispatch, because the red helpers and the not-found errors
            // read the static copy.
            text4 = txt4;
            if (红数字.IndexOf(txt4[3]) >= 0) return ExplainRed();
            if (黑数字.IndexOf(txt4[3]) >= 0) return ExplainBlack();
            throw Gbl.Exception("无法识别的经典读法象棋文本：“" + txt4 + "”");
        }
        /// <summary>
        /// In both tables index i holds the numeral for value i+1; red text uses the first table
        /// and black text the second.
        /// </summary>
        static char[] 红数字 = new char[] { '一', '二', '三', '四', '五', '六', '七', '八', '九' };
        static char[] 黑数字 = new char[] { '１', '２', '３', '４', '５', '６', '７', '８', '９' };
        char Get进退数字(Move m)
        {
            // Step count for straight moves: the table index is the rank distance minus one, so a
            // move from y=7 to y=4 gives index 2, red '三'.
            var i = Math.Abs(m.To.y - m.From.y) - 1;
            return m.St.IsBlack ? 黑数字[i] : 红数字[i];
        }
        char Get数字列From(Move m)
        {
            // Black numbers files by x directly (x=1 gives '１'). Red counts from the other edge,
            // so x=9 gives '一' and x=1 gives '九'.
            return m.St.IsBlack ? 黑数字[m.From.x - 1] : 红数字[SizeX - m.From.x];
        }
        char Get数字列To(Move m)
        {
            return m.St.IsBlack ? 黑数字[m.To.x - 1] : 红数字[SizeX - m.To.x];
        }
        /// <summary>
        /// Must run on the position before the move, because it reads m.St in the source column to
        /// count same pieces there and to rank the moving one among them.
        /// </summary>
        public string Make经典读法(Move m)
        {
            // Drops the first character of the piece's text and keeps the rest as the piece name.
            string s = m.St.ToString().Substring(1);
            // 统计重线数目
            int 重现数目 = 0;
            // Counts identical pieces in the source column. The moving piece itself is included,
            // so 1 means it stands alone and a larger value calls for a front/back prefix.
            for (int y = 1; y <= SizeY; y++)
            {
                if (this[m.From.x, y] == m.St) 重现数目++;
            }
            // Zero means m.St is not in its From column, so the move does not belong to this
            // board.
            if (重现数目 == 0) throw Gbl.Exception("着手与棋盘不匹配：" + ToString());

            // Relational operators bind tighter than ^, so this is IsBlack XOR (To.y > From.y):
            // red moving to larger y is 退, black moving to larger y is 进. Example: red from y=7 to
            // y=6 gives false^false, so '进'.
            var 进退 = m.St.IsBlack ^ m.To.y > m.From.y ? '退' : '进';

            // Horse, advisor and elephant always name the source and target files with no prefix.
            // Example: a red horse moving up from x=8 to x=7 gives name + '二' + '进' + '三'.
            if (m.St.Is马士象)
                return s + Get数字列From(m).ToString() + 进退 + Get数字列To(m).ToString();
            else if (m.From.y == m.To.y)
            {
                // A lone piece names its file. When several share the file, the prefix from 重线棋子编号
                // is used and the source file is left out.
                if (重现数目 == 1)
                    return s + Get数字列From(m) + '平' + Get数字列To(m);
                else
                    return 重线棋子编号(m) + s + '平' + Get数字列To(m);
            }
            else // 进或退
            {
                // Straight moves end with a step count, not a file.
                if (重现数目 == 1)
                    return s + Get数字列From(m).ToString() + 进退 + Get进退数字(m);
                else
                    return 重线棋子编号(m) + s + 进退 + Get进退数字(m);
            }
        }
        /// <summary>
        /// Ranks the moving piece among identical pieces in its file, counting from that side's
        /// front. Red scans from y=1 because red advances toward smaller y; black scans from y=10.
        /// Example: red soldiers at y=4,5,6 in one file; the one at y=5 gives count 2 with one
        /// behind, so '二', and the one at y=6 gives '后'.
        /// </summary>
        string 重线棋子编号(Move m)
        {
            int 重线编号 = 1;
            bool queue = false;
            if(m.St.IsRed)
            {
                for (int y = 1; y <= SizeY; y++)
                {
                    if (y == m.From.y)
                    {
                        // 如果是兵卒，且发现后面还有同线棋子，则用数字编号
                        if (m.St.Is兵卒)
                        {
                            for (int i = y + 1; i <= SizeY; i++)
                            {
                                if (this[m.From.x, i] == m.St) queue = true;
                            }
                        }
                        // Stops at the moving piece, so only pieces in front of it are counted.
                        break;
                    }
                    if (this[m.From.x, y] == m.St) 重线编号++;
                }
            }
            else
            {
                for (int y = SizeY; y >= 1; y--)
                {
                    if (y == m.From.y)
                    {
                        // 如果是兵卒，且发现后面还有同线棋子，则用数字编号
                        if (m.St.Is兵卒)
                        {
                            for (int i = y - 1; i >= 1; i--)
                            {
                                if (this[m.From.x, i] == m.St) queue = true;
                            }
                        }
                        break;
                    }
                    if (this[m.From.x, y] == m.St) 重线编号++;
                }
            }
            // Nothing in front means '前'. Soldiers with more of their kind behind get an ordinal;
            // every other case gets '后'.
            if (重线编号 == 1) return "前";
            // Ordinals come from the red numeral table for both sides.
            if (queue) return 红数字[重线编号 - 1].ToString();
            return "后";
        }
        /// <summary>
        /// Returns the first st in column x at or after row yb, scanning toward larger y. The
        /// parsing loops pass From.y + 1 to resume after a rejected candidate; when none is left it
        /// throws with the parsed text.
        /// </summary>
        XY Find棋子(int x, int yb, ST st)
        {
            for (int y = yb; y <= SizeY; y++)
            {
                if (this[x, y] == st) return new XY(x, y);
            }
            throw Gbl.Exception("无法在棋盘上找到“" + text4 + "”指定的棋子！");
        }
        /// <summary>
        /// Sets m.To from m.From. For horse, advisor and elephant the magnitude of plus is the
        /// target column and its sign gives the y direction; for any other piece plus is a signed
        /// rank step.
        /// </summary>
        static void MakeMoveTo(Move m, int plus)
        {
            var 偏移 = Math.Abs(plus);
            if (m.St.Is马)
            {
                // A horse that moves one file travels two ranks, and one that moves two files
                // travels one rank: from x=8 to column 7 gives 3-1=2.
                var 不正交 = 3 - Math.Abs(偏移 - m.From.x);
                m.To = new XY(偏移, m.From.y + (plus > 0 ? 不正交 : -不正交));
            }
            else if (m.St.Is士)
            {
                m.To = new XY(偏移, m.From.y + (plus > 0 ? 1 : -1));
            }
            else if (m.St.Is象)
            {
                m.To = new XY(偏移, m.From.y + (plus > 0 ? 2 : -2));
            }
            else
            {
                // Straight pieces keep their file and shift y by plus, so plus -3 from y=10 gives
                // y=7.
                m.To = new XY(m.From.x, m.From.y + plus);
            }
        }
        int Get棋子重线列(ST st) { return Get棋子重线列(st, 1); }
        /// <summary>
        /// Returns the first column, scanning x upward from startX, that holds at least two of st,
        /// and throws if none does. Prefixed notation names no file, so this is how the file is
        /// found.
        /// </summary>
        int Get棋子重线列(ST st, int startX)
        {
            for (int x = startX; x <= SizeX; x++)
            {
                bool 重线 = false;
                for (int y = 1; y <= SizeY; y++)
                {
                    if (this[x, y] == st)
                    {
                        if (重线) return x;
                        else 重线 = true;
                    }
                }
            }
            throw Gbl.Exception("无法在棋盘上找到“" + text4 + "”指定的棋子！");
        }
        /// <summary>
        /// Returns the cnt-th st in column x, counting from y=1 when searchDown is true and from
        /// y=10 otherwise. Throws if the column holds fewer.
        /// </summary>
        XY Find重线棋子(int x, int cnt, ST st, bool searchDown)
        {
            if (searchDown)
            {
                for (int y = 1; y <= SizeY; y++)
                {
                    if (this[x, y] == st)
                        if ((cnt = cnt - 1) == 0)
                            return new XY(x, y);
                }
            }
            else
            {
                for (int y = SizeY; y >= 1; y--)
                {
                    if (this[x, y] == st)
                        if ((cnt = cnt - 1) == 0)
                            return new XY(x, y);
                }
            }
            throw Gbl.Exception("无法在棋盘上找到“" + text4 + "”指定的棋子！");
        }
        /// <summary>
        /// Standard text starts with a piece name. If the first character names no piece, it is a
        /// position prefix and the piece is read from the second character.
        /// </summary>
        Move ExplainRed()
        {
            Move m = new Move();
            m.St = ST.From(text4[0], ColorType.白);
            if (m.St == ST.空)
            {
                m.St = ST.From(text4[1], ColorType.白);
                if (m.St == ST.空)
                    throw Gbl.Exception("无法识别的经典读法象棋文本：“" + text4 + "”");
                CreateMoveFrom特殊字符_Red(m);
            }
            else
            {
                CreateMoveFrom标准字符_Red(m);
            }
            m.经典读法 = text4;
            return m;
        }
        void CreateMoveFrom标准字符_Red(Move m)
        {
            // Red files are written from the other edge: '一' gives x=9 and '九' gives x=1, the
            // inverse of Get数字列From.
            var 数字列 = 9 - 红数字.IndexOf(text4[1]);
            var 前进退 = text4[2];
            // The last character is a target file for horse, advisor, elephant and 平 moves,
            // converted like the source file. Otherwise it is a step count, with '一' meaning 1.
            var 前进退数字 = m.St.Is马士象 || 前进退 == 24179 ? 9 - 红数字.IndexOf(text4[3]) : 1 + 红数字.IndexOf(text4[3]);
            // Starts the search at row 1. Each rejected candidate makes the next Find棋子 resume
            // below it, so the loop picks the first piece in the file that can legally make the
            // move, or Find棋子 throws.
            m.From.y = 0;
            for (; ; )
            {
                if (前进退 == 36827) // 进
                {
                    m.From = Find棋子(数字列, m.From.y + 1, m.St);
                    // Red advances toward smaller y, so 进 passes a negative offset. Example: a
                    // horse with file '二', 进 and '三' gives column 8 and target 7, so To = (7,
                    // From.y - 2).
                    MakeMoveTo(m, -前进退数字);
                }
                else if (前进退 == 36864) // 退
                {
                    m.From = Find棋子(数字列, m.From.y + 1, m.St);
                    MakeMoveTo(m, 前进退数字);
                }
                else if (前进退 == 24179) // 平
                {
                    m.From = Find棋子(数字列, m.From.y + 1, m.St);
                    // A sideways move keeps the row; 前进退数字 is already the target x.
                    m.To = new XY(前进退数字, m.From.y);
                }
                else
                {
                    throw Gbl.Exception("无法解释“" + text4 + "”第三个字符的含义！");
                }
                // Accepts the candidate only if the move from it is legal; otherwise the loop
                // moves on to the next same piece in the file.
                if (CanPlayInRule(m.From, m.To)) return;
            }
        }
        void CreateMoveFrom特殊字符_Red(Move m)
        {
            // The first character is the prefix (前, 后, or an ordinal for soldiers), compared by
            // the character codes labelled in the comments below.
            var 行标记 = text4[0];
            var 前进退 = text4[2];
            var 前进退数字 = m.St.Is马士象 || 前进退 == 24179 ? 9 - 红数字.IndexOf(text4[3]) : 1 + 红数字.IndexOf(text4[3]);
            // The file is the first column holding two or more of this piece, found on the board
            // rather than read from the text.
            var 数字列 = Get棋子重线列(m.St);

            if (!m.St.Is兵卒)
            {
                if (前进退 == 36827) // 进
                {
                    if (行标记 == 21069) // 前
                    {
                        // For red the front is the smallest y, so 前 counts from y=1 and 后 from
                        // y=10.
                        m.From = Find重线棋子(数字列, 1, m.St, true);
                        MakeMoveTo(m, -前进退数字);
                    }
                    else if (行标记 == 21518) // 后
                    {
                        m.From = Find重线棋子(数字列, 1, m.St, false);
                        MakeMoveTo(m, -前进退数字);
                    }
                    else throw Gbl.Exception(null);
                }
                else if (前进退 == 36864) // 退
                {
                    if (行标记 == 21069) // 前
                    {
                        m.From = Find重线棋子(数字列, 1, m.St, true);
                        MakeMoveTo(m, 前进退数字);
                    }
                    else if (行标记 == 21518) // 后
                    {
                        m.From = Find重线棋子(数字列, 1, m.St, false);
                        MakeMoveTo(m, 前进退数字);
                    }
                    else throw Gbl.Exception(null);
                }
                else if (前进退 == 24179) // 平
                {
                    if (行标记 == 21069) // 前
                    {
                        m.From = Find重线棋子(数字列, 1, m.St, true);
                        m.To = new XY(前进退数字, m.From.y);
                    }
                    else if (行标记 == 21518) // 后
                    {
                        m.From = Find重线棋子(数字列, 1, m.St, false);
                        m.To = new XY(前进退数字, m.From.y);
                    }
                    else throw Gbl.Exception(null);
                }
                else throw Gbl.Exception(null);
            }
            else
            {
                // 以下处理兵卒的某个重线兵卒进退
                if (前进退 == 36827) // 进
                {
                    // Soldiers move one rank, so any other count is rejected. There is no 退 branch
                    // for soldiers, so such text reaches the final throw.
                    if (前进退数字 != 1) throw Gbl.Exception(null); // 兵卒进退一定是进1步
                    // 如果是兵卒，不管有多少重线，都能调用指定前进或后退
                    if (行标记 == 21069) // 前
                    {
                        m.From = Find重线棋子(数字列, 1, m.St, true);
                        // A red soldier advances one rank toward smaller y in the same file.
                        m.To = new XY(数字列, m.From.y - 1);
                    }
                    else if (行标记 == 21518) // 后
                    {
                        m.From = Find重线棋子(数字列, 1, m.St, false);
                        m.To = new XY(数字列, m.From.y - 1);
                    }
                    else if ((int)行标记 == 20013 || (int)行标记 == 20108) // 中,二
                    {
                        // Ordinals count from the front: 中 or 二 is the second from y=1, 三 the
                        // third, 四 the fourth.
                        m.From = Find重线棋子(数字列, 2, m.St, true);
                        m.To = new XY(数字列, m.From.y - 1);
                    }
                    else if ((int)行标记 == 19977) // 三
                    {
                        m.From = Find重线棋子(数字列, 3, m.St, true);
                        m.To = new XY(数字列, m.From.y - 1);
                    }
                    else if ((int)行标记 == 22235) // 四
                    {
                        m.From = Find重线棋子(数字列, 4, m.St, true);
                        m.To = new XY(数字列, m.From.y - 1);
                    }
                    else throw Gbl.Exception(null);
                }
                else if (前进退 == 24179) // 平
                {
                    // When the target file is not next to the first duplicated file, the next
                    // column to the right that holds duplicates becomes the source file.
                    if (Math.Abs(数字列 - 前进退数字) != 1)
                        数字列 = Get棋子重线列(m.St, 数字列 + 1); // 发现不是斜着平一路
                    // In sideways moves '一' and '五' also act as front and back.
                    if (行标记 == 21069 || (int)行标记 == 19968) // 前,一
                    {
                        m.From = Find重线棋子(数字列, 1, m.St, true);
                        m.To = new XY(前进退数字, m.From.y);
                    }
                    else if (行标记 == 21518 || (int)行标记 == 20116) // 后,五
                    {
                        m.From = Find重线棋子(数字列, 1, m.St, false);
                        m.To = new XY(前进退数字, m.From.y);
                    }
                    else if ((int)行标记 == 20013 || (int)行标记 == 20108) // 中,二
                    {
                        m.From = Find重线棋子(数字列, 2, m.St, true);
                        m.To = new XY(前进退数字, m.From.y);
                    }
                    else if ((int)行标记 == 19977) // 三
                    {
                        m.From = Find重线棋子(数字列, 3, m.St, true);
                        m.To = new XY(前进退数字, m.From.y);
                    }
                    else if ((int)行标记 == 22235) // 四
                    {
                        m.From = Find重线棋子(数字列, 4, m.St, true);
                        m.To = new XY(前进退数字, m.From.y);
                    }
                    else throw Gbl.Exception(null);
                }
                else throw Gbl.Exception(null);
            }
        }
        /// <summary>
        /// Mirrors ExplainRed for black. The helpers receive the text as a parameter that holds the
        /// same value as the static field.
        /// </summary>
        Move ExplainBlack()
        {
            Move m = new Move();
            m.St = ST.From(text4[0], ColorType.黑);
            if (m.St == ST.空)
            {
                m.St = ST.From(text4[1], ColorType.黑);
                if (m.St == ST.空)
                    throw Gbl.Exception("无法识别的经典读法象棋文本：“" + text4 + "”");
                CreateMoveFrom特殊字符_Black(m, text4);
            }
            else
            {
                CreateMoveFrom标准字符_Black(m, text4);
            }
            m.经典读法 = text4;
            return m;
        }
        void CreateMoveFrom标准字符_Black(Move m, string text4)
        {
            // Black files are numbered by x directly: '１' gives x=1.
            int 数字列 = 黑数字.IndexOf(text4[1]) + 1;
            char 平方平 = text4[2];
            // Black files and step counts both map a digit to index+1. One value therefore serves
            // as the step count for straight moves and as the target file for 平, horse, advisor
            // and elephant.
            int 数字排 = 黑数字.IndexOf(text4[3]) + 1;
            m.From.y = 0;
            for (; ; )
            {
                if (平方平 == 36827) // 进
                {
                    m.From = Find棋子(数字列, m.From.y + 1, m.St);
                    // Black advances toward larger y, so 进 passes a positive offset. Example: a
                    // horse in file 2 moving 进 to '３' gives 不正交 = 3 - 1 = 2 and To = (3, From.y +
                    // 2).
                    MakeMoveTo(m, 数字排);
                }
                else if (平方平 == 36864) // 退
                {
                    m.From = Find棋子(数字列, m.From.y + 1, m.St);
                    MakeMoveTo(m, -数字排);
                }
                else if (平方平 == 24179) // 平
                {
                    m.From = Find棋子(数字列, m.From.y + 1, m.St);
                    m.To = new XY(数字排, m.From.y);
                }
                else
                {
                    throw Gbl.Exception("无法解释“" + text4 + "”第三个字符的含义！");
                }
                if (CanPlayInRule(m.From, m.To)) return;
            }
        }
        void CreateMoveFrom特殊字符_Black(Move m, string text4)
        {
            int 数字排 = 黑数字.IndexOf(text4[3]) + 1;
            // This holds the prefix character; 数字列序数 below is the duplicated file found on the
            // board.
            var 数字列 = text4[0];
            char 平方平 = text4[2];
            int 数字列序数 = Get棋子重线列(m.St);

            if (!m.St.Is兵卒)
            {
                if (平方平 == 36827) // 进
                {
                    if (数字列 == 21069) // 前
                    {
                        // For black the front is the largest y, so 前 counts from y=10 (searchDown
                        // false) and 后 from y=1.
                        m.From = Find重线棋子(数字列序数, 1, m.St, false);
                        MakeMoveTo(m, 数字排);
                    }
                    else if (数字列 == 21518) // 后
                    {
                        m.From = Find重线棋子(数字列序数, 1, m.St, true);
                        MakeMoveTo(m, 数字排);
                    }
                    else throw Gbl.Exception(null);
                }
                else if (平方平 == 36864) // 退
                {
                    if (数字列 == 21069) // 前
                    {
                        m.From = Find重线棋子(数字列序数, 1, m.St, false);
                        MakeMoveTo(m, -数字排);
                    }
                    else if (数字列 == 21518) // 后
                    {
                        m.From = Find重线棋子(数字列序数, 1, m.St, true);
                        MakeMoveTo(m, -数字排);
                    }
                    else throw Gbl.Exception(null);
                }
                else if (平方平 == 24179) // 平
                {
                    if (数字列 == 21069) // 前
                    {
                        m.From = Find重线棋子(数字列序数, 1, m.St, false);
                        m.To = new XY(数字排, m.From.y);
                    }
                    else if (数字列 == 21518) // 后
                    {
                        m.From = Find重线棋子(数字列序数, 1, m.St, true);
                        m.To = new XY(数字排, m.From.y);
                    }
                    else throw Gbl.Exception(null);
                }
                else throw Gbl.Exception(null);
            }
            else
            {
                // 以下处理兵卒的某个重线兵卒进退
                if (平方平 == 36827) // 进
                {
                    if (数字排 != 1) throw Gbl.Exception(null); // 兵卒进退一定是进1步
                    // 如果是兵卒，不管有多少重线，都能调用指定前进或后退
                    if (数字列 == 21069) // 前
                    {
                        m.From = Find重线棋子(数字列序数, 1, m.St, false);
                        // A black soldier advances one rank toward larger y.
                        m.To = new XY(数字列序数, m.From.y + 1);
                    }
                    else if (数字列 == 21518) // 后
                    {
                        m.From = Find重线棋子(数字列序数, 1, m.St, true);
                        m.To = new XY(数字列序数, m.From.y + 1);
                    }
                    else if ((int)数字列 == 20013 || (int)数字列 == 20108) // 中,二
                    {
                        // Ordinals count from black's front, that is from y=10.
                        m.From = Find重线棋子(数字列序数, 2, m.St, false);
                        m.To = new XY(数字列序数, m.From.y + 1);
                    }
                    else if ((int)数字列 == 19977) // 三
                    {
                        m.From = Find重线棋子(数字列序数, 3, m.St, false);
                        m.To = new XY(数字列序数, m.From.y + 1);
                    }
                    else if ((int)数字列 == 22235) // 四
                    {
                        m.From = Find重线棋子(数字列序数, 4, m.St, false);
                        m.To = new XY(数字列序数, m.From.y + 1);
                    }
                    else throw Gbl.Exception(null);
                }
                else if (平方平 == 24179) // 平
                {
                    // When the target file is not next to the first duplicated file, the next
                    // column to the right that holds duplicates becomes the source file.
                    if (Math.Abs(数字列序数 - 数字排) != 1)
                        数字列序数 = Get棋子重线列(m.St, 数字列序数 + 1); // 发现不是斜着平一路
                    if (数字列 == 21069 || (int)数字列 == 19968) // 前,一
                    {
                        m.From = Find重线棋子(数字列序数, 1, m.St, false);
                        m.To = new XY(数字排, m.From.y);
                    }
                    else if (数字列 == 21518 || 数字列 == 20116) // 后,五
                    {
                        m.From = Find重线棋子(数字列序数, 1, m.St, true);
                        m.To = new XY(数字排, m.From.y);
                    }
                    else if ((int)数字列 == 20013 || (int)数字列 == 20108) // 中,二
                    {
                        m.From = Find重线棋子(数字列序数, 2, m.St, false);
                        m.To = new XY(数字排, m.From.y);
                    }
                    else if ((int)数字列 == 19977) // 三
                    {
                        m.From = Find重线棋子(数字列序数, 3, m.St, false);
                        m.To = new XY(数字排, m.From.y);
                    }
                    else if ((int)数字列 == 22235) // 四
                    {
                        m.From = Find重线棋子(数字列序数, 4, m.St, false);
                        m.To = new XY(数字排, m.From.y);
                    }
                    else throw Gbl.Exception(null);
                }
                else throw Gbl.Exception(null);
            }
        }

        /// <summary>
        /// Checks whether the piece on from may move to to under that piece's movement rules, using
        /// board coordinates in which black sits at small y. The black and red rules mirror each
        /// other across the river between rows 5 and 6.
        /// </summary>
        public bool CanPlayInRule(XY from, XY to)
        {
            ST 移动子 = this[from], 被吃子 = this[to];
            // Moving onto the piece's own square is rejected after a Gbl.Break call.
            if (from == to) { Gbl.Break();  return false; } // 与自己同位置
            // Rejects moves onto a piece of the same colour.
            if (被吃子.Color == 移动子.Color) return false; // 不能吃自己的子
            if(移动子 == ST.黑将)
            {
                // Facing generals: black's general may take red's only along a clear file. Black
                // sits above, so the scan runs from from.y+1 to to.y-1.
                if (被吃子 == ST.红帅) // 将帅碰面了
                {
                    if (from.x != to.x) return false; // 如非同线返回不能
                    for (int y = from.y + 1; y < to.y; y++)
                        if (this[from.x, y].IsStone) return false; // 碰上棋子也是不能
                }
                else // 将帅不直接照面，将帅可移动范围在[4~6,1~3]
                {
                    // Otherwise the general must stay in its palace, x 4–6 and y 1–3, and
                    // XY.Distance limits the step.
                    if (to.y > 3 || to.x > 6 || to.x < 4) return false;
                    if (from.Distance(to) > 2) return false;
                }
            }
            else if (移动子 == ST.红帅)
            {
                if (被吃子 == ST.黑将) // 将帅照面
                {
                    if (from.x != to.x) return false; // 如非同线返回不能吃
                    // Red sits below, so the clear-file scan walks toward smaller y.
                    for (int y = from.y - 1; y > to.y; y--) // 红子在下边
                    {
                        if (this[from.x, y].IsStone) return false; // 碰上棋子也是不能
                    }
                }
                else // 将帅不直接照面
                {
                    if (to.y < 8 || to.x > 6 || to.x < 4) return false;
                    if (from.Distance(to) > 2) return false;
                }
            }
            else if (移动子 == ST.黑士)
            {
                // A black advisor stays in the palace and moves exactly one square diagonally.
                if (to.y > 3 || to.x > 6 || to.x < 4) return false;
                if (Math.Abs(from.y - to.y) != 1 || Math.Abs(to.x - from.x) != 1) return false;
            }
            else if(移动子==ST.红仕)
            {
                // A red advisor stays in its palace, x 4–6 and y 8–10, and needs an XY.Distance of
                // exactly 3.
                if (to.y < 8 || to.x > 6 || to.x < 4) return false;
                if (from.Distance(to) != 3) return false;
            }
            else if (移动子 == ST.黑象)
            {
                // Elephants may not cross the river: black's to.y is at most 5 and red's at least
                // 6.
                if (to.y > 5) return false;
                if (from.DistanceXY(to) != new XY(2, 2)) return false;
                // The midpoint is the elephant eye: a move from (3,1) to (5,3) checks (4,2), and
                // any stone there blocks it.
                if (this[(from.x + to.x) / 2, (from.y + to.y) / 2].IsStone) return false;
            }
            else if (移动子 == ST.红相)
            {
                if (to.y < 6) return false;
                if (from.DistanceXY(to) != new XY(2, 2)) return false;
                if (this[(from.x + to.x) / 2, (from.y + to.y) / 2].IsStone) return false;
            }
            else if (移动子 == ST.黑兵)
            {
                // Black soldiers never move toward smaller y and cannot move sideways before
                // crossing (from.y below 6). Forward plus sideways distance must not exceed 1, so
                // with the from==to check exactly one square is moved.
                if (to.y < from.y) return false;
                if (from.y < 6 && from.y == to.y) return false;
                if (to.y - from.y + Math.Abs(to.x - from.x) > 1) return false;
            }
            else if (移动子 == ST.红兵)
            {
                // Red mirror: never toward larger y, and no sideways move while from.y is above 5.
                if (to.y > from.y) return false;
                if (from.y > 5 && from.y == to.y) return false;
                if (from.y - to.y + Math.Abs(to.x - from.x) > 1) return false;
            }
            else if (移动子 == ST.黑车 || 移动子 == ST.红车)
            {
                // Chariot: same row or column, with every square strictly between empty; the
                // endpoints are handled by the checks above.
                if (from.x != to.x && from.y != to.y) return false; // 不同线
                if (from.y == to.y) // 走平
                {
                    if (from.x < to.x)
                    {
                        for (int x = from.x + 1; x < to.x; x++)
                            if (this[x, from.y].IsStone) return false; // 碰上棋子也是不能
                    }
                    else
                    {
                        for (int x = to.x + 1; x < from.x; x++)
                            if (this[x, from.y].IsStone) return false; // 碰上棋子也是不能
                    }
                }
                else // 走线
                {
                    if (from.y < to.y)
                    {
                        for (int y = from.y + 1; y < to.y; y++)
                            if (this[from.x, y].IsStone) return false; // 碰上棋子也是不能
                    }
                    else
                    {
                        for (int y = to.y + 1; y < from.y; y++)
                            if (this[from.x, y].IsStone) return false; // 碰上棋子也是不能
                    }
                }
            }
            else if (移动子 == ST.黑马 || 移动子 == ST.红马)
            {
                // The horse must land at XY.Distance 5. The leg square next to from in the long
                // direction must then be empty: a two-file move checks (from.x±1, from.y) and a
                // two-rank move checks (from.x, from.y±1).
                if (from.Distance(to) != 5) return false;
                if (to.x - from.x == 2) { if (this[from.x + 1, from.y].IsStone) return false; } // 横走，且横坐标横向上有子
                else if (from.x - to.x == 2) { if (this[from.x - 1, from.y].IsStone) return false; } // 横横反着走，且横坐标横向上有子
                else if (to.y - from.y == 2) { if (this[from.x, from.y + 1].IsStone) return false; } // 竖走，且横坐标竖向上有子
                else if (from.y - to.y == 2) { if (this[from.x, from.y - 1].IsStone) return false; } // 竖竖反着走，且横坐标竖向上有子
            }
            else if (移动子 == ST.黑炮 || 移动子 == ST.红炮)
            {
                if (from.x != to.x && from.y != to.y) return false; // 不同线
                // A cannon capture needs exactly one stone strictly between; a quiet move needs
                // none, like the chariot.
                if (this[to].IsStone)
                {
                    int cnt = 0;
                    if (from.y == to.y) // 横向返回要在两位置归计算中间的子数
                    {
                        if (from.x < to.x)
                        {
                            for (int x = from.x + 1; x < to.x; x++)
                                if (this[x, from.y].IsStone) cnt++;
                        }
                        else
                        {
                            for (int x = to.x + 1; x < from.x; x++)
                                if (this[x, from.y].IsStone) cnt++;
                        }
                    }
                    else // 走线
                    {
                        if (from.y < to.y)
                        {
                            for (int y = from.y + 1; y < to.y; y++)
                                if (this[from.x, y].IsStone) cnt++;
                        }
                        else
                        {
                            for (int y = to.y + 1; y < from.y; y++)
                                if (this[from.x, y].IsStone) cnt++;
                        }
                    }
                    if (cnt != 1) return false;
                }
                else // 吃非子的走法
                {
                    if (from.y == to.y) // 走平
                    {
                        if (from.x < to.x)
                        {
                            for (int x = from.x + 1; x < to.x; x++)
                                if (this[x, from.y].IsStone) return false; // 碰上棋子也是不能
                        }
                        else
                        {
                            for (int x = to.x + 1; x < from.x; x++)
                                if (this[x, from.y].IsStone) return false; // 碰上棋子也是不能
                        }
                    }
                    else // 走线
                    {
                        if (from.y < to.y)
                        {
                            for (int y = from.y + 1; y < to.y; y++)
                                if (this[from.x, y].IsStone) return false; // 碰上棋子也是不能
                        }
                        else
                        {
                            for (int y = to.y + 1; y < from.y; y++)
                                if (this[from.x, y].IsStone) return false; // 碰上棋子也是不能
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Swaps each stone for its opposite-colour piece in place; empty squares are untouched.
        /// </summary>
        public void Invert()
        {
            foreach (var xy in this)
            {
                if (this[xy].IsStone)
                    this[xy] = this[xy].Opp;
            }
        }
        /// <summary>
        /// Reads rows separated by '/', with the first segment being y=1. In a segment each digit
        /// skips that many columns, and each other character places ST.From of it and moves one
        /// column right: '3', a piece, '5' puts the piece at x=4. Clear runs first, so squares not
        /// mentioned end up empty.
        /// </summary>
        protected void SetPositions(string fen0)
        {
            Clear();
            var ss = fen0.Split('/');
            int 行 = 0;
            foreach (var s in ss)
            {
                行++;
                int 列 = 1;
                for (int i = 0; i < s.Length; i++)
                {
                    var ch = s[i];
                    if (Char.IsDigit(ch))
                    {
                        // Each digit is read alone, so consecutive digits add up.
                        列 += int.Parse(s[i].ToString());
                    }
                    else
                    {
                        var st = ST.From(ch);
                        this[列, 行] = st;
                        列++;
                    }
                }
            }
        }
        /// <summary>
        /// Advances in row-major order: x runs 1–9 and then wraps to the next y. Returns false
        /// after (9,10), leaving xy unchanged.
        /// </summary>
        bool Next(ref XY xy)
        {
            if (xy.x == SizeX)
            {
                if (xy.y == SizeY) return false;
                xy.x = 1;
                xy.y++;
            }
            else xy.x++;
            return true;
        }

        #region IEnumerable<XY> 成员

        public IEnumerator<XY> GetEnumerator()
        {
            // Starts at x=0 so that the first Next yields (1,1).
            XY xy = new XY(0, 1);
            while (Next(ref xy))
                yield return xy;
        }

        #endregion

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw Gbl.Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
