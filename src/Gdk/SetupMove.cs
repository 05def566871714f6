/*
 * Pairs a point Xy with a stone value St and a second value OrgSt; ToString writes the stone text
 * followed by the point text.
 */
namespace BelsaVo.Dortatix.Wq
{
    /// <summary>Setup走法.</summary>
    public class SetupMove
    {
        public XY Xy;
        public ST St;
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
