/*
 * Records one piece move: the piece, its from and to points, and any captured piece. ToString
 * appends the capture only when Prisoner is a stone.
 */
namespace BelsaVo.Sgf.Xq
{
    public class SetupMove
    {
        #region Property
        public XY Combine { get { return XY.Combine(From, To); } }
        public XY From, To;
        public ST St, Prisoner;
        public bool HasPrisoner { get { return Prisoner.IsStone; } }
        #endregion

        #region Constructor
        public SetupMove() { }
        /// <summary>
        /// Marks no capture by setting Prisoner to 空; PlayMove later records a capture.
        /// </summary>
        public SetupMove(ST st, XY from, XY to)
        {
            this.St = st;
            this.From = from;
            this.To = to;
            this.Prisoner = ST.空;
        }
        #endregion

        #region Override
        public override string ToString()
        {
            return St.ToString() + From.ToString() + ":" + To.ToString() + (!HasPrisoner ? null : "(吃子:" + Prisoner.ToString() + ")");
        }
        #endregion
    }
}
