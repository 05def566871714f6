/*
 * Adds FEN loading, SGF node playback, legal-move queries and placement rules to BoardBase. SetFen
 * rebuilds the position between OpenDesignMode and CloseDesignMode. The PlayNode methods advance
 * the board one node at a time, either through a checked move or by loading the node's FEN.
 * CanPlay and EnumStoneMoveList read the same legal-move list that CreateMove checks against.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;

namespace BelsaVo.Sgf.Yq
{
    // 象棋定式界面专用棋盘类
    public class StoneBoard : BoardBase
    {
        public static bool InBoard(XY xy)
        {
            // Valid coordinates are 1 to 8 on both axes.
            return xy.x <= 8 && xy.y <= 8 && xy.x > 0 && xy.y > 0;
        }
        public static bool InBoardOrNone(XY xy)
        {
            return xy.IsNone || StoneBoard.InBoard(xy);
        }

        public StoneBoard(string fen = null)
        {
            // A null FEN gives the engine's reset position.
            SetFen(fen);
        }

        public void SetFen(string fen)
        {
            if (fen == null)
            {
                ResetBoard();
            }
            else
            {
                string[] s = fen.Split(' ', '\t', '\n');
                string boardData = s[0];
                // Only the rank count is checked here; FenHelper.CheckValid checks more.
                if (boardData.Split('/').Length != 8)
                    throw new SgfException("FEN 格式数据非法");

                OpenDesignMode();
                SetPositions(boardData, this);

                // Black moves first only when the second field is b or B; any other field, or
                // none, gives 红.
                ColorType c = s.Length > 1 && s[1].In("b", "B") ? ColorType.黑 : ColorType.红;
                CloseDesignMode(c);
            }
        }

        public Move CreateMove(SgfStd std)
        {
            return CreateMove(std.From, std.To);
        }
        public void PlayStandard创建方式(SgfStd std)
        {
            Move m = CreateMove(std.From, std.To);
            // Also copies the move's PGN text back onto the node's standard move.
            std.PgnText = m.PgnText;
        }

        public void PlayNode创建方式(SgfNode node)
        {
            if (node.IsStd)
            {
                PlayStandard创建方式(node.Std);
            }
            else if (node.Fen != null)
            {
                // A non-move node with a FEN replaces the whole position; a node with neither
                // leaves the board unchanged.
                SetFen((string)node.Fen);
            }
        }


        public void PlayNode(SgfNode node)
        {
            if (node.IsStd)
            {
                // Plays the move but does not store its PGN text.
                CreateMove(node.Std);
            }
            else if (node.Fen != null)
            {
                SetFen((string)node.Fen);
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Stops at the first square that is not empty.
                foreach (XY xy in this)
                if (!this[xy].IsEmpty)
                    return false;
                return true;
            }
        }

        public override string ToString()
        {
            return FenHelper.Create第一段文字(this);
        }


        //判断是否可以走相关棋子
        public bool CanPlay(XY from, XY to)
        {
            // Same lookup as CreateMove, but returns false instead of throwing when no legal move
            // matches.
            PlayerColorE tc = this[from].IsBlack ? PlayerColorE.Black : PlayerColorE.White;
            
            int start = XY2Pos(from);
            int end = XY2Pos(to);

            List<MovePosS> list = EnumMoveList(tc);

            return list.Any(m => m.StartPos == start && m.EndPos == end);
        }

        //求一个棋子的所有可走之着列表
        public List<Move> EnumStoneMoveList(XY xy)
        {
            int fromPos = XY2Pos(xy);
            List<MovePosS> list = EnumMoveList(this[xy].IsBlack ? PlayerColorE.Black : PlayerColorE.White);

            List<Move> ms = new List<Move>();
            // Keeps only the moves that start from xy, out of every legal move for that piece's
            // color.
            foreach (MovePosS m1 in list)
                if (m1.StartPos == fromPos)
                    ms.Add(MovePos2Move(m1));
            return ms;
        }

        //判断某一类棋子，是否可以放置在某处
        public bool Can放置(ST st, XY xy)
        {
            // Occupied squares are refused first; each type is then tested by coordinate
            // arithmetic alone. For example, 黑王 at (3,6) gives 3 + 6 - 5 = 4, which is divisible
            // by 4, so it is allowed. An unlisted type throws.
            if (this[xy].IsStone)
                return false;

            switch (st.Int)
            {
                case ST.CONST_黑兵: return xy.x >= 4 && xy.x <= 6 && xy.y >= 8;
                case ST.CONST_黑马: return true;
                case ST.CONST_黑象: return true;
                case ST.CONST_黑车: return true;
                case ST.CONST_黑后: return xy.x >= 4 && xy.x <= 6 && xy.y >= 8 && (xy.x + xy.y) % 2 == 0;
                case ST.CONST_黑王: return xy.y >= 6 && xy.x % 2 == 1 && (xy.x + xy.y - 5) % 4 == 0;
                case ST.CONST_黑士: return xy.y <= 5 || (xy.y <= 7 && xy.x % 2 == 1);

                case ST.CONST_白兵: return xy.x >= 4 && xy.x <= 6 && xy.y <= 3;
                case ST.CONST_白马: return true;
                case ST.CONST_白象: return true;
                case ST.CONST_白车: return true;
                case ST.CONST_白后: return xy.x >= 4 && xy.x <= 6 && xy.y <= 3 && (xy.x + xy.y)%2==1;
                case ST.CONST_白王: return xy.y <= 5 && xy.x % 2 == 1 && (xy.x + xy.y) % 4 == 0;
                case ST.CONST_白士: return xy.y >= 6 ||(xy.y >= 4 && xy.x % 2 == 1);
                default:throw Gbl.Exception();
            }
        }

        /// <summary>
        /// Debugger view with one string per row, showing stones by PicChar and empty squares as ＋.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        List<string> _Debug棋盘数据
        {
            get
            {
                List<string> rs = new List<string>();
                for (int y = 1; y <= BoardBase.Size; ++y)
                {
                    string line = null;
                    for (int x = 1; x <= Size; ++x)
                    {
                        ST st = this[new XY(x, y)];
                        line += (st.IsStone ? st.PicChar : '＋').ToString();
                    }
                    rs.Add(line);
                }
                return rs;
            }
        }
    }
}
