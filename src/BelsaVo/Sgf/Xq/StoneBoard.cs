/*
 * Keeps a Chinese chess position, resets it from FEN text, applies Sgf nodes as moves or new
 * positions, and checks moves. CanPlay tests a move on a BoardBase copy. The live board therefore
 * changes only through PlayNode, PlayNode创建方式 or SetFen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Sgf.Xq
{
    /// <summary>
    /// 中国象棋棋盘：由 FEN 局面设置，按 Sgf 节点走子，并判断着法是否合法（合乎走法且走后己方不被将军）。
    /// </summary>
    public class StoneBoard : BoardBase
    {
        public static bool InBoard(XY xy)
        {
            // Coordinates are 1-based on both axes.
            return xy.x >= 1 && xy.x <= SizeX && xy.y >= 1 && xy.y <= SizeY;
        }

        public StoneBoard(string fen = null)
        {
            SetFen(fen);
        }

        /// <summary>fen 为空时摆初始局面。</summary>
        public void SetFen(string fen)
        {
            if (string.IsNullOrEmpty(fen))
                fen = FenHelper.DefaultBoard;
            string boardData = FenHelper.GetBoardData(fen);
            // The board part must have exactly SizeY rows separated by '/'; anything else is
            // rejected before any square is set.
            if (boardData.Split('/').Length != SizeY)
                throw new SgfException("FEN 格式数据非法");
            SetPositions(boardData);
        }

        /// <summary>走子并把经典读法记入着手（创建棋谱时用）。</summary>
        public void PlayNode创建方式(SgfNode node)
        {
            // A standard move is played and its 经典读法 written back into the node. A node carrying
            // only Fen replaces the whole position; other nodes leave the board unchanged.
            if (node.IsStd)
            {
                SgfStd std = node.Std;
                std.经典读法 = CreateMove(std.From, std.To).经典读法;
            }
            else if (node.Fen != null)
            {
                SetFen(node.Fen);
            }
        }

        public void PlayNode(SgfNode node)
        {
            if (node.IsStd)
                CreateMove(node.Std.From, node.Std.To);
            else if (node.Fen != null)
                SetFen(node.Fen);
        }

        public string Create第一段文字()
        {
            return FenHelper.Create第一段文字(this);
        }

        public override string ToString()
        {
            return Create第一段文字();
        }

        /// <summary>from 处的棋子能否走到 to：合乎该子走法，且走后己方将帅不被将军。</summary>
        public bool CanPlay(XY from, XY to)
        {
            if (!InBoard(from) || !InBoard(to) || from == to)
                return false;
            ST st = this[from];
            // Rejects empty squares and captures of a piece of one's own color.
            if (!st.IsStone || this[to].Color == st.Color)
                return false;
            if (!CanPlayInRule(from, to))
                return false;

            // The move is tried on a copy, so a check never changes this board.
            BoardBase bd = new BoardBase(this);
            bd.PlayMove(new Move(st, from, to));
            // The palace test is column 4 to 6 with row at most 3 or at least 8, which covers both
            // sides' palaces.
            if (!bd.Any(xy => bd[xy].Is将帅 && bd[xy].Color == st.Color && xy.x >= 4 && xy.x <= 6 && (xy.y <= 3 || xy.y >= 8)))
                return true;    //九宫内无己方将帅（练习局面）：不必判断被将军
            return !bd.Is将军(st.Color);
        }
    }
}
