using System;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using BelsaVo;

namespace BelsaVo.Wf.DzSetup
{
    static class Program
    {
        /// <summary>
        /// Parsed Product.xml list; its children are matched by NodeName for Upgrade and Setup.
        /// </summary>
        public static PkElm ProductElm;

        // 这个变量对于带CD的版本用的。
        public static bool Is光盘安装 = false;

        /// <summary>
        /// Instance mutex, held in a static field so it stays referenced for the life of the
        /// process.
        /// </summary>
        static System.Threading.Mutex mutex = null; 
        [STAThread]
        static void Main(params string[] args)
        {

            // Must be set before Run检查是否有其他Ds正在运行, which builds the mutex name from it.
            Gbl.ProductKey = "Ds";
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Registered before anything needs Aliyun.OSS, which is loaded from an embedded
            // resource by the handler below.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // A null stream means the list is not embedded, and the program stops after telling
            // the user.
            var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("BelsaVo.Wf.DzSetup.Product.xml");
            if (stream == null)
            {
                MessageBox.Show("获取配置文件失败！");
                return;
            }
            ProductElm = PkElm.FromStream(stream);
            String exePath = Application.ExecutablePath;
            Run检查是否有其他Ds正在运行(exePath);


            // 是原装版本运行，就一定安装。      双击
            if (args.Length == 0)
            {
                // Case-insensitive comparison, so a run from the install location counts as
                // installed whatever the letter case of the path.
                if (exePath.Equals(Installer_Ds.安装路径, StringComparison.CurrentCultureIgnoreCase))
                {
                    StartingForm frm = new StartingForm(GetArgs(args));
                    Application.Run(new ProductForm());
                }
                else
                {
                    Installer_Ds.StartInstaller(null);
                }
            }

            // 这个程序本身的卸载。     卸载
            else if (args[0] == "Uninstall")
            {
                Application.Run(new UninstallForm());
            }

            // 升级
            else if(args[0] == "Upgrade")
            {
                if (File.Exists(Installer_Ds.安装路径))
                {
                    StartingForm frm = new StartingForm(GetArgs(args));
                    // args[1] is required, so "Upgrade" alone throws an IndexOutOfRangeException.
                    string productKey = args[1];
                    // An unknown product key falls back to the product window.
                    var elm = ProductElm.FirstOrDefault(e => e.NodeName == productKey);
                    if (elm == null)
                    {
                        Application.Run(new ProductForm());
                    }
                    else
                    {
                        Application.Run(new UpgradeForm(productKey, elm.Key));
                    }
                }
                else
                {
                    Installer_Ds.StartInstaller(GetArgs(args));
                }
            }

            else if (args[0] == "Setup")
            {
                string setupFileName = args[1];
                FileInfo file = new FileInfo(setupFileName);
                // Removes the extension and upper-cases the name: "dsSetup.exe" gives "DSSETUP",
                // which matches a node named "Ds" because NodeName plus "SETUP" is compared in
                // upper case.
                var fileName = file.Name.Replace(file.Extension, "").ToUpper();
                var elm = ProductElm.FirstOrDefault(e => fileName == e.NodeName.ToUpper() + "SETUP");
                if (elm == null)
                {
                    if (exePath.Equals(Installer_Ds.安装路径, StringComparison.CurrentCultureIgnoreCase))
                    {
                        StartingForm frm = new StartingForm(GetArgs(args));
                        Application.Run(new ProductForm());
                    }
                    else
                    {
                        Installer_Ds.StartInstaller(null);
                    }
                }
                else    
                {
                    string productKey = elm.NodeName;
                    // A <key>.data file next to the setup file marks a disc install, and that
                    // folder is passed on as the source.
                    string dataFileName = Path.Combine(file.Directory.FullName, productKey + ".data");
                    // 光盘安装，
                    if (File.Exists(dataFileName))
                    {
                        Is光盘安装 = true;
                        Application.Run(new SetupForm(productKey, elm.Key, file.Directory.FullName));
                    }
                    else
                    {
                        // Without a local data file, the product is installed from the installed
                        // copy; any other copy starts the installer with the same arguments.
                        if (exePath.Equals(Installer_Ds.安装路径, StringComparison.CurrentCultureIgnoreCase))
                        {
                            StartingForm frm = new StartingForm(GetArgs(args));
                            Application.Run(new SetupForm(productKey, elm.Key, null));
                        }
                        else
                        {
                            Installer_Ds.StartInstaller(GetArgs(args));
                        }
                    }
                }
            }
            else
            {
                throw new Exception("参数异常");
            }
        }
        /// <summary>
        /// Names the mutex from the product key and the hash of the executable path, so copies at
        /// different paths do not block each other. If the name already exists it waits 500 ms and
        /// tries once more; a second miss shows a message and exits.
        /// </summary>
        static void Run检查是否有其他Ds正在运行(String exePath)
        {
            bool is新建的 = false;
	        uint hash = (uint)exePath.GetHashCode();
	        string mainMapKey = Gbl.ProductKey + "_Main_" + hash;
	        mutex = new System.Threading.Mutex(false, mainMapKey, out is新建的);
	        if (!is新建的)
	        {
		        mutex.Close();
		        System.Threading.Thread.Sleep(500);
		        mutex = new System.Threading.Mutex(false, mainMapKey, out is新建的);
		        if (!is新建的)
		        {
			        mutex.Close();
		        }
	        }
	        if (!is新建的)
	        {
		        MessageBox.Show("程序正在运行，请等待另一个程序完成。");
		        Environment.Exit(0);
	        }
        }


        /// <summary>
        /// Appends a timestamped message with the stack trace, or the object's text, to DsError.txt
        /// in the temp folder, then asks the application to exit.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            string msg = "[" + DateTime.Now.ToString() + "]";
            if (ex != null)
            {
                msg += ex.Message + "\r\n"
                    + ex.StackTrace;
            }
            else
            {
                msg += e.ExceptionObject == null ? "未知异常" : e.ExceptionObject.ToString();
            }
            msg += "\r\n";
            File.AppendAllText(Path.GetTempPath() + "\\DsError.txt", msg);
            Application.Exit();
        }

        /// <summary>
        /// Resolves only Aliyun.OSS, from bytes of the embedded Resources copy; framework, mscorlib
        /// and .resources requests return null at once and are left to normal probing.
        /// </summary>
        static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string str = args.Name.Split(',')[0];
            if (str.StartsWith("System.") || str.StartsWith("mscorlib.") || str.EndsWith(".resources"))
            {
                return null;
            }

            if (str == "Aliyun.OSS")
            {
                var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("BelsaVo.Wf.DzSetup.Resources.Aliyun.OSS.dll");
                if (stream == null)
                    return null;
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                return System.Reflection.Assembly.Load(data);
            }
            return null;
        }

        /// <summary>
        /// Joins the arguments with single spaces: {"Setup", "a.exe"} gives "Setup a.exe"; null or
        /// empty input gives null.
        /// </summary>
        static string GetArgs(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            string s = null;
            foreach (string arg in args)
                s = s + arg + " ";
            return s.Trim();
        }
    }
}
