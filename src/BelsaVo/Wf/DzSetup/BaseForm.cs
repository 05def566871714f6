/*
 * A Form base that takes the running executable's icon, activates itself after loading, and
 * satisfies IDisplayBox by writing each message to the console.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BelsaVo.Wf.DzSetup
{
    // 实质为Form
    public class BaseForm : Form, IDisplayBox
    {
        public BaseForm()
        {
            
            this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs after base.OnLoad, so Load handlers finish before the window is brought to the
            // front.
            this.Activate();
        }

       public void Display(string msg)
        {
            Console.WriteLine(msg);
        }

       public void DisplayOK(string lastMsg)
       {
           Console.WriteLine(lastMsg);
       }

       public void DisplayError(string msg)
       {
           Console.WriteLine(msg);
       }
    }
}
