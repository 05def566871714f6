using System.Windows.Forms;

namespace BelsaVo.Wf
{
    /// <summary>
    /// UserControl
    /// </summary>
    public class UserControl : System.Windows.Forms.UserControl
    {
    }
}
