using System.Windows.Forms;

namespace BelsaVo.Wf
{
    /// <summary>
    /// Panel
    /// </summary>
    public class Panel : System.Windows.Forms.Panel
    {
    }
}
