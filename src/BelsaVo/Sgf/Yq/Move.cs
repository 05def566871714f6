/*
 * SetupMove holds a piece, its From and To squares and a captured piece; Combine merges the
 * squares, and ToString prints the piece and both squares.
 */
using System.Linq;

using BelsaVo.Sgf.Yq.Engine;

namespace BelsaVo.Sgf.Yq
{
    public class SetupMove
    {
        public XY From, To;
        public ST St;
        public ST Prisoner;

        public XY Combine { get { return XY.Combine(From, To); } }

        public SetupMove()
        {
        }
        public SetupMove(ST st, XY from, XY to)
        {
            St = st;
            From = from;
            To = to;
        }

        public override string ToString()
        {
            return St + "" + From + ":" + To;
        }
    }
}
