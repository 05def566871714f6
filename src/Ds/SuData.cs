/*
 * Asks the server whether the running product has a newer build and, if so, downloads it, writes
 * it to the temp folder, starts it with the original arguments and exits the current process. The
 * update check can run only once per process: the static So instance carries the queries, and the
 * blocking entry point pumps window messages until a callback ends the wait. A named mutex stops
 * two processes of the same product from upgrading at once. SuDataSetup adds installer and
 * resource downloads, and its Run重定向 must finish before StartDownload, because that reply decides
 * which download route StartDownload takes.
 */
using System;
using BelsaVo;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using ClientSocket;

namespace BelsaVo.Wf.DzSetup
{
    public class SuData: BelsaVo.SuData
    {
        public SuData(PageServiceBase page)
            : base(page)
        {
        }

        #region 更新检测
        /// <summary>
        /// Shared query object for the update check; it is assigned once by 更新检测 and never reset,
        /// so a second check in the same process throws.
        /// </summary>
        static SuData So;
        /// <summary>
        /// Saved command-line arguments that the downloaded update is started with.
        /// </summary>
        static string Args;
        /// <summary>
        /// Kept in a static field, so the created upgrade mutex stays referenced until the process
        /// exits after launching the update.
        /// </summary>
        static System.Threading.Mutex mutex;
        static Action<string> im;
        /// <summary>
        /// Blocking wrapper: it starts the check, then polls every 50 ms and calls DoEvents so
        /// window messages keep being processed while the query is pending. It returns only when
        /// the success callback runs; the failure callback reports the error and ends the process.
        /// </summary>
        static public void 同步更新检测(PageServiceBase page, string args)
        {
            bool is完成 = false;
            Args = args;
            更新检测(page, 
                () =>
                {
                    is完成 = true;
                    if (So != null) So.Close();
                },
                (str) =>
                {
                    if (So != null) So.Close();
                    Gbl.Error(str);
                    Environment.Exit(0);
                }
           );
            // The loop ends either through is完成 being set, or through the process exiting in the
            // failure callback or after an update has been launched.
            while (true)
            {
                if (is完成) return;
                Thread.Sleep(50);
                Application.DoEvents();
            }
        }



        static void 更新检测(PageServiceBase page, Action callback, Action<string> callbackIfFail)
        {
            // So is set on the next line and never cleared, so only the first call in a process
            // gets past this check.
            if (So != null) throw Gbl.Exception();
            So = new SuData(page);
            So.Query更新检测(Gbl.ProductKey, Application.ProductVersion,
                (Pk更新检测 rv) =>
                {
                    // A "没有文件" reply leads straight to the success callback; any other reply type
                    // takes the upgrade path.
                    if (rv.Type == "没有文件")
                    {
                        Gbl.Call(callback);
                    }
                    else
                    {
                        bool is新建 = false;
                        // The name is the product key plus "_Upgrade", so every process of the
                        // same product shares it; when is新建 comes back false another process
                        // already has the name, and this one closes its handle, tells the user and
                        // exits.
                        mutex = new System.Threading.Mutex(false, Gbl.ProductKey + "_Upgrade", out is新建);
                        if (is新建)
                        {
                            下载更新包(callback, callbackIfFail);
                        }
                        else
                        {
                            mutex.Close();
                            MessageBox.Show("更新程序正在运行，请稍候！");
                            Environment.Exit(0);  
                        }
                    }
                },
                callbackIfFail
            );
        }

        /// <summary>
        /// Unzips the received package into &lt;temp&gt;\&lt;ProductKey&gt;.exe (Ds.exe for key
        /// "Ds"), starts it with the saved Args and the temp folder as working directory, then
        /// closes the main form and exits. The success callback is never called here, because
        /// success ends the process.
        /// </summary>
        static void 下载更新包(Action callback, Action<string> callbackIfFail)
        {
            So.请求完成时自动关闭 = true;
            So.Query获取更新包(Gbl.ProductKey, Application.ProductVersion,
                (Pk获取更新包 rv) =>
                {
                    string dir = Path.GetTempPath();
                    string fileName = Path.Combine(dir, Gbl.ProductKey + ".exe");
                    // A write or launch error goes to callbackIfFail with its message and stack
                    // trace, and the return skips the exit below.
                    try
                    {
                        File.WriteAllBytes(fileName, Gbl.UnZip(rv.PacketData));
                        Process.Start(new ProcessStartInfo(fileName, Args) { WorkingDirectory = dir });
                    }
                    catch (Exception ex)
                    {
                        callbackIfFail.Call("更新包写入失败！" + ex.Message + "\r\n" + ex.StackTrace);
                        return;
                    }

                    Gbl.MainForm.Close();
                    Environment.Exit(0);
                },
                 (str) =>
                 {
                     callbackIfFail.Call(str);
                 }
            );
        }
        #endregion
    }



    /// <summary>
    /// Installer-side client that reports progress to an IIntallerDisplayBox and fetches the
    /// installer package and single resources.
    /// </summary>
    public class SuDataSetup : SuData
    {
        IIntallerDisplayBox displayBox;
        /// <summary>
        /// True only while the installer package is downloading; On正在下载资源Async checks it to decide
        /// whether progress messages go to the display.
        /// </summary>
        bool is下载安装文件;

        /// <summary>
        /// Set by Run重定向 when the reply is "OSS方式"; StartDownload then tries aliyunDownload before
        /// the server route.
        /// </summary>
        private bool Is使用Aliyun获取资源 = false;
        AliyunDownload aliyunDownload;

        /// <summary>
        /// Set when the redirect reply is "拒绝访问"; readable once Run重定向 has called back.
        /// </summary>
        public bool Is拒绝访问{ get; private set; }

        public SuDataSetup(IIntallerDisplayBox displayBox)
            : base(displayBox.Page)
        {

            this.displayBox = displayBox;

        }


        /// <summary>
        /// Requests the installer package for displayBox.ProductKey. The callback gets null on a
        /// "没有找到安装文件" reply, and otherwise gets the bytes after the display has been set to length
        /// over length. No failure callback is passed.
        /// </summary>
        public void Run获取安装文件(Action<byte[]> callback)
        {
            is下载安装文件 = true;
            Query获取安装文件(displayBox.ProductKey,
                (Pk获取安装文件 rv) =>
                {
                    if (rv.Type == "没有找到安装文件")
                    {
                        callback.Call(null);
                    }
                    else
                    {
                        displayBox.ShowCopyCount(rv.PacketData.Length, rv.PacketData.Length);
                        // Cleared before the callback, so later progress messages no longer reach
                        // the installer display.
                        is下载安装文件 = false;
                        callback.Call(rv.PacketData);
                    }
                },
                null
            );
        }

        /// <summary>
        /// SysMessage is split on '/' and its two numbers are passed to ShowCopyCount in reverse
        /// order: "300/1200" becomes ShowCopyCount(1200, 300). A message without '/' or with
        /// non-numeric parts makes the index or int.Parse throw.
        /// </summary>
        protected override void On正在下载资源Async(TransferPacket tp)
        {
            Invoker.Async(() =>
            {
                if (is下载安装文件)
                {
                    string[] ss = tp.SysMessage.Split('/');
                    displayBox.ShowCopyCount(int.Parse(ss[1]), int.Parse(ss[0]));
                }
            });
        }

        /// <summary>
        /// Asks the server how to fetch resources for resSize and records the answer. "拒绝访问" sets
        /// Is拒绝访问; "OSS方式" decrypts the endpoint and credentials and builds the OSS downloader; any
        /// other reply closes this connection and stores rv.下载方式 in Reserve_DnsList with the value
        /// 1000. The callback runs in all three cases.
        /// </summary>
        public void Run重定向(int resSize, Action callback)
        {
            Invoker.Wait(() =>
            {
                Query获取资源下载方式(resSize,
                 (Pk获取资源下载方式 rv) =>
                 {
                     if(rv.Type == "拒绝访问")
                     {
                         Is拒绝访问 = true;
                     }
                     else if (rv.Type == "OSS方式")
                     {
                         Is使用Aliyun获取资源 = true;
                         string endpoint = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY_PLACEHOLDER", rv.Endpoint);
                         string accessId = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY_PLACEHOLDER", rv.AccessId);
                         string accessKey = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY_PLACEHOLDER", rv.AccessKey);
                         string token = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY_PLACEHOLDER", rv.Token);
                         aliyunDownload = new AliyunDownload(endpoint, accessId, accessKey, token);
                     }
                     else
                     {
                         this.Close();
                         // Adds the entry or overwrites it, so repeated redirects to the same
                         // route leave a single entry.
                         if (Reserve_DnsList.ContainsKey(rv.下载方式))
                         {
                             Reserve_DnsList[rv.下载方式] = 1000;
                         }
                         else
                         {
                             Reserve_DnsList.Add(rv.下载方式, 1000);
                         }
                     }
                     Gbl.Call(callback);
                 },
                 null);
            });
        }

        /// <summary>
        /// With OSS on, the OSS download runs on a worker, and only its failure falls back to
        /// 获取资源Core, which is the route used directly when OSS is off. After 获取资源Core succeeds, a
        /// text resource is downloaded again through DownloadResList, and if that fails the local
        /// Res8 file for rk.RID is deleted before callbackIfFail runs; a non-text resource succeeds
        /// at once.
        /// </summary>
        public void StartDownload(ResKey rk, Action callbackIfSuccess, Action callbackIfFail)
        {
            if (Is使用Aliyun获取资源)
            {
                Invoker.RunWorker(() =>
                {
                    aliyunDownload.StartDownload(rk, callbackIfSuccess, 
                        (str) =>
                        {
                            获取资源Core(rk,delegate
                            {
                                if (rk.Is文本资源)
                                {
                                    DownloadResList list = new DownloadResList();
                                    list.AddItem_考虑内嵌的资源(rk);
                                    list.StartDownload(Page, callbackIfSuccess, () =>
                                    {
                                        if (Res8.IsExists(rk.RID))
                                        {
                                            // Deletion errors are swallowed so that the failure
                                            // callback still runs.
                                            try{ File.Delete(Res8.GetPath(rk.RID));}catch{}
                                        }
                                        Gbl.Call(callbackIfFail);
                                    }); 
                                }
                                else
                                {
                                    Gbl.Call(callbackIfSuccess);
                                }
                            }, str1 => Gbl.Call(callbackIfFail));
                        });
                });
            }
            else
            {
                Invoker.Wait(() =>
                {
                    获取资源Core(rk, delegate
                    {
                        if (rk.Is文本资源)
                        {
                            DownloadResList list = new DownloadResList();
                            list.AddItem_考虑内嵌的资源(rk);
                            list.StartDownload(Page, callbackIfSuccess, () =>
                            {
                                if (Res8.IsExists(rk.RID))
                                {
                                    try { File.Delete(Res8.GetPath(rk.RID)); }
                                    catch { }
                                }
                                Gbl.Call(callbackIfFail);
                            });
                        }
                        else
                        {
                            Gbl.Call(callbackIfSuccess);
                        }
                    }, str => Gbl.Call(callbackIfFail));
                });
            }
        }

    }



}
