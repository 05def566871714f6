/*
 * Holds a Chinese chess position in a 121-cell array, checks moves against the piece rules, and
 * converts between moves and four-character traditional notation. A point (x, y), with x 1..9 and
 * y 1..10, lives at offset y * 10 + x, and all other cells keep a border value. Black's palace is
 * at y 1..3 and red's at y 8..10. CreateMove builds the notation from the board before it plays
 * the move, then asks Is将军 whether the opponent is in check. Parsing starts at CreateMoveFrom经典读法,
 * which stores the text in a static field, and picks among candidate pieces by testing each with
 * CanPlayInRule.
 */
using System;
using System.Collections.Generic;

namespace BelsaVo.Sgf.Xq
{
    /// <summary>
    /// Enumerating a board yields points, not pieces; read each point's piece through the indexer.
    /// </summary>
    public class BoardBase : IEnumerable<XY>
    {
        #region Constructor
        /// <summary>
        /// The row stride is SizeY (10), not SizeX, so points (1,1)..(9,10) map to offsets 11..109.
        /// Every offset outside that set keeps the border value 边 that the default constructor
        /// writes.
        /// </summary>
        public ST[] Data;
        public static int Length { get { return 121; } }
        public static int SizeX { get { return 9; } }
        public static int SizeY { get { return 10; } }

        /// <summary>
        /// All 121 cells become border first, and then Clear empties only the 90 playable points. A
        /// read one step off the board in any direction (x 0 or 10, y 0 or 11) therefore lands on a
        /// border cell and never on a piece.
        /// </summary>
        public BoardBase()
        {
            Data = new ST[Length];
            for (int i = 0; i < Length; i++) Data[i] = ST.边;
            Clear();
        }

        /// <summary>
        /// Copies every cell, border included, into a fresh array, so later writes to either board
        /// do not affect the other's array.
        /// </summary>
        public BoardBase(BoardBase src)
        {
            Data = new ST[Length];
            src.CopyTo(this);
        }

        /// <summary>
        /// Only the enumerated playable points are reset, so the border cells keep their value.
        /// </summary>
        public void Clear()
        {
            foreach (XY xy in this) this[xy] = ST.空;
        }

        /// <summary>
        /// Writes into bd's existing Data array element by element, so bd must already hold a
        /// 121-cell array.
        /// </summary>
        public void CopyTo(BoardBase bd)
        {
            for (int i = 0; i < Length; i++) bd.Data[i] = Data[i];
        }
        #endregion

        #region XY
        /// <summary>
        /// Example: (1,1) maps to 1 * 10 + 1 = 11, and (9,10) maps to 10 * 10 + 9 = 109.
        /// </summary>
        public ST this[XY xy]
        {
            get { return Data[xy.y * SizeY + xy.x]; }
            set
            {
                int offset = xy.y * SizeY + xy.x;
                if (Data[offset] == value) return;
                Data[offset] = value;
            }
        }

        /// <summary>
        /// Reads go straight to Data and writes go through the XY indexer; both use the same offset
        /// formula.
        /// </summary>
        public ST this[int x, int y]
        {
            get { return Data[y * SizeY + x]; }
            set { this[new XY(x, y)] = value; }
        }
        #endregion

        #region 走子
        /// <summary>
        /// This plays the move on this board itself, not on a copy. The notation is built before
        /// PlayMove because Make经典读法 counts identical pieces on the from-file as the board stands
        /// before the move. Afterwards the opponent of the mover is tested, so the returned move's
        /// Type becomes 将军 when the move gives check.
        /// </summary>
        public Move CreateMove(XY from, XY to)
        {
            Move m = new Move();
            m.St = this[from];
            m.From = from; m.To = to;
            m.经典读法 = Make经典读法(m);
            m.Type = MoveType.正常;
            PlayMove(m);
            if (Is将军(m.St.OppColor)) m.Type = MoveType.将军;

            return m;
        }

        /// <summary>
        /// The mover must already stand at From, which is asserted. A non-empty target is saved as
        /// Prisoner before it is overwritten; an empty target leaves Prisoner as it was.
        /// </summary>
        public void PlayMove(Move m)
        {
            Gbl.Assert(this[m.From] == m.St);
            if (this[m.To] != ST.空) m.Prisoner = this[m.To];
            this[m.From] = ST.空; this[m.To] = m.St;
        }
        #endregion

        #region 将军
        /// <summary>
        /// Returns true when any piece of the other side can reach this side's king under
        /// CanPlayInRule. It also returns false when that side has no king in its palace.
        /// </summary>
        public bool Is将军(ColorType 将帅方)
        {
            return !CheckMatePosition(将帅方).IsNone;
        }

        //返回将军的位置
        private XY CheckMatePosition(ColorType 将帅方)
        {
            XY xyKing = Get将帅位置(将帅方);
            if (xyKing.IsNone) return XY.None;     //练习局面：没有将帅
            // The code relies on the two ColorType values adding up to 3, so subtracting one color
            // from 3 gives the other.
            ColorType oc = (ColorType)(3 - (int)将帅方);
            // Stops at the first attacker found. Because CanPlayInRule includes the facing-kings
            // case, an open file between the two kings also counts as check.
            foreach (XY from in this)
            {
                if (this[from].Color == oc)
                    if (CanPlayInRule(from, xyKing)) return xyKing;
            }
            return XY.None;
        }

        /// <summary>
        /// Only the palace is searched: x 4..6, rows 1..3 for black and rows 10 down to 8 for red.
        /// The result is XY.None when no king is found there.
        /// </summary>
        private XY Get将帅位置(ColorType who)
        {
            int x, y;
            if (who == ColorType.黑)
            {
                for (x = 4; x <= 6; x++)
                    for (y = 1; y <= 3; y++)
                        if (this[x, y] == ST.黑将) return new XY(x, y);
            }
            else
            {
                for (x = 4; x <= 6; x++)
                    for (y = 10; y >= 8; y--)
                        if (this[x, y] == ST.红帅) return new XY(x, y);
            }
            return XY.None;
        }
        #endregion

        #region 经典读法
        /// <summary>
        /// Reads the text against this board without playing the move. The last character selects
        /// the side: a Chinese numeral means red, a full-width digit means black, and anything else
        /// throws. Example: 炮二平五 ends in 五, so ExplainRed handles it.
        /// </summary>
        public Move CreateMoveFrom经典读法(string txt4)
        {
            Gbl.Assert(txt4.Length == 4);
            // This must be set before ExplainRed or ExplainBlack run, because they and the search
            // helpers read it.
            text4 = txt4;
            if (红数字.IndexOf(txt4[3]) >= 0) return ExplainRed();
            else if (黑数字.IndexOf(txt4[3]) >= 0) return ExplainBlack();
            else throw Gbl.Exception("无法识别的经典读法象棋文本：“" + txt4 + "”");
        }

        /// <summary>
        /// Index i stands for the number i + 1. Red files are numbered from x = 9, and black files
        /// from x = 1.
        /// </summary>
        private static char[] 红数字 ={'一', '二', '三', '四', '五', '六', '七', '八', '九'};
        private static char[] 黑数字 ={'１', '２', '３', '４', '５', '６', '７', '８', '９'};

        /// <summary>
        /// Example: From.y 7 and To.y 4 give index 2, which is the numeral for three rows. This is
        /// only meaningful for vertical moves.
        /// </summary>
        private char Get进退数字(Move m)
        {
            int i = Math.Abs(m.To.y - m.From.y) - 1;
            return m.St.IsBlack ? 黑数字[i] : 红数字[i];
        }

        /// <summary>
        /// Red counts files from its right side, board x = 9, so x = 8 gives 红数字[1], the numeral
        /// for two. Black uses x directly, so x = 8 gives 黑数字[7].
        /// </summary>
        private char Get数字列From(Move m)
        {
            return m.St.IsBlack ? 黑数字[m.From.x - 1] : 红数字[9 - m.From.x];
        }

        private char Get数字列To(Move m)
        {
            return m.St.IsBlack ? 黑数字[m.To.x - 1] : 红数字[9 - m.To.x];
        }

        /// <summary>
        /// This must run before the move is played, because it reads the pieces on the from-file
        /// and throws when the mover is not found there.
        /// </summary>
        public string Make经典读法(Move m)
        {
            // The piece name is the piece's text with its first character removed.
            string s = m.St.ToString().Substring(1);
            int i, cnt = 0;
            // cnt counts identical pieces on the from-file, the mover included. A value above 1
            // means the file number alone cannot identify the piece.
            for (i = 1; i <= 10; i++) if (this[m.From.x, i] == m.St) cnt++;
            if (cnt == 0) throw Gbl.Exception("着手与棋盘不匹配：" + ToString());
            // ^ binds more loosely than >, so this reads as IsBlack XOR (To.y > From.y). A red
            // piece moving toward y = 10 retreats, while a black piece moving toward y = 10
            // advances.
            string s进退 = m.St.IsBlack ^ m.To.y > m.From.y ? "退" : "进";
            // Horses, advisors and elephants always give the from-file and the destination file;
            // cnt is not used on this path.
            if (m.St.Is马士象)
                return s + Get数字列From(m) + s进退 + Get数字列To(m);
            else if (m.From.y == m.To.y)
            {
                // Example: a red cannon moving from (8,8) to (5,8), with no twin on file 8, gives
                // the name, 二, 平, 五.
                if (cnt == 1) return s + Get数字列From(m) + "平" + Get数字列To(m);
                else return 重线棋子编号(m) + s + "平" + Get数字列To(m);
            }
            else
            {
                // Vertical moves end with the number of rows moved instead of a file. When the
                // file holds a twin, the 重线 prefix takes the place of the file number.
                if (cnt == 1) return s + Get数字列From(m) + s进退 + Get进退数字(m);
                else return 重线棋子编号(m) + s + s进退 + Get进退数字(m);
            }
        }

        /// <summary>
        /// n is 1 plus the number of identical pieces ahead of the mover; ahead means smaller y for
        /// red and larger y for black. For pawns, isBigThenBing records whether an identical pawn
        /// also stands behind the mover. The result is 前 for the frontmost piece, 后 when nothing
        /// identical is behind, and otherwise the red numeral for n, which both sides use. Example:
        /// red pawns at y 4, 5 and 6 on one file; moving the y = 5 pawn gives n = 2 with a pawn
        /// behind, so the result is 二.
        /// </summary>
        private string 重线棋子编号(Move m)
        {
            int n = 1;
            bool isBigThenBing = false;
            if (m.St.IsRed)
            {
                for (int y = 1; y <= 10; y++)
                {
                    if (y == m.From.y)
                    {
                        if (m.St.Is兵卒)
                        {
                            for (int i = y + 1; i <= 10; i++)
                                if (this[m.From.x, i] == m.St)
                                {
                                    isBigThenBing = true; break;
                                }
                        }
                        // The scan stops at the mover, so pieces behind it never raise n.
                        break;
                    }
                    if (this[m.From.x, y] == m.St) n++;
                }
            }
            else
            {
                for (int y = 10; y >= 1; y--)
                {
                    if (y == m.From.y)
                    {
                        if (m.St.Is兵卒)
                        {
                            for (int i = y - 1; i >= 1; i--)
                                if (this[m.From.x, i] == m.St)
                                {
                                    isBigThenBing = true; break;
                                }
                        }
                        break;
                    }
                    if (this[m.From.x, y] == m.St) n++;
                }
            }
            if (n == 1) return "前";
            else if (!isBigThenBing) return "后";
            else return 红数字[n - 1].ToString();
        }

        /// <summary>
        /// Returns the first st at row yb or below on file x, scanning toward larger y. It throws,
        /// quoting the stored text, when none is left. The standard parsers pass a yb just past a
        /// rejected candidate.
        /// </summary>
        private XY Find棋子(int x, int yb, ST st)
        {
            for (int y = yb; y <= 10; y++)
            {
                if (this[x, y] == st) return new XY(x, y);
            }
            throw Gbl.Exception("无法在棋盘上找到“" + text4 + "”指定的棋子！");
        }

        /// <summary>
        /// The sign of plus gives the direction, with positive meaning toward y = 10. Its size is
        /// the destination file for a horse, advisor or elephant, and the row count for a straight
        /// mover. For a horse, dy = 3 - |file change|, so a one-file change moves two rows.
        /// Example: a horse at (8,10) with plus = -7 gets dy = 2 and To = (7,8).
        /// </summary>
        private static void MakeMoveTo(Move m, int plus)
        {
            int abs = Math.Abs(plus);
            if (m.St.Is马)
            {
                int dy = 3 - Math.Abs(abs - m.From.x);
                m.To = new XY(abs, m.From.y + (plus > 0 ? dy : -dy));
            }
            else if (m.St.Is士)
            {
                m.To = new XY(abs, m.From.y + (plus > 0 ? 1 : -1));
            }
            else if (m.St.Is象)
            {
                m.To = new XY(abs, m.From.y + (plus > 0 ? 2 : -2));
            }
            else
            {
                m.To = new XY(m.From.x, m.From.y + plus);
            }
        }

        private int Get棋子重线列(ST st)
        {
            return Get棋子重线列(st, 1);
        }

        /// <summary>
        /// Returns the first file from startX through 9 that holds at least two st pieces, and
        /// throws when there is none. A 前 or 后 prefix refers to that file.
        /// </summary>
        private int Get棋子重线列(ST st, int startX)
        {
            for (int x = startX; x < 10; x++)
            {
                bool firstFound = false;
                for (int y = 1; y <= 10; y++)
                {
                    if (this[x, y] == st)
                    {
                        if (firstFound) return x;
                        firstFound = true;
                    }
                }
            }
            throw Gbl.Exception("无法在棋盘上找到“" + text4 + "”指定的棋子！");
        }

        /// <summary>
        /// Finds the cnt-th st on file x. The scan starts at y = 1 when searchDown is true and at y
        /// = 10 otherwise, so cnt = 1 gives the top or bottom piece.
        /// </summary>
        private XY Find重线棋子(int x, int cnt, ST st, bool searchDown)
        {
            if (searchDown)
            {
                for (int y = 1; y <= 10; y++)
                {
                    if (this[x, y] == st)
                        if (--cnt == 0) return new XY(x, y);
                }
            }
            else
            {
                for (int y = 10; y >= 1; y--)
                {
                    if (this[x, y] == st)
                        if (--cnt == 0) return new XY(x, y);
                }
            }
            throw Gbl.Exception("无法在棋盘上找到“" + text4 + "”指定的棋子！");
        }

        /// <summary>
        /// This field is static, so one value is shared by every BoardBase instance. The black
        /// helpers receive the text as a parameter of the same name, but the search helpers read
        /// this field for their error messages.
        /// </summary>
        private static string text4;

        /// <summary>
        /// When ST.From reads the first character as a piece, the text is in the standard form:
        /// piece, file, direction, number. Otherwise the second character must be the piece and the
        /// first a position word. The returned move carries the text but is not played, and Type
        /// and Prisoner are left unset.
        /// </summary>
        private Move ExplainRed()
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
            else CreateMoveFrom标准字符_Red(m);
            m.经典读法 = text4;
            return m;
        }

        /// <summary>
        /// Example: 马二进三 gives x = 8 and abs = 7, so a red horse at (8,10) moves to (7,8).
        /// </summary>
        private void CreateMoveFrom标准字符_Red(Move m)
        {
            // Converts the red file numeral to board x: 一 (index 0) gives x = 9, and 九 gives x =
            // 1.
            int x = 9 - 红数字.IndexOf(text4[1]);
            char ch = text4[2];
            // For diagonal movers and for 平, the last character is a destination file, converted
            // the same way as the from-file. Otherwise it is a row count, with 一 meaning 1.
            int abs = m.St.Is马士象 || ch == '平' ? 9 - 红数字.IndexOf(text4[3])
                : 1 + 红数字.IndexOf(text4[3]);
            // Row 0 makes the first search begin at y = 1.
            m.From.y = 0;
            // Tries each matching piece on the file from the top down and keeps the first whose
            // move passes CanPlayInRule. This settles which of two identical pieces on one file is
            // meant, and Find棋子 throws once the file runs out of candidates.
            while (true)
            {
                if (ch == '进')
                {
                    m.From = Find棋子(x, m.From.y + 1, m.St);
                    // Red advances toward y = 1, so 进 uses a negative offset.
                    MakeMoveTo(m, -abs);
                }
                else if (ch == '退')
                {
                    m.From = Find棋子(x, m.From.y + 1, m.St);
                    MakeMoveTo(m, abs);
                }
                else if (ch == '平')
                {
                    m.From = Find棋子(x, m.From.y + 1, m.St);
                    m.To = new XY(abs, m.From.y);
                }
                else throw Gbl.Exception("无法解释“" + text4 + "”第三个字符的含义！");
                if (CanPlayInRule(m.From, m.To)) return;
            }
        }

        /// <summary>
        /// Handles texts whose first character is a position word; x is the first file holding two
        /// or more of the piece. For non-pawns, 前 is the piece nearer y = 1 and 后 the one nearer y
        /// = 10. Pawns may also use 中/二, 三 or 四, counted from the top. This method has no pawn 退
        /// branch, and any combination not matched throws.
        /// </summary>
        private void CreateMoveFrom特殊字符_Red(Move m)
        {
            char ch1 = text4[0], ch2 = text4[2];
            int abs = m.St.Is马士象 || ch2 == '平' ? 9 - 红数字.IndexOf(text4[3])
                : 1 + 红数字.IndexOf(text4[3]);
            //前，后
            int x = Get棋子重线列(m.St);
            if (!m.St.Is兵卒)
            {
                if (ch2 == '进')
                {
                    if (ch1 == '前')
                    {
                        m.From = Find重线棋子(x, 1, m.St, true);
                        MakeMoveTo(m, -abs);
                    }
                    else if (ch1 == '后')
                    {
                        m.From = Find重线棋子(x, 1, m.St, false);
                        MakeMoveTo(m, -abs);
                    }
                    else throw Gbl.Exception(null);
                }
                else if (ch2 == '退')
                {
                    if (ch1 == '前')
                    {
                        m.From = Find重线棋子(x, 1, m.St, true);
                        MakeMoveTo(m, abs);
                    }
                    else if (ch1 == '后')
                    {
                        m.From = Find重线棋子(x, 1, m.St, false);
                        MakeMoveTo(m, abs);
                    }
                    else throw Gbl.Exception(null);
                }
                else if (ch2 == '平')
                {
                    if (ch1 == '前')
                    {
                        m.From = Find重线棋子(x, 1, m.St, true);
                        m.To = new XY(abs, m.From.y);
                    }
                    else if (ch1 == '后')
                    {
                        m.From = Find重线棋子(x, 1, m.St, false);
                        m.To = new XY(abs, m.From.y);
                    }
                    else throw Gbl.Exception(null);
                }
                else throw Gbl.Exception(null);
            }
            else
            {
                if (ch2 == '进')
                {
                    // A pawn advances exactly one row, so any other count is rejected.
                    if (abs != 1) throw Gbl.Exception(null);
                    if (ch1 == '前')
                    {
                        m.From = Find重线棋子(x, 1, m.St, true);
                        m.To = new XY(x, m.From.y - 1);
                    }
                    else if (ch1 == '后')
                    {
                        m.From = Find重线棋子(x, 1, m.St, false);
                        m.To = new XY(x, m.From.y - 1);
                    }
                    else if (ch1 == '中' || ch1 == '二')
                    {
                        m.From = Find重线棋子(x, 2, m.St, true);
                        m.To = new XY(x, m.From.y - 1);
                    }
                    else if (ch1 == '三')
                    {
                        m.From = Find重线棋子(x, 3, m.St, true);
                        m.To = new XY(x, m.From.y - 1);
                    }
                    else if (ch1 == '四')
                    {
                        m.From = Find重线棋子(x, 4, m.St, true);
                        m.To = new XY(x, m.From.y - 1);
                    }
                    else throw Gbl.Exception(null);
                }
                else if (ch2 == '平')
                {
                    // A sideways pawn move lands on a neighbouring file. When abs is not next to
                    // x, the twins must be on a later file, searched from x + 1. Example: pawns
                    // are doubled on files 3 and 7 and the destination is x = 6; |3 - 6| = 3, so x
                    // becomes 7.
                    if (Math.Abs(x - abs) != 1) x = Get棋子重线列(m.St, x + 1);
                    // In this branch, 一 and 五 are accepted in place of 前 and 后.
                    if (ch1 == '前' || ch1 == '一')
                    {
                        m.From = Find重线棋子(x, 1, m.St, true);
                        m.To = new XY(abs, m.From.y);
                    }
                    else if (ch1 == '后' || ch1 == '五')
                    {
                        m.From = Find重线棋子(x, 1, m.St, false);
                        m.To = new XY(abs, m.From.y);
                    }
                    else if (ch1 == '中' || ch1 == '二')
                    {
                        m.From = Find重线棋子(x, 2, m.St, true);
                        m.To = new XY(abs, m.From.y);
                    }
                    else if (ch1 == '三')
                    {
                        m.From = Find重线棋子(x, 3, m.St, true);
                        m.To = new XY(abs, m.From.y);
                    }
                    else if (ch1 == '四')
                    {
                        m.From = Find重线棋子(x, 4, m.St, true);
                        m.To = new XY(abs, m.From.y);
                    }
                    else throw Gbl.Exception(null);
                }
                else throw Gbl.Exception(null);
            }
        }
        /// <summary>
        /// Works like ExplainRed with color 黑, and passes the text to its helpers as a parameter.
        /// </summary>
        private Move ExplainBlack()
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
            else CreateMoveFrom标准字符_Black(m, text4);
            m.经典读法 = text4;
            return m;
        }

        private void CreateMoveFrom标准字符_Black(Move m, string text4)
        {
            // Full-width digits map straight to board files, so １ gives x = 1.
            int x = 黑数字.IndexOf(text4[1]) + 1;
            char ch = text4[2];
            // Every piece's last digit is read by its value. For a horse, advisor or elephant, or
            // for 平, that value is the destination file; otherwise it is a row count.
            int abs = 黑数字.IndexOf(text4[3]) + 1;
            m.From.y = 0;
            while (true)
            {
                // Black advances toward y = 10, so 进 uses a positive offset here, the reverse of
                // red. Candidates are still tried from y = 1 downward.
                if (ch == '进')
                {
                    m.From = Find棋子(x, m.From.y + 1, m.St);
                    MakeMoveTo(m, abs);
                }
                else if (ch == '退')
                {
                    m.From = Find棋子(x, m.From.y + 1, m.St);
                    MakeMoveTo(m, -abs);
                }
                else if (ch == '平')
                {
                    m.From = Find棋子(x, m.From.y + 1, m.St);
                    m.To = new XY(abs, m.From.y);
                }
                else throw Gbl.Exception("无法解释“" + text4 + "”第三个字符的含义！");
                if (CanPlayInRule(m.From, m.To)) return;
            }
        }

        /// <summary>
        /// Works like the red version with the directions reversed. Black's front is the larger y,
        /// so 前 scans from y = 10 (searchDown false), 后 scans from y = 1, and a pawn's 进 adds one
        /// row.
        /// </summary>
        private void CreateMoveFrom特殊字符_Black(Move m, string text4)
        {
            int abs = 黑数字.IndexOf(text4[3]) + 1;
            //前，后
            char ch1 = text4[0], ch2 = text4[2];
            int x = Get棋子重线列(m.St);
            if (!m.St.Is兵卒)
            {
                if (ch2 == '进')
                {
                    if (ch1 == '前')
                    {
                        m.From = Find重线棋子(x, 1, m.St, false);
                        MakeMoveTo(m, abs);
                    }
                    else if (ch1 == '后')
                    {
                        m.From = Find重线棋子(x, 1, m.St, true);
                        MakeMoveTo(m, abs);
                    }
                    else throw Gbl.Exception(null);
                }
                else if (ch2 == '退')
                {
                    if (ch1 == '前')
                    {
                        m.From = Find重线棋子(x, 1, m.St, false);
                        MakeMoveTo(m, -abs);
                    }
                    else if (ch1 == '后')
                    {
                        m.From = Find重线棋子(x, 1, m.St, true);
                        MakeMoveTo(m, -abs);
                    }
                    else throw Gbl.Exception(null);
                }
                else if (ch2 == '平')
                {
                    if (ch1 == '前')
                    {
                        m.From = Find重线棋子(x, 1, m.St, false);
                        m.To = new XY(abs, m.From.y);
                    }
                    else if (ch1 == '后')
                    {
                        m.From = Find重线棋子(x, 1, m.St, true);
                        m.To = new XY(abs, m.From.y);
                    }
                    else throw Gbl.Exception(null);
                }
                else throw Gbl.Exception(null);
            }
            else
            {
                if (ch2 == '进')
                {
                    if (abs != 1) throw Gbl.Exception(null);
                    if (ch1 == '前')
                    {
                        m.From = Find重线棋子(x, 1, m.St, false);
                        m.To = new XY(x, m.From.y + 1);
                    }
                    else if (ch1 == '后')
                    {
                        m.From = Find重线棋子(x, 1, m.St, true);
                        m.To = new XY(x, m.From.y + 1);
                    }
                    else if (ch1 == '中' || ch1 == '二')
                    {
                        m.From = Find重线棋子(x, 2, m.St, false);
                        m.To = new XY(x, m.From.y + 1);
                    }
                    else if (ch1 == '三')
                    {
                        m.From = Find重线棋子(x, 3, m.St, false);
                        m.To = new XY(x, m.From.y + 1);
                    }
                    else if (ch1 == '四')
                    {
                        m.From = Find重线棋子(x, 4, m.St, false);
                        m.To = new XY(x, m.From.y + 1);
                    }
                    else throw Gbl.Exception(null);
                }
                else if (ch2 == '平')
                {
                    // The same neighbouring-file rule applies as in the red pawn 平 case.
                    if (Math.Abs(x - abs) != 1) x = Get棋子重线列(m.St, x + 1);
                    if (ch1 == '前' || ch1 == '一')
                    {
                        m.From = Find重线棋子(x, 1, m.St, false);
                        m.To = new XY(abs, m.From.y);
                    }
                    else if (ch1 == '后' || ch1 == '五')
                    {
                        m.From = Find重线棋子(x, 1, m.St, true);
                        m.To = new XY(abs, m.From.y);
                    }
                    else if (ch1 == '中' || ch1 == '二')
                    {
                        m.From = Find重线棋子(x, 2, m.St, false);
                        m.To = new XY(abs, m.From.y);
                    }
                    else if (ch1 == '三')
                    {
                        m.From = Find重线棋子(x, 3, m.St, false);
                        m.To = new XY(abs, m.From.y);
                    }
                    else if (ch1 == '四')
                    {
                        m.From = Find重线棋子(x, 4, m.St, false);
                        m.To = new XY(abs, m.From.y);
                    }
                    else throw Gbl.Exception(null);
                }
                else throw Gbl.Exception(null);
            }
        }
        #endregion

        #region 走子法规
        /// <summary>
        /// Checks only the mover's movement pattern and blocking on the current board; the mover is
        /// whatever stands at from. It does not test whether the move leaves the mover's own king
        /// attacked. Black's half is y 1..5 and red's is y 6..10, which sets the palace rows and
        /// the river line used below.
        /// </summary>
        public bool CanPlayInRule(XY from, XY to)
        {
            ST st = this[from];
            if (from == to)
            {
                Gbl.Break();
                return false;
            }
            ST him = this[to];
            if (him.Color == st.Color) return false;
            if (st == ST.黑将)
            {
                // Facing kings: the black king may reach the red king along an open file, which is
                // how CheckMatePosition detects kings facing each other. The loop assumes the
                // black king has the smaller y, as the palaces ensure.
                if (him == ST.红帅)
                {
                    if (from.x != to.x) return false;
                    for (int i = from.y + 1; i < to.y; i++)
                        if (this[from.x, i].IsStone) return false;
                }
                else
                {
                    // Otherwise the king must stay in black's palace (x 4..6, y ≤ 3) and move one
                    // point.
                    if (to.y > 3 || to.x > 6 || to.x < 4) return false;
                    if (from.Distance(to) > 1) return false;
                }
            }
            else if (st == ST.红帅)
            {
                if (him == ST.黑将)
                {
                    if (from.x != to.x) return false;
                    for (int i = from.y - 1; i > to.y; i--)
                        if (this[from.x, i].IsStone) return false;
                }
                else
                {
                    if (to.y < 8 || to.x > 6 || to.x < 4) return false;
                    if (from.Distance(to) > 1) return false;
                }
            }
            //士
            else if (st == ST.黑士)
            {
                // An advisor moves exactly one point diagonally and must stay inside the palace.
                if (to.y > 3 || to.x > 6 || to.x < 4) return false;
                if (Math.Abs(from.y - to.y) != 1 || Math.Abs(to.x - from.x) != 1) return false;
            }
            else if (st == ST.红仕)
            {
                if (to.y < 8 || to.x > 6 || to.x < 4) return false;
                if (from.Distance(to) != 2) return false;
            }
            //象
            else if (st == ST.黑象)
            {
                // An elephant cannot cross the river: black's stay at y ≤ 5 and red's at y ≥ 6.
                // The step must be two points on both axes, and the midpoint must be empty.
                // Example: (3,1) to (5,3) requires (4,2) to be empty.
                if (to.y > 5) return false;
                if (from.DistanceXY(to) != new XY(2, 2)) return false;
                if (this[(from.x + to.x) / 2, (from.y + to.y) / 2].IsStone) return false;
            }
            else if (st == ST.红相)
            {
                if (to.y < 6) return false;
                if (from.DistanceXY(to) != new XY(2, 2)) return false;
                if (this[(from.x + to.x) / 2, (from.y + to.y) / 2].IsStone) return false;
            }
            //兵
            else if (st == ST.黑兵)
            {
                // A black pawn never moves toward smaller y, and it cannot move sideways before
                // crossing the river (from.y < 6). The sum dy + |dx| ≤ 1 allows one straight step
                // and rejects a diagonal, where the sum is 2.
                if (to.y < from.y) return false;
                if (from.y < 6 && from.y == to.y) return false;
                if (to.y - from.y + Math.Abs(to.x - from.x) > 1) return false;
            }
            else if (st == ST.红兵)
            {
                // The red rule mirrors the black one: forward means smaller y, and from.y > 5
                // means the pawn is still on its own side.
                if (to.y > from.y) return false;
                if (from.y > 5 && from.y == to.y) return false;
                if (from.y - to.y + Math.Abs(to.x - from.x) > 1) return false;
            }
            //车
            else if (st == ST.黑车 || st == ST.红车)
            {
                // A rook moves in a straight line, and every point strictly between the ends must
                // be empty. The two branches only order the endpoints for the loop.
                if (from.x != to.x && from.y != to.y) return false;
                if (from.y == to.y)
                {
                    if (from.x < to.x)
                    {
                        for (int i = from.x + 1; i < to.x; i++)
                            if (this[i, from.y].IsStone) return false;
                    }
                    else
                    {
                        for (int i = to.x + 1; i < from.x; i++)
                            if (this[i, from.y].IsStone) return false;
                    }
                }
                else
                {
                    if (from.y < to.y)
                    {
                        for (int i = from.y + 1; i < to.y; i++)
                            if (this[from.x, i].IsStone) return false;
                    }
                    else
                    {
                        for (int i = to.y + 1; i < from.y; i++)
                            if (this[from.x, i].IsStone) return false;
                    }
                }
            }
            //马
            else if (st == ST.黑马 || st == ST.红马)
            {
                // The horse step must have Distance 5. The branch then picks the blocking point,
                // the neighbour in the direction of the two-point leg. Example: (2,10) to (3,8)
                // has from.y - to.y = 2, so (2,9) must be empty.
                if (from.Distance(to) != 5) return false;
                if (to.x - from.x == 2)
                {
                    if (this[from.x + 1, from.y].IsStone) return false;
                }
                else if (from.x - to.x == 2)
                {
                    if (this[from.x - 1, from.y].IsStone) return false;
                }
                else if (to.y - from.y == 2)
                {
                    if (this[from.x, from.y + 1].IsStone) return false;
                }
                else if (from.y - to.y == 2)
                {
                    if (this[from.x, from.y - 1].IsStone) return false;
                }
            }
            //炮
            else if (st == ST.黑炮 || st == ST.红炮)
            {
                // A cannon moves in a straight line. A capture needs exactly one stone between the
                // ends, and a non-capturing move needs none. Example: a cannon at (2,8) can take
                // on (2,1) only if exactly one of (2,2)..(2,7) is occupied.
                if (from.x != to.x && from.y != to.y) return false;
                if (this[to].IsStone)
                {
                    int nStone = 0;
                    if (from.y == to.y)
                    {
                        if (from.x < to.x)
                        {
                            for (int i = from.x + 1; i < to.x; i++)
                                if (this[i, from.y].IsStone) nStone++;
                        }
                        else
                        {
                            for (int i = to.x + 1; i < from.x; i++)
                                if (this[i, from.y].IsStone) nStone++;
                        }
                    }
                    else
                    {
                        if (from.y < to.y)
                        {
                            for (int i = from.y + 1; i < to.y; i++)
                                if (this[from.x, i].IsStone) nStone++;
                        }
                        else
                        {
                            for (int i = to.y + 1; i < from.y; i++)
                                if (this[from.x, i].IsStone) nStone++;
                        }
                    }
                    if (nStone != 1) return false;
                }
                else
                {
                    if (from.y == to.y)
                    {
                        if (from.x < to.x)
                        {
                            for (int i = from.x + 1; i < to.x; i++)
                                if (this[i, from.y].IsStone) return false;
                        }
                        else
                        {
                            for (int i = to.x + 1; i < from.x; i++)
                                if (this[i, from.y].IsStone) return false;
                        }
                    }
                    else
                    {
                        if (from.y < to.y)
                        {
                            for (int i = from.y + 1; i < to.y; i++)
                                if (this[from.x, i].IsStone) return false;
                        }
                        else
                        {
                            for (int i = to.y + 1; i < from.y; i++)
                                if (this[from.x, i].IsStone) return false;
                        }
                    }
                }
            }
            // A piece value that matches none of the branches above passes without any further
            // check.
            return true;
        }

        #endregion

        #region Invert
        /// <summary>
        /// Flips the color of every stone in place through Opp. Points are not mirrored, so the
        /// former black pieces, now red, stay in the top half.
        /// </summary>
        public void Invert()
        {
            foreach (XY xy in this)
            {
                if (this[xy].IsStone) this[xy] = this[xy].Opp;
            }
        }
        #endregion

        #region FEN
        /// <summary>
        /// Clears the board, then reads the ranks separated by '/' into rows y = 1, 2, and so on. A
        /// digit skips that many points, and every other character goes to ST.From, so only the
        /// placement field of a FEN string should be passed. Example: the rank 1c5c1 places pieces
        /// at x = 2 and x = 8.
        /// </summary>
        protected void SetPositions(string fen0)
        {
            Clear();
            string[] ws = fen0.Split(new string[] { "/" }, StringSplitOptions.None);
            int y = 0;
            foreach (string w in ws)
            {
                y++;
                int x = 1;
                for (int i = 0; i < w.Length; i++)
                {
                    char ch = w[i];
                    if (char.IsDigit(ch))
                    {
                        x += int.Parse(w[i].ToString());
                    }
                    else
                    {
                        ST st = ST.From(ch);
                        this[x, y] = st;
                        x++;
                    }
                }
            }
        }
        #endregion

        #region IEnumerable<XY> Members
        /// <summary>
        /// Moves left to right along a row, wraps to x = 1 of the next row after x = 9, and returns
        /// false after (9,10).
        /// </summary>
        private bool Next(ref XY xy)
        {
            if (xy.x == BoardBase.SizeX)
            {
                if (xy.y == BoardBase.SizeY) return false;
                xy.x = 1; xy.y++;
            }
            else
            {
                xy.x++;
            }
            return true;
        }
        /// <summary>
        /// Starting at (0,1) makes the first Next produce (1,1); 90 points are produced in total.
        /// </summary>
        public IEnumerator<XY> GetEnumerator()
        {
            XY xy = new XY(0, 1);
            while (Next(ref xy)) yield return xy;
        }

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw Gbl.Exception("The method or operation is not implemented.");
        }

        #endregion
        #endregion
    }
}
