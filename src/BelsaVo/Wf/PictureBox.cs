/*
 * Adds no members to the picture box.
 */
using System.Windows.Forms;

namespace BelsaVo.Wf
{
    public class PictureBox : System.Windows.Forms.PictureBox
    {
    }
}
