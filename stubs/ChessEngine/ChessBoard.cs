// Stand-in for the SrcChess chess engine (ChessBoard, PieceE, PlayerColorE, MovePosS, MoveType, SearchEngine, PgnUtil),
// which the project's chess board (src/BelsaVo/BelsaVo/BelsaVo.Sgf/Yq/BoardBase.cs) derives from. A plain engine with
// only the members the project calls: a board of 64 pieces (position 0 = h1, 7 = a1, 56 = h8, 63 = a8, as SrcChess),
// the list of legal moves of a side (castling, en passant, promotion to a queen), moves with their result
// (check, mate, stalemate, fifty-move rule, bare kings) and the PGN (SAN) text of a move. There is no search:
// FindBestMove returns the first legal move. PieceE, PlayerColorE and MovePosS are nested in ChessBoard, as the project's
// boards (which derive from it) use them without a using.
using System;
using System.Collections.Generic;
using System.Linq;
using static BelsaVo.Sgf.Yq.Engine.ChessBoard;

namespace BelsaVo.Sgf.Yq.Engine
{
    /// <summary>Kind of a move (low 4 bits) plus the PieceEaten flag.</summary>
    [Flags]
    public enum MoveType
    {
        Normal = 0,
        PawnPromotionToQueen = 1,
        Castle = 2,
        EnPassant = 3,
        MoveTypeMask = 15,
        PieceEaten = 16,
    }

    public class SearchEngine
    {
        /// <summary>Search settings. The stand-in does not search, so it has none.</summary>
        public class SearchMode
        {
        }
    }

    public class ChessBoard
    {
        public enum PlayerColorE
        {
            White = 0,
            Black = 1,
        }

        /// <summary>A piece: kind in the low 3 bits, plus the Black flag.</summary>
        [Flags]
        public enum PieceE
        {
            None = 0,
            Pawn = 1,
            Knight = 2,
            Bishop = 3,
            Rook = 4,
            Queen = 5,
            King = 6,
            PieceMask = 7,
            Black = 8,
            White = 0,
        }

        /// <summary>A move: start and end positions, the piece taken (if any) and the kind of move.</summary>
        public struct MovePosS
        {
            public byte StartPos;
            public byte EndPos;
            public PieceE OriginalPiece;
            public MoveType Type;
        }

        /// <summary>Board state given to CloseDesignMode: which castlings are still allowed.</summary>
        [Flags]
        public enum BoardStateMaskE
        {
            EnPassant = 63,
            BLCastling = 64,   // black, queen side (a8 rook)
            BRCastling = 128,  // black, king side (h8 rook)
            WLCastling = 256,  // white, queen side (a1 rook)
            WRCastling = 512,  // white, king side (h1 rook)
        }

        /// <summary>Result of a move (same order as the project's MoveResultType).</summary>
        public enum MoveResultE
        {
            NoRepeat,
            ThreeFoldRepeat,
            FiftyRuleRepeat,
            TieNoMove,
            TieNoMatePossible,
            Check,
            Mate,
        }

        protected PieceE[] m_pBoard = new PieceE[64];
        PlayerColorE m_eNextMoveColor;
        bool m_bWhiteKingSide, m_bWhiteQueenSide, m_bBlackKingSide, m_bBlackQueenSide;
        int m_iEnPassant = -1;      // square a pawn may take en passant onto, -1 = none
        int m_iHalfMoveClock;

        public ChessBoard()
        {
            ResetBoard();
        }

        public PieceE this[int iPos]
        {
            get { return m_pBoard[iPos]; }
            set { m_pBoard[iPos] = value; }
        }

        // ---- positions: file 0 = a, rank 0 = 1 ------------------------------------------------
        internal static int File(int pos) { return 7 - pos % 8; }
        internal static int Rank(int pos) { return pos / 8; }
        internal static int Pos(int file, int rank) { return rank * 8 + 7 - file; }
        static bool OnBoard(int file, int rank) { return file >= 0 && file < 8 && rank >= 0 && rank < 8; }
        static bool IsBlack(PieceE p) { return (p & PieceE.Black) != 0; }
        static PieceE Kind(PieceE p) { return p & PieceE.PieceMask; }
        static bool Owns(PieceE p, PlayerColorE c) { return p != PieceE.None && IsBlack(p) == (c == PlayerColorE.Black); }
        static PlayerColorE Opp(PlayerColorE c) { return c == PlayerColorE.White ? PlayerColorE.Black : PlayerColorE.White; }
        static PieceE ColorFlag(PlayerColorE c) { return c == PlayerColorE.Black ? PieceE.Black : PieceE.White; }

        public void ResetBoard()
        {
            PieceE[] back = { PieceE.Rook, PieceE.Knight, PieceE.Bishop, PieceE.Queen, PieceE.King, PieceE.Bishop, PieceE.Knight, PieceE.Rook };
            for (int i = 0; i < 64; i++) m_pBoard[i] = PieceE.None;
            for (int f = 0; f < 8; f++)
            {
                m_pBoard[Pos(f, 0)] = back[f];
                m_pBoard[Pos(f, 1)] = PieceE.Pawn;
                m_pBoard[Pos(f, 6)] = PieceE.Pawn | PieceE.Black;
                m_pBoard[Pos(f, 7)] = back[f] | PieceE.Black;
            }
            m_eNextMoveColor = PlayerColorE.White;
            m_bWhiteKingSide = m_bWhiteQueenSide = m_bBlackKingSide = m_bBlackQueenSide = true;
            m_iEnPassant = -1;
            m_iHalfMoveClock = 0;
        }

        /// <summary>Starts setting up a position (pieces are then put with the indexer): until CloseDesignMode
        /// no castling and no en passant is allowed.</summary>
        public void OpenDesignMode()
        {
            m_bWhiteKingSide = m_bWhiteQueenSide = m_bBlackKingSide = m_bBlackQueenSide = false;
            m_iEnPassant = -1;
        }

        /// <summary>Ends setting up a position. eBoardMask tells which castlings are allowed (none if 0),
        /// iEnPassant is the square a pawn may take en passant onto (0 = none). False if a side has not exactly one king.</summary>
        public bool CloseDesignMode(PlayerColorE eNextMoveColor, BoardStateMaskE eBoardMask, int iEnPassant)
        {
            m_eNextMoveColor = eNextMoveColor;
            m_bWhiteKingSide = (eBoardMask & BoardStateMaskE.WRCastling) != 0 && m_pBoard[Pos(4, 0)] == PieceE.King && m_pBoard[Pos(7, 0)] == PieceE.Rook;
            m_bWhiteQueenSide = (eBoardMask & BoardStateMaskE.WLCastling) != 0 && m_pBoard[Pos(4, 0)] == PieceE.King && m_pBoard[Pos(0, 0)] == PieceE.Rook;
            m_bBlackKingSide = (eBoardMask & BoardStateMaskE.BRCastling) != 0 && m_pBoard[Pos(4, 7)] == (PieceE.King | PieceE.Black) && m_pBoard[Pos(7, 7)] == (PieceE.Rook | PieceE.Black);
            m_bBlackQueenSide = (eBoardMask & BoardStateMaskE.BLCastling) != 0 && m_pBoard[Pos(4, 7)] == (PieceE.King | PieceE.Black) && m_pBoard[Pos(0, 7)] == (PieceE.Rook | PieceE.Black);
            m_iEnPassant = iEnPassant > 0 && iEnPassant < 64 ? iEnPassant : -1;
            m_iHalfMoveClock = 0;
            return m_pBoard.Count(p => p == PieceE.King) == 1 && m_pBoard.Count(p => p == (PieceE.King | PieceE.Black)) == 1;
        }

        // ---- attacks ---------------------------------------------------------------------------
        static readonly int[,] KnightSteps = { { 1, 2 }, { 2, 1 }, { 2, -1 }, { 1, -2 }, { -1, -2 }, { -2, -1 }, { -2, 1 }, { -1, 2 } };
        static readonly int[,] KingSteps = { { 1, 0 }, { 1, 1 }, { 0, 1 }, { -1, 1 }, { -1, 0 }, { -1, -1 }, { 0, -1 }, { 1, -1 } };
        static readonly int[,] RookDirs = { { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 } };
        static readonly int[,] BishopDirs = { { 1, 1 }, { 1, -1 }, { -1, 1 }, { -1, -1 } };

        /// <summary>Is square pos attacked by a piece of color 'by' on board b?</summary>
        static bool IsAttacked(PieceE[] b, int pos, PlayerColorE by)
        {
            int f = File(pos), r = Rank(pos);
            PieceE flag = ColorFlag(by);
            int pawnRank = by == PlayerColorE.White ? r - 1 : r + 1;   // where an attacking pawn stands
            foreach (int df in new[] { -1, 1 })
                if (OnBoard(f + df, pawnRank) && b[Pos(f + df, pawnRank)] == (PieceE.Pawn | flag)) return true;
            for (int i = 0; i < 8; i++)
            {
                int nf = f + KnightSteps[i, 0], nr = r + KnightSteps[i, 1];
                if (OnBoard(nf, nr) && b[Pos(nf, nr)] == (PieceE.Knight | flag)) return true;
                nf = f + KingSteps[i, 0]; nr = r + KingSteps[i, 1];
                if (OnBoard(nf, nr) && b[Pos(nf, nr)] == (PieceE.King | flag)) return true;
            }
            for (int i = 0; i < 4; i++)
            {
                if (SlideHits(b, f, r, RookDirs[i, 0], RookDirs[i, 1], PieceE.Rook | flag, PieceE.Queen | flag)) return true;
                if (SlideHits(b, f, r, BishopDirs[i, 0], BishopDirs[i, 1], PieceE.Bishop | flag, PieceE.Queen | flag)) return true;
            }
            return false;
        }

        static bool SlideHits(PieceE[] b, int f, int r, int df, int dr, PieceE p1, PieceE p2)
        {
            for (int nf = f + df, nr = r + dr; OnBoard(nf, nr); nf += df, nr += dr)
            {
                PieceE p = b[Pos(nf, nr)];
                if (p == PieceE.None) continue;
                return p == p1 || p == p2;
            }
            return false;
        }

        static bool IsInCheck(PieceE[] b, PlayerColorE c)
        {
            int king = Array.IndexOf(b, PieceE.King | ColorFlag(c));
            return king >= 0 && IsAttacked(b, king, Opp(c));
        }

        /// <summary>Puts the pieces of a move on board b (castling moves the rook, en passant removes the pawn, a pawn on the last rank becomes a queen).</summary>
        static void ApplyMove(PieceE[] b, int start, int end)
        {
            PieceE p = b[start];
            int sf = File(start), ef = File(end), er = Rank(end);
            if (Kind(p) == PieceE.Pawn && sf != ef && b[end] == PieceE.None)
                b[Pos(ef, Rank(start))] = PieceE.None;                      // en passant
            if (Kind(p) == PieceE.King && Math.Abs(ef - sf) == 2)
            {
                int rookFrom = Pos(ef > sf ? 7 : 0, er), rookTo = Pos(ef > sf ? 5 : 3, er);
                b[rookTo] = b[rookFrom];
                b[rookFrom] = PieceE.None;
            }
            b[end] = p;
            b[start] = PieceE.None;
            if (Kind(p) == PieceE.Pawn && (er == 0 || er == 7))
                b[end] = PieceE.Queen | (p & PieceE.Black);
        }

        // ---- moves -----------------------------------------------------------------------------

        /// <summary>All legal moves of a color (whoever's turn it is).</summary>
        public List<MovePosS> EnumMoveList(PlayerColorE ePlayerColor)
        {
            List<MovePosS> list = new List<MovePosS>();
            for (int pos = 0; pos < 64; pos++)
                if (Owns(m_pBoard[pos], ePlayerColor))
                    AddPieceMoves(pos, ePlayerColor, list);
            PieceE[] tmp = new PieceE[64];
            return list.Where(mp =>
            {
                Array.Copy(m_pBoard, tmp, 64);
                ApplyMove(tmp, mp.StartPos, mp.EndPos);
                return !IsInCheck(tmp, ePlayerColor);
            }).ToList();
        }

        void Add(List<MovePosS> list, int start, int end, MoveType type)
        {
            PieceE taken = m_pBoard[end];
            if (taken != PieceE.None) type |= MoveType.PieceEaten;
            list.Add(new MovePosS { StartPos = (byte)start, EndPos = (byte)end, OriginalPiece = taken, Type = type });
        }

        void AddPieceMoves(int pos, PlayerColorE c, List<MovePosS> list)
        {
            PieceE p = m_pBoard[pos];
            int f = File(pos), r = Rank(pos);
            switch (Kind(p))
            {
                case PieceE.Pawn:
                    {
                        int dir = c == PlayerColorE.White ? 1 : -1, home = c == PlayerColorE.White ? 1 : 6, last = c == PlayerColorE.White ? 7 : 0;
                        MoveType t = r + dir == last ? MoveType.PawnPromotionToQueen : MoveType.Normal;
                        if (OnBoard(f, r + dir) && m_pBoard[Pos(f, r + dir)] == PieceE.None)
                        {
                            Add(list, pos, Pos(f, r + dir), t);
                            if (r == home && m_pBoard[Pos(f, r + 2 * dir)] == PieceE.None)
                                Add(list, pos, Pos(f, r + 2 * dir), MoveType.Normal);
                        }
                        foreach (int df in new[] { -1, 1 })
                        {
                            if (!OnBoard(f + df, r + dir)) continue;
                            int to = Pos(f + df, r + dir);
                            if (Owns(m_pBoard[to], Opp(c)))
                                Add(list, pos, to, t);
                            else if (to == m_iEnPassant && m_pBoard[to] == PieceE.None)
                                list.Add(new MovePosS { StartPos = (byte)pos, EndPos = (byte)to, OriginalPiece = m_pBoard[Pos(f + df, r)], Type = MoveType.EnPassant | MoveType.PieceEaten });
                        }
                        break;
                    }
                case PieceE.Knight:
                case PieceE.King:
                    {
                        int[,] steps = Kind(p) == PieceE.Knight ? KnightSteps : KingSteps;
                        for (int i = 0; i < 8; i++)
                        {
                            int nf = f + steps[i, 0], nr = r + steps[i, 1];
                            if (OnBoard(nf, nr) && !Owns(m_pBoard[Pos(nf, nr)], c))
                                Add(list, pos, Pos(nf, nr), MoveType.Normal);
                        }
                        if (Kind(p) == PieceE.King)
                            AddCastlings(pos, c, list);
                        break;
                    }
                default:
                    {
                        bool straight = Kind(p) == PieceE.Rook || Kind(p) == PieceE.Queen;
                        bool diagonal = Kind(p) == PieceE.Bishop || Kind(p) == PieceE.Queen;
                        for (int i = 0; i < 4; i++)
                        {
                            if (straight) AddSlides(pos, f, r, RookDirs[i, 0], RookDirs[i, 1], c, list);
                            if (diagonal) AddSlides(pos, f, r, BishopDirs[i, 0], BishopDirs[i, 1], c, list);
                        }
                        break;
                    }
            }
        }

        void AddSlides(int pos, int f, int r, int df, int dr, PlayerColorE c, List<MovePosS> list)
        {
            for (int nf = f + df, nr = r + dr; OnBoard(nf, nr); nf += df, nr += dr)
            {
                PieceE q = m_pBoard[Pos(nf, nr)];
                if (Owns(q, c)) return;
                Add(list, pos, Pos(nf, nr), MoveType.Normal);
                if (q != PieceE.None) return;
            }
        }

        void AddCastlings(int pos, PlayerColorE c, List<MovePosS> list)
        {
            int rank = c == PlayerColorE.White ? 0 : 7;
            if (pos != Pos(4, rank) || IsAttacked(m_pBoard, pos, Opp(c))) return;
            bool kingSide = c == PlayerColorE.White ? m_bWhiteKingSide : m_bBlackKingSide;
            bool queenSide = c == PlayerColorE.White ? m_bWhiteQueenSide : m_bBlackQueenSide;
            PieceE rook = PieceE.Rook | ColorFlag(c);
            if (kingSide && m_pBoard[Pos(7, rank)] == rook && m_pBoard[Pos(5, rank)] == PieceE.None && m_pBoard[Pos(6, rank)] == PieceE.None
                && !IsAttacked(m_pBoard, Pos(5, rank), Opp(c)))
                list.Add(new MovePosS { StartPos = (byte)pos, EndPos = (byte)Pos(6, rank), Type = MoveType.Castle });
            if (queenSide && m_pBoard[Pos(0, rank)] == rook && m_pBoard[Pos(1, rank)] == PieceE.None && m_pBoard[Pos(2, rank)] == PieceE.None
                && m_pBoard[Pos(3, rank)] == PieceE.None && !IsAttacked(m_pBoard, Pos(3, rank), Opp(c)))
                list.Add(new MovePosS { StartPos = (byte)pos, EndPos = (byte)Pos(2, rank), Type = MoveType.Castle });
        }

        /// <summary>Plays a move (of the piece on its start position) and returns how the game stands for the other side.</summary>
        public MoveResultE DoMove(MovePosS movePos)
        {
            int start = movePos.StartPos, end = movePos.EndPos;
            PieceE p = m_pBoard[start];
            PlayerColorE c = IsBlack(p) ? PlayerColorE.Black : PlayerColorE.White;
            bool resetClock = Kind(p) == PieceE.Pawn || m_pBoard[end] != PieceE.None;

            if (Kind(p) == PieceE.King)
            {
                if (c == PlayerColorE.White) m_bWhiteKingSide = m_bWhiteQueenSide = false;
                else m_bBlackKingSide = m_bBlackQueenSide = false;
            }
            foreach (int sq in new[] { start, end })
            {
                if (sq == Pos(7, 0)) m_bWhiteKingSide = false;
                if (sq == Pos(0, 0)) m_bWhiteQueenSide = false;
                if (sq == Pos(7, 7)) m_bBlackKingSide = false;
                if (sq == Pos(0, 7)) m_bBlackQueenSide = false;
            }
            m_iEnPassant = Kind(p) == PieceE.Pawn && Math.Abs(Rank(end) - Rank(start)) == 2 ? Pos(File(start), (Rank(start) + Rank(end)) / 2) : -1;

            ApplyMove(m_pBoard, start, end);
            m_iHalfMoveClock = resetClock ? 0 : m_iHalfMoveClock + 1;
            m_eNextMoveColor = Opp(c);
            return GetResult(m_eNextMoveColor);
        }

        MoveResultE GetResult(PlayerColorE toMove)
        {
            bool check = IsInCheck(m_pBoard, toMove);
            if (EnumMoveList(toMove).Count == 0) return check ? MoveResultE.Mate : MoveResultE.TieNoMove;
            if (m_iHalfMoveClock >= 100) return MoveResultE.FiftyRuleRepeat;
            if (m_pBoard.All(q => q == PieceE.None || Kind(q) == PieceE.King)) return MoveResultE.TieNoMatePossible;
            return check ? MoveResultE.Check : MoveResultE.NoRepeat;
        }

        /// <summary>The move the computer plays for a color: the stand-in does not search and takes the first legal move.
        /// False if the color has no legal move.</summary>
        public bool FindBestMove(SearchEngine.SearchMode searchMode, PlayerColorE ePlayer, out MovePosS movePos,
            out int iPermCount, out int iCacheHit, out int iMaxDepth)
        {
            List<MovePosS> list = EnumMoveList(ePlayer);
            iPermCount = list.Count;
            iCacheHit = 0;
            iMaxDepth = 0;
            movePos = list.FirstOrDefault();
            return list.Count > 0;
        }

        /// <summary>A copy of the board to try a move on.</summary>
        internal ChessBoard CopyBoard()
        {
            ChessBoard copy = (ChessBoard)MemberwiseClone();
            copy.m_pBoard = (PieceE[])m_pBoard.Clone();
            return copy;
        }
    }

    public static class PgnUtil
    {
        /// <summary>The SAN text of a move on the board before it is played (e.g. "Nf3", "exd5", "O-O", "e8=Q"),
        /// with "+" or "#" when bIncludeEnding.</summary>
        public static string GetPGNMoveFromMove(ChessBoard chessBoard, MovePosS movePos, bool bIncludeEnding)
        {
            int start = movePos.StartPos, end = movePos.EndPos;
            PieceE p = chessBoard[start];
            PieceE kind = p & PieceE.PieceMask;
            PlayerColorE c = (p & PieceE.Black) != 0 ? PlayerColorE.Black : PlayerColorE.White;
            int sf = ChessBoard.File(start), ef = ChessBoard.File(end);
            bool capture = chessBoard[end] != PieceE.None || (kind == PieceE.Pawn && sf != ef);
            string text;

            if (kind == PieceE.King && Math.Abs(ef - sf) == 2)
            {
                text = ef > sf ? "O-O" : "O-O-O";
            }
            else
            {
                text = kind == PieceE.Pawn ? "" : "?PNBRQK".Substring((int)kind, 1);
                if (kind == PieceE.Pawn)
                {
                    if (capture) text += Square(start)[0];
                }
                else
                {
                    var rivals = chessBoard.EnumMoveList(c).Where(m => m.EndPos == end && m.StartPos != start && chessBoard[m.StartPos] == p).ToList();
                    if (rivals.Count > 0)
                    {
                        if (rivals.All(m => ChessBoard.File(m.StartPos) != sf)) text += Square(start)[0];
                        else if (rivals.All(m => ChessBoard.Rank(m.StartPos) != ChessBoard.Rank(start))) text += Square(start)[1];
                        else text += Square(start);
                    }
                }
                if (capture) text += "x";
                text += Square(end);
                if (kind == PieceE.Pawn && (ChessBoard.Rank(end) == 0 || ChessBoard.Rank(end) == 7)) text += "=Q";
            }

            if (bIncludeEnding)
            {
                ChessBoard.MoveResultE result = chessBoard.CopyBoard().DoMove(movePos);
                if (result == ChessBoard.MoveResultE.Mate) text += "#";
                else if (result == ChessBoard.MoveResultE.Check) text += "+";
            }
            return text;
        }

        static string Square(int pos)
        {
            return ((char)('a' + ChessBoard.File(pos))).ToString() + (char)('1' + ChessBoard.Rank(pos));
        }
    }
}
