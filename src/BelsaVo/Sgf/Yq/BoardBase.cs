/*
 * Wraps the ChessBoard engine with 1-based XY coordinates and ST piece values, so callers never
 * handle its 0 to 63 square indices or PieceE flags. CreateMove checks a from/to pair against the
 * engine's legal-move list, records the capture, PGN text and result, and then plays the move.
 * PlayMove replays a stored Move, and FindBestMove turns the engine's choice back into a Move. The
 * indexers and the Pos2XY/XY2Pos and Piece2ST/ST2Piece pairs do all conversion, and enumeration
 * yields the 64 squares row by row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using BelsaVo.Sgf.Yq.Engine;

namespace BelsaVo.Sgf.Yq
{
    public class BoardBase : ChessBoard, IEnumerable<XY> 
    {
        public BoardBase()
        {
        }

        //========================================================================
        //
        //  所有的走子最终都应该调用这个方法
        //
        //========================================================================
        private MoveType CreateMoveCore(XY from, XY to)
        {
            PlayerColorE tc = this[from].IsBlack ? PlayerColorE.Black : PlayerColorE.White;

            int start = XY2Pos(from);
            int end = XY2Pos(to);

            List<MovePosS> list = EnumMoveList(tc);
            // The mover's color comes from the piece on from; Single throws unless exactly one
            // legal move of that color joins start and end.
            MovePosS mp = list.Single(m => m.StartPos == start && m.EndPos == end);

            return mp.Type;
        }

        public Move CreateMove(XY from, XY to)
        {
            MoveType t = CreateMoveCore(from, to);
            // Prisoner starts as whatever stands on the target square. For en passant that square
            // is empty, so the piece on the captured pawn's square replaces it.
            Move m = new Move(this[from], from, to) { Type = t, Prisoner = (ST)this[to] };
            if (m.Is吃过路兵)
                m.Prisoner = (ST)this[m.吃过路兵位置];

            MovePosS mp = Move2MovePos(m);
            // PGN text is made before DoMove, while the board still shows the position the move is
            // played from.
            m.PgnText = PgnUtil.GetPGNMoveFromMove(this, mp, true);

            m.Result = (MoveResultType)DoMove(mp);
            return m;
        }

        public void PlayMove(Move m)
        {
            // Skips the legal-move check and PGN text, and only asserts that the stored piece
            // still stands on From.
            Gbl.Assert(this[m.From] == m.St);

            MovePosS mp = Move2MovePos(m);
            DoMove(mp);
        }

        
        //========================================================================
        //
        //  各种转换方法
        //
        //========================================================================

        private ST Piece2ST(PieceE piece)
        {
            // Values carrying the Black flag map to 黑 pieces and plain ones to 白; anything else,
            // including None, becomes 空.
            switch (piece)
            {
                case PieceE.Pawn | PieceE.Black: return ST.黑兵;
                case PieceE.Knight | PieceE.Black: return ST.黑马;
                case PieceE.Bishop | PieceE.Black: return ST.黑象;
                case PieceE.Rook | PieceE.Black: return ST.黑车;
                case PieceE.Queen | PieceE.Black: return ST.黑后;
                case PieceE.King | PieceE.Black: return ST.黑王;

                case PieceE.Pawn: return ST.白兵;
                case PieceE.Knight: return ST.白马;
                case PieceE.Bishop: return ST.白象;
                case PieceE.Rook: return ST.白车;
                case PieceE.Queen: return ST.白后;
                case PieceE.King: return ST.白王;

                default: return ST.空;
            }
        }

        private PieceE ST2Piece(ST st)
        {
            if (st == ST.黑兵) return PieceE.Pawn | PieceE.Black;
            if (st == ST.黑马) return PieceE.Knight | PieceE.Black;
            if (st == ST.黑象) return PieceE.Bishop | PieceE.Black;
            if (st == ST.黑车) return PieceE.Rook | PieceE.Black;
            if (st == ST.黑后) return PieceE.Queen | PieceE.Black;
            if (st == ST.黑王) return PieceE.King | PieceE.Black;

            if (st == ST.白兵) return PieceE.Pawn;
            if (st == ST.白马) return PieceE.Knight;
            if (st == ST.白象) return PieceE.Bishop;
            if (st == ST.白车) return PieceE.Rook;
            if (st == ST.白后) return PieceE.Queen;
            if (st == ST.白王) return PieceE.King;

            return PieceE.None;
        }

        protected XY Pos2XY(byte pos)
        {
            // Inverse of XY2Pos: pos 63 gives s 8, so (1,1); pos 0 gives s 71, so (8,8).
            int s = 71 - pos;
            return new XY(s %8+1, s / 8);
        }

        protected int XY2Pos(XY xy)
        {
            // Index 63 is (1,1), from 72 - 1 - 8, and index 0 is (8,8), from 72 - 8 - 64.
            return 72 - xy.x - xy.y*8;
        }

        protected Move MovePos2Move(MovePosS mp)
        {
            ST st = Piece2ST(base[mp.StartPos]);
            Move m = new Move(st, Pos2XY(mp.StartPos), Pos2XY(mp.EndPos));

            // Only bits under MoveTypeMask reach Move.Type, so flags such as PieceEaten are
            // dropped there.
            m.Type = mp.Type & MoveType.MoveTypeMask;
            if ((mp.Type & (MoveType.PieceEaten)) != 0)
            {
                //如果是吃过路兵的情况，这样包吃的棋子位置不对。需要调整之
                if (m.Is吃过路兵)
                    m.Prisoner = st.IsBlack ? ST.白兵 : ST.黑兵;
                else
                    m.Prisoner = Piece2ST(mp.OriginalPiece);
            }

            return m;
        }
        protected internal MovePosS Move2MovePos(Move m)
        {
            return new MovePosS()
                {
                    StartPos = (byte)XY2Pos(m.From),
                    EndPos = (byte)XY2Pos(m.To),
                    OriginalPiece = ST2Piece(m.Prisoner),
                    Type = m.Type
                };
        }


        //========================================================================
        //
        //  基本元素方法
        //
        //========================================================================
        public static int Size { get { return 8; } }

        public ST this[XY xy]
        {
            get { return Piece2ST(base[XY2Pos(xy)]); }
            set { base[XY2Pos(xy)] = ST2Piece(value); }
        }

        public ST this[int x, int y]
        {
            get { return this[new XY(x, y)]; }
            set { this[new XY(x, y)] = value; }
        }


        //========================================================================
        //
        //  电脑走棋方法
        //
        //========================================================================
        public Move FindBestMove(SearchEngine.SearchMode searchMode, ColorType color,
            out int iPermCount, out int iCacheHit, out int iMaxDepth)
        {
            MovePosS mp;

            // ColorType.黑 means Black and every other value means White; null is returned when the
            // engine reports no move.
            if (FindBestMove(searchMode, color == ColorType.黑 ? PlayerColorE.Black : PlayerColorE.White, out mp, 
                out iPermCount, out iCacheHit, out iMaxDepth))
            {
                return MovePos2Move(mp);
            }
            else
            {
                return null;
            }
        }

        //========================================================================
        //
        //  Fen串相关方法
        //
        //========================================================================
        public void Clear()
        {
            for (byte pos=0; pos < 64; ++pos)
                m_pBoard[pos] = PieceE.None;
        }
        public void ResetBoard()
        {
            base.ResetBoard();
        }
        
        public bool CloseDesignMode(ColorType nextPlayerColor, ChessBoard.BoardStateMaskE boardState = 0, XY enPassant= default(XY))
        {
            PlayerColorE c = (nextPlayerColor == ColorType.黑) ? PlayerColorE.Black : PlayerColorE.White;
            // An enPassant that reports IsPass is sent as 0 instead of being converted to a square
            // index.
            return base.CloseDesignMode(c, boardState, enPassant.IsPass ? 0 : XY2Pos(enPassant));
        }

        /// <summary>
        /// Writes into bd, not this board. Ranks fill y 1, 2 and so on, digits skip that many
        /// columns, and each letter is placed through ST.From. For example, "3k4" puts k at x 4 and
        /// leaves x at 9.
        /// </summary>
        protected void SetPositions(string fen0, StoneBoard bd)
        {
            bd.Clear();
            string[] arr = fen0.Split('/');

            int y = 0;
            foreach (string str in arr)
            {
                y++;
                int x = 1;
                for (int i = 0; i < str.Length; i++)
                {
                    char c = str[i];
                    if (char.IsDigit(c))
                    {
                        x += int.Parse(str[i].ToString());
                    }
                    else
                    {
                        ST st = ST.From(c);
                        bd[new XY(x, y)] = st;
                        x++;
                    }
                }
            }
        }
        #region IEnumerator<XY> Members

        /// <summary>
        /// Wraps to the next row after x 8 and returns false after (8,8).
        /// </summary>
        private bool Next(ref XY xy)
        {
            if (xy.x == Size)
            {
                if (xy.y == Size)
                    return false;
                xy.x = 1;
                xy.y++;
            }
            else
            {
                xy.x++;
            }
            return true;
        }

        public IEnumerator<XY> GetEnumerator()
        {
            // Starting at x 0 makes the first Next yield (1,1), so the 64 squares come out from
            // (1,1) to (8,8).
            XY xy = new XY(0, 1);
            while (Next(ref xy))
                yield return xy;
        }

        #endregion

        #region IEnumerable Members

        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

    }
}
