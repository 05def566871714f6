/*
 * Decides whether an installed product counts as a trial by checking for an Authentication element
 * in a Config.xml under the company path, then launches either the activation flow or the
 * product's executable. The trial check calls Get状态 before reading Is已安装, and 运行软件 depends on that
 * result to pick its branch.
 */
using System.IO;

namespace BelsaVo.Wf.Ds
{
    public class ProductHelper_Wj : ProductHelper
    {
        public override bool Is试用版
        {
            get
            {
                Get状态();
                if (Is已安装)
                {
                    string configxml = Ad.CompanyPath + "\\" + ProductName + "\\Config.xml";
                    if (File.Exists(configxml))
                    {
                        try
                        {
                            PkElm pkElm = PkElm.Load(configxml);
                            PkElm pkElm2 = pkElm["Authentication"];
                            // Only the presence of ProductCode and RegistedCode is checked, not
                            // their values, so any missing element or attribute means trial.
                            if (pkElm2 == null || !pkElm2.HasAttr("ProductCode") || !pkElm2.HasAttr("RegistedCode")) return true;
                            return false;
                        }
                        catch { }
                    }
                }
                // Reached when not installed, when Config.xml is absent, or when loading or
                // reading it throws, so every failure path reports trial.
                return true;
            }
        }

        public ProductHelper_Wj(IProductElm productElm) : base(productElm)
        {
        }

        public ProductHelper_Wj(string productKey) : base(productKey)
        {
        }

        public override void 运行软件()
        {
            if (Is试用版)
            {
                productElm.Run激活();
            }
            else
            {
                try
                {
                    string path = Path.Combine(this.默认安装路径, ProductKey + ".exe");
                    System.Diagnostics.Process.Start(path);
                    // Waits half a second after starting the process before minimising the main
                    // form; a failed start is swallowed and the form stays as it was.
                    System.Threading.Thread.Sleep(500);
                    Mts.MainForm.WindowState = System.Windows.Forms.FormWindowState.Minimized;
                }
                catch { }
            }
        }

        /// <summary>
        /// Performs the same launch as the non-trial branch of 运行软件 but skips the trial check
        /// entirely.
        /// </summary>
        public void 直接运行软件()
        {
            try
            {
                string path = Path.Combine(this.默认安装路径, ProductKey + ".exe");
                System.Diagnostics.Process.Start(path);
                System.Threading.Thread.Sleep(500);
                Mts.MainForm.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            }
            catch { }
        }
    }
}
