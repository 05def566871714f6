/*
 * Adds two constructors that pass straight through to the base timer.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace BelsaVo.Wf
{
    /// <summary>
    /// Timer
    /// </summary>
    public class Timer : System.Windows.Forms.Timer
    {
        public Timer()
        { }
        public Timer(IContainer cont)
            : base(cont)
        { }
    }
}
