namespace BelsaVo.Sgf.Wq
{
	/// <summary>
	/// A plain placement with a point and a state. Its text is the state followed by the point.
	/// </summary>
	public class SetupMove
	{
		/// <summary>
		/// 走子的位置。
		/// </summary>
		public XY Xy;

		/// <summary>
		/// 走子的类型。
		/// </summary>
		public ST St;

		/// <summary>
		/// 走错子而改正的棋子原始状态。
		/// </summary>
		public ST OrgSt;

		public SetupMove() { }
		public SetupMove(XY xy, ST st)
		{
			Xy = xy;
			St = st;
		}
		public override string ToString()
		{
			return St.ToString() + Xy.ToString();
		}
	}
}
