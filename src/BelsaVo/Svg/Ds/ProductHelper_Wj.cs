/*
 * Decides whether a product counts as a trial and launches it on that basis. Is试用版 reports a trial
 * when the product is not installed, or when Config.xml under Ad.CompanyPath and the product name
 * cannot be read or lacks ProductCode or RegistedCode on its Authentication element. 运行软件 uses
 * that answer to start activation or run the executable; 直接运行软件 runs it without the check.
 */
using BelsaVo.Svg;
using BelsaVo.Wf;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BelsaVo.Svg.Ds
{
	public class ProductHelper_Wj : ProductHelper
	{
		public ProductHelper_Wj(IProductElm productElm)
			: base(productElm)
		{
		}

		public ProductHelper_Wj(string productKey)
			: base(productKey)
		{
		}

		/// <summary>
		/// Any exception while loading or reading Config.xml is swallowed and falls through to the
		/// final return, so an unreadable file counts as a trial.
		/// </summary>
		public override bool Is试用版
		{
			get
			{
				Get状态();
				if (Is已安装==false)
					return true;
				string configFile = Path.Combine(Ad.CompanyPath, ProductName, "Config.xml");
				if (File.Exists(configFile))
				{
					try
					{
						PkElm initData = PkElm.Load(configFile);
						PkElm authData = initData["Authentication"];
						return authData == null || authData.HasAttr("ProductCode") == false || authData.HasAttr("RegistedCode") == false;
					}catch
					{
					}
				}
				return true;
			}
		}

        /// <summary>
        /// 根据状态，运行相应的动作
        /// </summary>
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
                    // The executable is looked for in 默认安装路径 under ProductKey's name. The main
                    // form is minimized half a second after start, and a missing file or start
                    // failure is silently ignored.
                    var exeFile = Path.Combine(默认安装路径, ProductKey + ".exe");
                    Process.Start(exeFile);
                    System.Threading.Thread.Sleep(500);
                    Mts.MainForm.WindowState = FormWindowState.Minimized;
                }
                catch
                {
                }
            }
        }

        public void 直接运行软件()
        {
            try
            {
                var exeFile = Path.Combine(默认安装路径, ProductKey + ".exe");
                Process.Start(exeFile);
                System.Threading.Thread.Sleep(500);
                Mts.MainForm.WindowState = FormWindowState.Minimized;
            }
            catch
            {
            }
        }
    }
}
