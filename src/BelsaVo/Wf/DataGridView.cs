/*
 * Adds no members to the grid and hides it from the designer toolbox.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace BelsaVo.Wf
{
    [ToolboxItem(false)]
    public class DataGridView : System.Windows.Forms.DataGridView
    {
    }
}
