/*
 * SetupMove holds a move's piece, source and target squares, and captured piece. Move adds the
 * move type and the classical notation text. BoardBase fills these fields when it creates, plays
 * or parses moves.
 */
namespace BelsaVo.Dortatix.Xq
{
    /// <summary>象棋着手的基本数据</summary>
    public class SetupMove
    {
        /// <summary>着手：起始位置</summary>
        public XY From;
        /// <summary>着手：至去的位置</summary>
        public XY To;
        /// <summary>着手：要移动的棋子</summary>
        public ST St;
        /// <summary>着手：要移的子要吃掉盘中的什么棋子，用在被吃棋子数据记录，石头类型亦可</summary>
        public ST Prisoner;

        /// <summary>综合的点位坐标</summary>
        public XY Combine { get { return XY.Combine(From, To); } }
        /// <summary>是否有被移动子去吃掉盘中的棋子</summary>
        public bool HasPrisoner { get { return Prisoner.IsStone; } }

        public SetupMove()
        { }
        /// <summary>
        /// The three-argument constructors set Prisoner to ST.空; the parameterless ones leave it at
        /// its default value.
        /// </summary>
        public SetupMove(ST st, XY from, XY to)
        {
            St = st;
            From = from;
            To = to;
            Prisoner = ST.空;
        }

        public override string ToString()
        {
            // When HasPrisoner is false, the appended value is null, which string concatenation
            // treats as empty.
            return St.ToString() + From.ToString() + ":" + To.ToString()
                + (HasPrisoner ? "(吃子:" + Prisoner.ToString() + ")" : null);
        }
    }

    /// <summary>象棋着手，带着手类型和经典读法</summary>
    public class Move : SetupMove
    {
        /// <summary>着手类型，用来输出象棋语言</summary>
        public MoveType Type;
        /// <summary>象棋语言</summary>
        public string 经典读法;

        public Move()
        { }
        public Move(ST st, XY from, XY to)
            : base(st, from, to)
        {
            From = from;
            To = to;
            St = st;
        }
        /// <summary>
        /// Does not chain to the three-argument base constructor; it sets Prisoner from the
        /// argument instead.
        /// </summary>
        public Move(ST st, XY from, XY to, ST prisoner)
        {
            From = from;
            To = to;
            St = st;
            Prisoner = prisoner;
        }

        /// <summary>
        /// A short form built from St.Char and the two squares, without Prisoner or Type.
        /// </summary>
        public string StdString { get { return St.Char.ToString() + From.ToString() + ":" + To.ToString(); } }

        public override string ToString()
        {
            // The (Type) prefix appears only for types other than 正常.
            return (Type == MoveType.正常 ? null : "(" + Type.ToString() + ")") + base.ToString();
        }
    }
}
