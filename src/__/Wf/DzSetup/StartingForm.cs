/*
 * Creating the handle in the constructor runs global setup and a synchronous update check with the
 * startup args. Progress messages go to the console, and errors appear in a message box.
 */
using System;
using System.Windows.Forms;

namespace BelsaVo.Wf.DzSetup
{
    public partial class StartingForm : Form, IDisplayBox
    {
        string args;

        public StartingForm(string args)
        {
            this.args = args;
            CreateHandle();
        }

        protected override void CreateHandle()
        {
            base.CreateHandle();
            Gbl.Initialise(this, Page);
            SuData.同步更新检测(Page, args);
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
            MessageBox.Show(msg);
        }
    }
}
