/*
 * Runs a blocking update check at startup. It asks the server whether a newer package exists for
 * Def.ProductKey and the current version. If one does, it downloads the package, writes it as an
 * executable in the temp folder, starts it with the stored arguments and ends this process. A
 * named mutex keeps two update runs from overlapping, and failures passed to the fail callback end
 * the process after showing the error.
 */
using System;
using System.IO;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using BelsaVo;
using BelsaVo.Svg;
using BelsaVo.Wf;

namespace BelsaVo.Svg.Ds
{
	/// <summary>
	/// Page所发出的请求都是异步的，比如Query获取资源，要注意OutOfRange问题，以及对话框未关闭问题。
	/// </summary>
	public class SuData_Wj : BelsaVo.Wj.SuData
    {
        static SuData So;
        #region 更新检测

        static string Args;
        static Mutex mutex;

        /// <summary>
        /// Waits by polling is完成 every 50 ms while pumping window messages with
        /// Application.DoEvents. It returns only when no update is found, because the update and
        /// failure paths exit the process instead.
        /// </summary>
        public static void 同步更新检测(PageMngBase page, string args)
        {
            bool is完成 = false;
            Gbl.Assert(page != null);

            Args = args;
            更新检测(page,
                () => { is完成 = true; if (So != null) So.Close(); },
                (str) => { if (So != null) So.Close(); Gbl.Error(str); Environment.Exit(0); }
            );

            while (true)
            {
                if (is完成)
                    return;
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();
            }
        }


        private static void 更新检测(PageMngBase page, Action callback, Action<string> callbackIfFail)
        {
            // So is not cleared after completion here, so a second call in the same process
            // reaches this throw.
            if (So != null)
                throw Gbl.Exception();

            So = new SuData(page);
            So.Query更新检测(Def.ProductKey, Application.ProductVersion, (SuData.Pk更新检测 rv) =>
            {
                if (rv.Type == "没有文件")
                {
                    Gbl.Call(callback);
                    return;
                }

                bool created = false;
                // If the mutex name already exists, another process is running the update, so this
                // one shows a notice and exits. The mutex is kept in a static field so its handle
                // stays open until exit.
                mutex = new Mutex(false, Def.ProductKey + "_Upgrade", out created);

                if (created)
                {
                    下载更新包(callbackIfFail);
                }
                else
                {
                    mutex.Close();
                    MessageBox.Show("更新程序正在运行，请稍候！");
                    Environment.Exit(0);
                }

            }, callbackIfFail);
        }

        private static void 下载更新包(Action<string> callbackIfFail)
        {
            So.请求完成时自动关闭 = true;
            So.Query获取更新包(Def.ProductKey, Application.ProductVersion, (SuData.Pk获取更新包 rv) =>
            {
                var tempPath = Path.GetTempPath();
                var file = Path.Combine(tempPath, Def.ProductKey + ".exe");
                try
                {
                    File.WriteAllBytes(file, Gbl.UnZip(rv.PacketData));
                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(file, Args);
                    psi.WorkingDirectory = tempPath;
                    System.Diagnostics.Process.Start(psi);

                }
                catch (Exception ex)
                {
                    // A write or start failure reports the message and stack trace and returns
                    // without closing the main form.
                    BelsaVo.Wj.ClientSocket.Gbl.Call(callbackIfFail, "更新包写入失败！" + ex.Message + "\r\n" + ex.StackTrace);
                    return;
                }
                Mts.MainForm.Close();
                Environment.Exit(0);
            },
            (str) => { BelsaVo.Wj.ClientSocket.Gbl.Call(callbackIfFail, str); });
        }
        #endregion

        public SuData_Wj(PageMngBase page)
            : base(page)
        {
        }
    }
}
