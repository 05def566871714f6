/*
 * Adds no members to the rich text box.
 */
using System.Windows.Forms;
using BelsaVo;

namespace BelsaVo.Wf
{
    public class RichTextBox : System.Windows.Forms.RichTextBox
    {
    }
}
