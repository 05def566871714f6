/*
 * Adds a Std extension on Node that fetches its WqStd property through GetProp.
 */
using System.Windows.Forms;

namespace BelsaVo.Dortatix.Wq
{
    public static class WqStdEx
    {
        public static WqStd Std(this Node node) => node.GetProp<WqStd>();
    }
}
