/*
 * Adds two constructors that pass straight through to the base tooltip.
 */
using BelsaVo;
using System.ComponentModel;

namespace BelsaVo.Wf
{
    /// <summary>
    /// ToolTip
    /// </summary>
    public class ToolTip : System.Windows.Forms.ToolTip
    {
        public ToolTip()
        {

        }
        public ToolTip(IContainer cont)
            : base(cont)
        {

        }
    }
}
