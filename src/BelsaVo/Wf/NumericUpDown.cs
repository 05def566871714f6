/*
 * Holding a spin arrow steps by 5 increments from the start, through an acceleration that begins
 * at 0 seconds.
 */
using System.Windows.Forms;
using BelsaVo;
namespace BelsaVo.Wf
{
    /// <summary>
    /// NumericUpDown
    /// </summary>
    public class NumericUpDown : System.Windows.Forms.NumericUpDown
    {
        public NumericUpDown()
        {
            this.Accelerations.Add(new System.Windows.Forms.NumericUpDownAcceleration(0, 5));
        }
    }
}
