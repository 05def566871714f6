/*
 * UI contract that adds read-only stones and a SeqMngW to ISgfSolutionUi.
 */
using BelsaVo.Svg.Wq;

namespace BelsaVo.Sgf.Wq
{
    public interface IWpSolutionUi : ISgfSolutionUi
    {
        BoardElm.StoneElm Stones { get; }

        SeqMngW Mng { get; }
    }
}
