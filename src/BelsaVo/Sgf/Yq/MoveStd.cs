/*
 * A chess move built on SetupMove that adds move-type flags, the resulting state and PGN text.
 */
using BelsaVo.Sgf.Yq.Engine;

namespace BelsaVo.Sgf.Yq
{
    /// <summary>国际象棋的一着：棋子、起止位置、被吃的子、着法类型、走后的局势与 PGN 文本。</summary>
    public class Move : SetupMove
    {
        public MoveType Type;
        public MoveResultType Result;
        public string PgnText;

        public Move(ST st, XY from, XY to) : base(st, from, to)
        {
        }

        /// <summary>
        /// Only the bits under MoveTypeMask are compared, so other flags in Type do not affect this
        /// test.
        /// </summary>
        public bool Is吃过路兵 { get { return (Type & MoveType.MoveTypeMask) == MoveType.EnPassant; } }

        /// <summary>吃过路兵时被吃的兵所在位置：与起点同一横线、与终点同一竖线。</summary>
        public XY 吃过路兵位置 { get { return new XY(To.x, From.y); } }
    }
}
