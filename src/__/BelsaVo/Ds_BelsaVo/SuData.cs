/*
 * Extends BelsaVo.Net.SuData with three jobs: a blocking update check at startup, fetching an
 * installer package, and downloading resources either from Aliyun OSS or through the server.
 * 同步更新检测 pumps Windows messages until the asynchronous check finishes or the process exits, and a
 * named mutex stops a second updater from proceeding. Run重定向 chooses between OSS and server mode,
 * which StartDownload then follows. For SGF, YML and SVG resources, the nested DownloadItem walks
 * referenced resources depth first, fetches the missing leaves in batches, and then writes text
 * contents children-first.
 */
using Aliyun.OSS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaVo.Wf.Ds
{
    public class SuData : BelsaVo.Net.SuData,ISuData
    {
        #region 同步更新检测

        /// <summary>
        /// This is a static single instance for the update check; 更新检测 throws if it is already set,
        /// so the check can run only once per process.
        /// </summary>
        private static SuData So;
        private static string Args;
        private static Mutex mutex;
        /// <summary>
        /// 此过程不能在主线程启动，否则提示窗口有问题。
        /// </summary>
        public static void 同步更新检测(PageMngBase page,string args,Action showWaiting)
        {
            bool is完成 = false;
            Gbl.Assert(page != null);
            Args = args;
            // The success callback sets the flag the loop below polls, while the failure callback
            // shows the error and exits the process.
            更新检测(page, delegate { is完成 = true; So?.Close(); }, delegate (string str)
              {
                  So?.Close();
                  Gbl.Error(str);
                  Environment.Exit(0);
              }, showWaiting);
            // Polls every 50 ms while pumping Windows messages so the UI keeps responding; there
            // is no timeout, so only is完成 or a process exit ends the wait.
            while (true)
            {
                if (is完成) return;
                System.Threading.Thread.Sleep(50);
                System.Windows.Forms.Application.DoEvents();
            }
        }
        private static void 更新检测(PageMngBase page, Action callback, Action<string> callbackIfFail, Action showWaiting)
        {
            if (So != null) throw Gbl.Exception();
            So = new SuData(page);
            So.Query更新检测(Def.ProductKey, System.Windows.Forms.Application.ProductVersion, (Pk更新检测 rv) =>
            {
                if (rv.Type == "没有文件")//服务器上没有文件，说明服务器文件被破坏，所以不需要更新了
                {
                    Gbl.Call(callback);
                    return;
                }
                //check if exist mutex
                bool isExist;
                // The out value is the createdNew flag: true means this process created the mutex
                // and may fetch the update, false means another process already holds the name.
                // Storing it in a static field keeps it reachable.
                mutex = new Mutex(false, Def.ProductKey + "_Upgrade", out isExist);
                if (isExist)
                {
                    showWaiting?.Invoke();
                    So.请求完成时自动关闭 = true;
                    So.Query获取更新包(Def.ProductKey, System.Windows.Forms.Application.ProductVersion, (Pk获取更新包 packet) =>
                    {
                        var folder = Path.GetTempPath();
                        var path = Path.Combine(folder, Def.ProductKey + ".exe");
                        try
                        {
                            // The package is unzipped and written to the temp folder as
                            // ProductKey.exe, then started there with the saved arguments. After
                            // that the main form closes and the process exits.
                            File.WriteAllBytes(path, Gbl.UnZip(packet.PacketData));
                            var psi = new System.Diagnostics.ProcessStartInfo(path, Args);
                            psi.WorkingDirectory = folder;
                            System.Diagnostics.Process.Start(psi);
                        }
                        catch (Exception ex)
                        {
                            Gbl.Call(callbackIfFail, "更新包写入失败！" + ex.Message + "\r\n" + ex.StackTrace);
                            return;
                        }
                        Mts.MainForm.Close();
                        Environment.Exit(0);
                    }, (string str) =>
                    {
                        Gbl.Call(callbackIfFail, str);
                    });
                }
                else
                {
                    mutex.Close();
                    System.Windows.Forms.MessageBox.Show("更新程序正在运行，请稍候！");
                    Environment.Exit(0);
                }
            }, callbackIfFail);
        }

        #endregion

        /// <summary>
        /// Set by Run重定向 when the server refuses access; StartDownload does not read it.
        /// </summary>
        public bool Is拒绝访问 { get; set; }

        /// <summary>
        /// Set once Run重定向 receives OSS details, and switches StartDownload to aliyunDownload.
        /// </summary>
        private bool Is使用Aliyun获取资源 = false;
        private AliyunDownload aliyunDownload = null;

        private const int 每次下载字节数 = 500000;

        public SuData(PageMngBase page) : base(page)
        {
        }

        /// <summary>
        /// 当安装文件下载进度发生更新时。ISuData接口使用。
        /// </summary>
        public Action<int, int> 安装文件下载进度;
        /// <summary>
        /// 当资源下载进度发生更新时。ISuData接口使用
        /// </summary>
        public Action<int> 资源下载进度;

        /// <summary>
        /// Routes server progress: while true, messages go to 安装文件下载进度, otherwise to 资源下载进度.
        /// </summary>
        private bool Is下载安装文件 = false;
        /// <summary>
        /// 【ISuData】
        /// </summary>
        public void Run获取安装文件(string productKey, Action<byte[]> callback, Action<string> callbackIfFail)
        {
            Is下载安装文件 = true;
            Query获取安装文件(productKey, delegate (Pk获取安装文件 rv)
              {
                  Is下载安装文件 = false;
                  if (rv.Type == "没有找到安装文件")
                  {
                      // A missing installer is reported by passing null to callback rather than
                      // through callbackIfFail.
                      Gbl.Call(callback, null);
                  }
                  else Gbl.Call(callback, rv.PacketData);
              }, callbackIfFail);
        }


        /// <summary>
        /// 下载进度。
        /// </summary>
        /// <param name="tp"></param>
        public override void On正在下载资源Async(BelsaVo.Net.TransferPacket tp)
        {
            Mts.Invoke(() =>
            {
                // SysMessage is parsed as two numbers split on '/'. For example, "5000/1200" gives
                // total 5000 and current 1200, and resource progress receives only the first.
                var sm = tp.SysMessage.Split('/');
                int total = int.Parse(sm[0]);
                int current = int.Parse(sm[1]);
                if(Is下载安装文件) 安装文件下载进度?.Invoke(total, current);
                else 资源下载进度?.Invoke(total);
            });
        }

        /// <summary>
        /// Forwards byte counts from the OSS downloader to 资源下载进度 through Mts.Invoke.
        /// </summary>
        private void aliyunDownload_ReceiveData(int count)
        {
            Mts.Invoke(() =>
            {
                资源下载进度?.Invoke(count);
            });
        }

        /// <summary>
        /// 【ISuData】
        /// </summary>
        public void Run重定向(int resSize, Action callback, Action<string> callbackIfFail)
        {
            Query获取资源下载方式(resSize, delegate (Pk获取资源下载方式 rv)
            {
                if (rv.Type == "拒绝访问")
                {
                    this.Is拒绝访问 = true;
                }
                else if(rv.Type == "OSS方式")
                {
                    Is使用Aliyun获取资源 = true;
                    string endpoint = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY", rv.Endpoint);
                    string accessKeyId = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY", rv.AccessId);
                    string accessKeySecret = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY", rv.AccessKey);
                    string token = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY", rv.Token);
                    aliyunDownload = new AliyunDownload(endpoint, accessKeyId, accessKeySecret, token);
                    aliyunDownload.ReceiveData += new Action<int>(aliyunDownload_ReceiveData);
                }
                else
                {
                    // Any other reply names a server download route, which is stored in
                    // Reserve_DnsList with the value 1000 and replaces any existing entry.
                    if (Reserve_DnsList.ContainsKey(rv.下载方式)) Reserve_DnsList[rv.下载方式] = 1000;
                    else Reserve_DnsList.Add(rv.下载方式, 1000);
                }
                Gbl.Call(callback);
            }, callbackIfFail);
        }

        /// <summary>
        /// 【ISuData】
        /// </summary>
        public void StartDownload(string rid, Action callbackIfSuccess, Action<string> callbackIfFail)
        {
            // Existing resources report their size and succeed at once. In OSS mode, an OSS
            // failure falls back to Run, which fetches through the server.
            Res8 res8 = (Res8)rid;
            if (res8.IsExist)
            {
                资源下载进度?.Invoke(res8.Bytes);
                Gbl.Call(callbackIfSuccess);
            }
            else if(Is使用Aliyun获取资源)
            {
                aliyunDownload.StartDownload(res8, callbackIfSuccess, callbackIfFail: (str)=> Run());
            }
            else
            {
                Run();
            }

            // Declared async void, so exceptions are caught inside and passed to callbackIfFail,
            // and callers cannot await it. IsExist is checked again because the file may exist by
            // the time this runs.
            async void Run()
            {
                try
                {
                if (res8.IsExist)
                {
                    Mts.InvokeIfRequired(() => 资源下载进度?.Invoke(res8.Bytes));
                    callbackIfSuccess();
                    return;
                }
                // Container formats go through DownloadItem so their referenced resources come
                // too; any other type is one request written as text or bytes according to Is文本.
                if (res8.IsSgf || res8.IsYml || res8.IsSvg)
                {
                    await new DownloadItem(this, res8).RunRid();
                    资源下载进度?.Invoke(res8.Bytes);
                    callbackIfSuccess();
                }
                else
                {
                    Pk获取资源Ht rv = await this.Query获取资源Ht(rid);
                    if (res8.Is文本) res8.WriteText(rv.文本内容);
                    else res8.WriteBytes(rv.字节内容);
                    资源下载进度?.Invoke(res8.Bytes);
                    callbackIfSuccess();
                }
                }
                catch (Exception ex)
                {
                    Gbl.Call(callbackIfFail, ex.Message);
                }
            }

        }

        /// <summary>
        /// Represents one node in a tree of resources: 文本内容 holds the node's fetched text and
        /// Embeds the resources it references. Text is written only after all leaf bytes are
        /// downloaded.
        /// </summary>
        class DownloadItem
        {
            Res8 _Rid;
            public Res8 Rid => _Rid;
            PageMngBase Page;
            SuData Su;
            /// <summary>
            /// 如果不为null，这个资源需要写入文本
            /// </summary>
            public string 文本内容;

            public DownloadItem(SuData su,Res8 rid)
            {
                Su = su;
                Page = Su.Page;
                _Rid = rid;
            }
            public List<DownloadItem> Embeds = new List<DownloadItem>();

            /// <summary>
            /// Builds children from an explicit list, expands any containers among them, downloads
            /// the leaves, then hides the page's loading indicator if there is one.
            /// </summary>
            public async Task Run列表(List<Res8> list)
            {
                foreach (var rid in list) Embeds.Add(new DownloadItem(this, rid));
                await LoadEmbeds关键资源(0);
                await Load字节资源();
                if(Page?.Loading!=null) Page.Loading.Visible = false;
            }

            private DownloadItem(DownloadItem parent, Res8 rid)
            {
                Page = parent.Page;
                _Rid = rid;
                Su = parent.Su;
            }

            /// <summary>
            /// Only SGF, YML and SVG are accepted; any other type throws. Each case first expands
            /// references, then downloads missing leaves.
            /// </summary>
            public async Task RunRid()
            {
                if (Rid.IsSgf)
                {
                    await LoadSgf关键资源();
                    await Load字节资源();
                }
                else if (Rid.IsYml)
                {
                    await LoadYml关键资源();
                    await Load字节资源();
                }
                else if (Rid.IsSvg)
                {
                    await LoadSvg关键资源();
                    await Load字节资源();
                }
                else throw Gbl.Exception();
                if (Page?.Loading != null) Page.Loading.Visible = false;
            }

            /// <summary>
            /// Collects the leaf resources still to fetch; with none, it only writes the text
            /// contents.
            /// </summary>
            async Task Load字节资源()
            {
                List<Res8> 未下载list = new List<Res8>();
                Get未下载资源(未下载list);
                if (未下载list.Count == 0)
                {
                    Write文本内容();
                    return;
                }
                await Load字节资源2(未下载list);
            }

            async Task Load字节资源2(List<Res8> list)
            {
                var 总字节 = list.Sum(r => r.Bytes);
                // Lists under 600,000 bytes go in a single request using the page's percent
                // display; larger lists are split into batches.
                if (总字节 < 600000)
                {
                    Su.DisplayPercent = Page?.DisplayPercent;
                    await LoadList一次(list);
                }
                else
                {
                    await LoadList分开多次(list, 总字节, 0);
                }
                Write文本内容();
            }

            void Write文本内容()
            {
                // Children with text write first and the node writes last, so referenced text is
                // on disk before the text that refers to it.
                foreach (var embed in Embeds.Where(i => i.文本内容 != null)) embed.Write文本内容();
                if (Rid != null) Rid.WriteText(文本内容);
            }

            /// <summary>
            /// Recurses into SGF, YML and XML children and adds every other child, SVG children
            /// included, as a leaf to fetch.
            /// </summary>
            void Get未下载资源(List<Res8> 未下载list)
            {

                foreach (var item in Embeds)
                {
                    if (item.Rid.IsSgf || item.Rid.IsYml || item.Rid.IsXml)
                    {
                        item.Get未下载资源(未下载list);
                    }
                    else
                    {
                        未下载list.Add(item.Rid);
                    }
                }
            }

            async Task LoadSgf关键资源()
            {
                var rv = await Su.Query获取资源Ht((string)Rid);
                文本内容 = rv.文本内容;
                var list = Regex.MatchSgf资源(文本内容);
                // Only referenced resources that do not already exist locally become children.
                foreach (var rid in list.Where(r => !r.IsExist)) Embeds.Add(new DownloadItem(this, rid));
                await LoadEmbeds关键资源(0);
            }

            async Task LoadYml关键资源()
            {
                var rv = await Su.Query获取资源Ht((string)Rid);
                文本内容 = rv.文本内容;
                var list = Regex.MatchYml资源(文本内容);
                foreach (var rid in list.Where(r => !r.IsExist)) Embeds.Add(new DownloadItem(this, rid));
                await LoadEmbeds关键资源(0);
            }

            async Task LoadSvg关键资源()
            {
                var rv = await Su.Query获取资源Ht((string)Rid);
                文本内容 = rv.文本内容;
                var list = Regex.MatchXml资源(文本内容);
                foreach (var rid in list.Where(r => !r.IsExist)) Embeds.Add(new DownloadItem(this, rid));
                await LoadEmbeds关键资源(0);
            }

            async Task LoadEmbeds关键资源(int ptr)
            {
                // Walks Embeds in order by recursing on the index, fully expanding each SGF, YML
                // or SVG child before moving on. Fetching is therefore sequential and depth first,
                // and recursion depth grows with the number of children.
                if (ptr == Embeds.Count) return;
                var item = Embeds[ptr++];
                if (item.Rid.IsSgf)
                {
                    await item.LoadSgf关键资源();
                    await LoadEmbeds关键资源(ptr);
                }
                else if (item.Rid.IsYml)
                {
                    await item.LoadYml关键资源();
                    await LoadEmbeds关键资源(ptr);
                }
                else if (item.Rid.IsSvg)
                {
                    await item.LoadSvg关键资源();
                    await LoadEmbeds关键资源(ptr);
                }
                else
                {
                    await LoadEmbeds关键资源(ptr);
                }

            }

            /// <summary>
            /// 下载图片
            /// </summary>
            /// <param name="list"></param>
            /// <param name="总字节"></param>
            /// <param name="已完成字节"></param>
            /// <returns></returns>
            async Task LoadList分开多次(List<Res8> list, int 总字节, int 已完成字节)
            {
                //取最大400,000字节
                var 本次字节 = 0;
                var ptr = 0;
                // Takes items until at least 400,000 bytes are gathered, so a batch always holds
                // at least one item and can exceed that by its last item. For example, sizes
                // 300,000, 150,000 and 50,000 give a first batch of two items totalling 450,000
                // bytes.
                for (; ptr < list.Count && 本次字节 < 400000; ptr++) 本次字节 += list[ptr].Bytes;
                // Maps progress within the batch onto the whole list. With 总字节 1,000,000, 已完成字节
                // 450,000 and 本次字节 50,000, pc 0.5 shows 0.475.
                Su.DisplayPercent = new Action<float>((float pc) =>
                {
                    Page.DisplayPercent?.Invoke((已完成字节 + pc * 本次字节) / 总字节);
                });
                Console.WriteLine($"下载{ptr}个内嵌资源({本次字节}字节)：" + list.Take(ptr).Join(r => (string)r, ","));
                await LoadList一次(list.Take(ptr));
                var 剩余项 = list.Skip(ptr).ToList();
                if (剩余项.Count == 0) return;
                await LoadList分开多次(剩余项, 总字节, 已完成字节 + 本次字节);
            }

            async Task LoadList一次(IEnumerable<Res8> list)
            {
                // A single item uses one resource request. Several items are requested together as
                // a comma-joined Rid string and matched back through each entry's Rid attribute.
                if (list.Count() == 1)
                {
                    var rid = list.First();
                    var rv = await Su.Query获取资源Ht((string)rid);
                    if (!rid.Is文本) //内嵌的都是图片
                    {
                        rid.WriteBytes(rv.字节内容);
                    }
                    else //sgf resource方法中可能有弃用的文本
					{
                        rid.WriteText(rv.文本内容);
                    }
                }
                else
                {
                    var rv = await Su.Query获取资源列表Ht(list.Join(r => (string)r, ","));
                    foreach (var pk in rv.列表)
                    {
                        var rid = (Res8)pk.Attr("Rid");
                        if (!rid.Is文本) //内嵌的都是图片
                        {
                            // Binary content is looked up in the response by the Rid string, while
                            // text comes from the entry's 文本 attribute.
                            var bytes = rv.GetBinary(rid.ToString());
                            rid.WriteBytes(bytes);
                        }
                        else //sgf resource方法中可能有弃用的文本
						{
                            rid.WriteText(pk.Attr("文本"));
                        }
                    }
                }
            }
            public override string ToString()
            {
                // Appends the embed count only when there are embeds, since concatenating null
                // adds nothing.
                return (string)Rid + (Embeds.Count == 0 ? null : $"({Embeds.Count}个嵌入资源)");
            }

        }

    }
    /// <summary>
    /// Implemented by SuData above; every method reports through callbacks rather than return
    /// values or exceptions.
    /// </summary>
    public interface ISuData
    {
        /// <summary>
        /// 下载一个安装包文件。
        /// </summary>
        /// <param name="productKey"></param>
        void Run获取安装文件(string productKey, Action<byte[]> callback, Action<string> callbackIfFail);
        /// <summary>
        /// 对资源请求状态做重定向
        /// </summary>
        void Run重定向(int resSize, Action callback, Action<string> callbackIfFail);
        /// <summary>
        /// 下载一个资源。
        /// 需要先调用Run重定向()。
        /// </summary>
        void StartDownload(string rid, Action callbackIfSuccess, Action<string> callbackIfFail);
    }
}
