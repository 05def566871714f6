/*
 * Extends the base SuData client with resource downloading and a startup update check. Run重定向
 * chooses the source: Aliyun OSS through AliyunDownload, or a server route added to
 * Reserve_DnsList. StartDownload fetches one resource by its Res8 id; for SVG or SGF it builds a
 * DownloadItem tree. Each container's text is fetched and scanned for embedded ids, and nested
 * containers are walked one at a time. The remaining byte resources come in one or several list
 * requests, and container texts are written last. Progress flows back through 资源下载进度, 安装文件下载进度 and
 * DisplayPercent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BelsaVo;
using BelsaVo.Svg;
using BelsaVo.Wf;
using BelsaVo.Net;
using BelsaVo.Wj;
using Aliyun.OSS;
using BelsaVo.Svg.Ds;

namespace BelsaVo.Svg.Ds
{
    public class SuData : BelsaVo.Wj.SuData, ISuData
    {
        static SuData So;

        public bool Is拒绝访问 { get; set; }
        /// <summary>
        /// When true, StartDownload tries aliyunDownload first and falls back to the server queries
        /// if that fails.
        /// </summary>
        bool Is使用Aliyun获取资源 = false;
        AliyunDownload aliyunDownload = null;
        /// <summary>
        /// True only while Run获取安装文件 waits for its reply; On正在下载资源Async uses it to send progress to
        /// 安装文件下载进度 instead of 资源下载进度.
        /// </summary>
        bool Is下载安装文件 = false;
        public Action<int, int> 安装文件下载进度;
        public Action<int> 资源下载进度;
        const int 每次下载字节数 = 500000;
        /// <summary>
        /// Set by DownloadItem before each byte download; in batched downloads it maps the fraction
        /// of one batch to the fraction of the whole.
        /// </summary>
        public Action<float> DisplayPercent;

        /// <summary>
        /// Asks for several resources at once; 资源list is a comma-separated list of resource ids, as
        /// built by LoadList一次.
        /// </summary>
        public void Query获取资源列表Ht(string 资源list, Action<Pk获取资源列表Ht> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("q获取资源列表Ht");
            q.SetAttr("资源list", 资源list);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取资源列表Ht>()), callbackIfFail);
        }

        /// <summary>
        /// Reply to the list query: 列表 holds one element per resource with its Rid and text, and
        /// each binary body is read with GetBinary keyed by the resource id string.
        /// </summary>
        public class Pk获取资源列表Ht : PkElm
        {
            public Pk获取资源列表Ht(PkElm.Builder bb) : base(bb) { }
            public PkList 列表 => AttrList("l列表");  // <资源 Rid="ba954041-3023-b5c2-9984.zip" Byte数="1745032" 文本="">
            public byte[] 字节内容 => GetBinary("a字节内容");
        }

        /// <summary>
        /// Blocks by polling every 50 ms while pumping messages with Application.DoEvents. It
        /// returns only when no update exists, since the update and failure paths end the process.
        /// showWaiting runs just before an update package is fetched.
        /// </summary>
        public static void 同步更新检测(PageMngBase page, string args, Action showWaiting)
        {
            bool is完成 = false;
            Gbl.Assert(page != null);

            Args = args;
            更新检测(page,
                () => { is完成 = true; if (So != null) So.Close(); So = null; }, // 检测完成：同一进程可再次检测
                str => { if (So != null) So.Close(); Gbl.Error(str); Environment.Exit(0); },
                showWaiting
            );

            while (true)
            {
                if (is完成)
                    return;
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();
            }
        }

        public SuData(PageMngBase page)
            : base(page)
        {
        }

        /// <summary>
        /// The callback receives null when the server reports no setup file, otherwise the package
        /// bytes.
        /// </summary>
        public void Run获取安装文件(string productKey, Action<byte[]> callback, Action<string> callbackIfFail)
        {
            Is下载安装文件 = true;
            Query获取安装文件(productKey, (Pk获取安装文件 rv) =>
            {
                Is下载安装文件 = false;
                if (rv.Type == "没有找到安装文件")
                {
                    Gbl.Call(callback, (byte[])null);
                    return;
                }
                Gbl.Call(callback, rv.PacketData);
            },
            callbackIfFail);
        }

        /// <summary>
        /// SysMessage carries two integers separated by '/'; for example, 250000/1000000 gives
        /// count 250000 and size 1000000, and only the installer progress uses size. Text in any
        /// other shape makes int.Parse throw.
        /// </summary>
        protected override void On正在下载资源Async(TransferPacket tp)
        {
            Mts.Invoke(() =>
            {
                var parts = tp.SysMessage.Split(new char[] { '/' });
                int count = int.Parse(parts[0]);
                int size = int.Parse(parts[1]);
                if (Is下载安装文件)
                    安装文件下载进度.Call(count, size);
                else
                    资源下载进度.Call(count);
            });
        }


        void aliyunDownload_ReceiveData(int count)
        {
            Mts.Invoke(() => 资源下载进度.Call(count));
        }

        /// <summary>
        /// The callback runs after any of the three outcomes, including a refusal, which only sets
        /// Is拒绝访问. Any other reply names a route that is put in Reserve_DnsList with the value
        /// 1000, replacing an existing entry.
        /// </summary>
        public void Run重定向(int resSize, Action callback, Action<string> callbackIfFail)
        {
            Query获取资源下载方式(resSize, (Pk获取资源下载方式 rv) =>
            {
                if (rv.Type == "拒绝访问")
                {
                    Is拒绝访问 = true;
                }
                else if (rv.Type == "OSS方式")
                {
                    Is使用Aliyun获取资源 = true;

                    string endpoint = Crypto2.DecryptFromBase64("OSS_KEY_PLACEHOLDER", rv.Endpoint);
                    string accessKeyId = Crypto2.DecryptFromBase64("OSS_KEY_PLACEHOLDER", rv.AccessId);
                    string accessKeySecret = Crypto2.DecryptFromBase64("OSS_KEY_PLACEHOLDER", rv.AccessKey);
                    string token = Crypto2.DecryptFromBase64("OSS_KEY_PLACEHOLDER", rv.Token);

                    aliyunDownload = new AliyunDownload(endpoint, accessKeyId, accessKeySecret, token);
                    aliyunDownload.ReceiveData += new Action<int>(aliyunDownload_ReceiveData);
                }
                else
                {
                    if (Reserve_DnsList.ContainsKey(rv.下载方式))
                        Reserve_DnsList[rv.下载方式] = 1000;
                    else
                        Reserve_DnsList.Add(rv.下载方式, 1000);
                }

                Gbl.Call(callback);

            }, callbackIfFail);
        }

        public void StartDownload(string rid, Action callbackIfSuccess, Action<string> callbackIfFail)
        {
            // A resource already on disk is reported with its full size and succeeds at once.
            var res8 = (Res8)rid;
            if (res8.IsExist)
            {
                资源下载进度.Call(res8.Bytes);
                Gbl.Call(callbackIfSuccess);
                return;
            }
            // An OSS failure message is dropped, and RunDownload then retries through the server
            // queries.
            if (Is使用Aliyun获取资源)
                aliyunDownload.StartDownload(res8, callbackIfSuccess, str => RunDownload());
            else
                RunDownload();

            void RunDownload()
            {
                // Checked again because RunDownload also runs as the OSS fallback, after the first
                // check.
                if (res8.IsExist)
                {
                    Mts.InvokeIfRequired(() => 资源下载进度.Call(res8.Bytes));
                    callbackIfSuccess();
                    return;
                }

                if (res8.IsSgf || res8.IsSvg)
                {
                    // 要解析文本，并下载嵌入资源
                    var item = new DownloadItem(this, res8);
                    item.RunRid(() =>
                        {
                            资源下载进度.Call(res8.Bytes);
                            callbackIfSuccess();
                        }, callbackIfFail);
                    return;
                }

                // Plain resources come in one reply: text is stored from the Name of the 文本内容
                // element, anything else from 字节内容.
                Query获取资源Ht((string)res8,
                rv =>
                {
                    if (res8.Is文本)
                        res8.WriteText(rv.文本内容.Name);
                    else
                        res8.WriteBytes(rv.字节内容);
                    资源下载进度.Call(res8.Bytes);
                    callbackIfSuccess();

                }, callbackIfFail);
            }
        }

        /// <summary>
        /// One node of a download tree: a resource id, the text fetched for it when it is SVG or
        /// SGF, and the missing resources found in that text as child nodes.
        /// </summary>
        class DownloadItem
        {
            PageMngBase Page;
            SuData Su;
            public Res8 Rid { get; private set; }
            public List<DownloadItem> Embeds = new List<DownloadItem>();
            public string 文本内容;

            /// <summary>
            /// Root node; children made by the private constructor copy Page and Su from their
            /// parent.
            /// </summary>
            public DownloadItem(SuData su, Res8 rid)
            {
                Su = su;
                Page = Su.Page;
                Rid = rid;
            }

            DownloadItem(DownloadItem parent, Res8 rid)
            {
                Page = parent.Page;
                Rid = rid;
                Su = parent.Su;
            }

            public void Run列表(List<Res8> list, Action callback, Action<string> cbFail)
            {
                Action cb = () =>
                    {
                        if (Page?.Loading != null)
                            Page.Loading.Visible = false;
                        callback?.Invoke();
                    };

                foreach (var rid in list)
                    Embeds.Add(new DownloadItem(this, rid));

                LoadEmbeds关键资源(0, () => Load字节资源(cb, cbFail), cbFail);
            }

            /// <summary>
            /// Only SGF and SVG ids are accepted here, and any other kind throws. Page.Loading,
            /// when present, is hidden before the caller's callback runs.
            /// </summary>
            public void RunRid(Action callback, Action<string> cbFail)
            {
                Action cb = () =>
                    {
                        if (Page?.Loading != null)
                            Page.Loading.Visible = false;
                        callback?.Invoke();
                    };

                if (Rid.IsSgf)
                {
                    LoadSgf关键资源(() => Load字节资源(cb, cbFail), cbFail);
                    return;
                }

                if (Rid.IsSvg)
                {
                    LoadSvg关键资源(() => Load字节资源(cb, cbFail), cbFail);
                    return;
                }

                throw Gbl.Exception();
            }

            /// <summary>
            /// With no byte resources left to fetch, only the collected texts are written;
            /// otherwise the texts are written after the bytes arrive.
            /// </summary>
            void Load字节资源(Action cb, Action<string> cbFail)
            {
                var list = new List<Res8>();
                Get未下载资源(list);

                if (list.Count == 0)
                {
                    Write文本内容();
                    cb?.Invoke();
                    return;
                }

                Load字节资源2(list, cb, cbFail);
            }

            void Load字节资源2(List<Res8> list, Action callback, Action<string> cbFail)
            {
                Action b = () =>
                {
                    Write文本内容();
                    callback();
                };

                int 总字节 = list.Sum(r => r.Bytes);
                // Below 600000 bytes in total, a single request is made and Page's DisplayPercent
                // is used as is; larger totals go through LoadList分开多次.
                if (总字节 < 600000)
                {
                    Su.DisplayPercent = Page?.DisplayPercent;
                    LoadList一次(list, b, cbFail);
                    return;
                }

                LoadList分开多次(list, 总字节, 0, b, cbFail);
            }

            /// <summary>
            /// Texts are written depth first, children before their parent, so a container's file
            /// appears only after every text below it has been written.
            /// </summary>
            void Write文本内容()
            {
                foreach (var i in Embeds.Where<DownloadItem>(i => i.文本内容 != null))
                    i.Write文本内容();

                if (Rid != null)
                    Rid.WriteText(文本内容);
            }

            /// <summary>
            /// Collects leaf ids: SVG and SGF children are searched recursively instead of being
            /// added, so only non-container resources are listed.
            /// </summary>
            void Get未下载资源(List<Res8> 未下载list)
            {
                foreach (var i in Embeds)
                {
                    if (i.Rid.IsSgf || i.Rid.IsSvg)
                    {
                        i.Get未下载资源(未下载list);
                        continue;
                    }
                    未下载list.Add(i.Rid);
                }
            }

            void LoadSgf关键资源(Action cb, Action<string> cbFail)
            {
                Su.Query获取资源Ht((string)Rid,
                rv =>
                {
                    文本内容 = rv.文本内容.Name;

                    // Only embedded ids not already on disk become children, so resources already
                    // present are neither fetched nor scanned.
                    var list = Regex.MatchSgf资源(文本内容).Where(r => !r.IsExist);
                    foreach (var rid in list)
                    {
                        Embeds.Add(new DownloadItem(this, rid));
                    }
                    LoadEmbeds关键资源(0, cb, cbFail);

                }, cbFail);
            }

            void LoadSvg关键资源(Action cb, Action<string> cbFail)
            {
                Su.Query获取资源Ht((string)Rid,
                rv =>
                {
                    文本内容 = rv.文本内容.Name;

                    var list = Regex.MatchXml资源(文本内容).Where(r => !r.IsExist);
                    foreach (var rid in list)
                    {
                        Embeds.Add(new DownloadItem(this, rid));
                    }
                    LoadEmbeds关键资源(0, cb, cbFail);
                }, cbFail);
            }

            /// <summary>
            /// Walks Embeds in order, letting each nested SGF or SVG finish its own subtree before
            /// moving on. ptr is incremented before the lambda captures it, so the next call
            /// resumes at the following index. Example: [a.svg, b.png, c.sgf] loads a's subtree,
            /// skips b, loads c's subtree, then calls cb.
            /// </summary>
            void LoadEmbeds关键资源(int ptr, Action cb, Action<string> cbFail)
            {
                if (ptr == Embeds.Count)
                {
                    cb?.Invoke();
                    return;
                }

                var item = Embeds[ptr++];
                if (item.Rid.IsSgf)
                {
                    item.LoadSgf关键资源(() => LoadEmbeds关键资源(ptr, cb, cbFail), cbFail);
                    return;
                }

                if (item.Rid.IsSvg)
                {
                    item.LoadSvg关键资源(() => LoadEmbeds关键资源(ptr, cb, cbFail), cbFail);
                    return;
                }

                LoadEmbeds关键资源(ptr, cb, cbFail);
            }

            /// <summary>
            /// Takes resources until the batch reaches 400000 bytes, so one large resource forms a
            /// batch alone. Example: sizes 300000, 200000, 150000 and 100000 (750000 total) give
            /// batches of 500000 and 250000. At pc 0.5 in the second batch, DisplayPercent gets
            /// (500000 + 0.5 × 250000) / 750000 ≈ 0.833.
            /// </summary>
            void LoadList分开多次(List<Res8> list, int 总字节, int 已完成字节, Action cb, Action<string> cbFail)
            {
                int 本次字节 = 0;

                int ptr = 0;
                for (; ptr < list.Count && 本次字节 < 400000; ptr++)
                    本次字节 += list[ptr].Bytes;

                Su.DisplayPercent = pc => { Page.DisplayPercent?.Invoke((已完成字节 + pc * 本次字节) / 总字节); };

                Console.WriteLine($"下载{ptr}个内嵌资源({本次字节}字节)："
                    + list.Take(ptr).Join(r => (string)r, ","));

                LoadList一次(list.Take(ptr), () =>
                    {
                        var rest = list.Skip(ptr).ToList();
                        if (rest.Count == 0)
                        {
                            cb?.Invoke();
                            return;
                        }

                        LoadList分开多次(rest, 总字节, 已完成字节 + 本次字节, cb, cbFail);
                    }, cbFail);
            }

            void LoadList一次(IEnumerable<Res8> list, Action callback, Action<string> cbFail)
            {
                // A single id uses the single-resource query; more ids go in one list request
                // whose reply is split by Rid.
                if (list.Count() == 1)
                {
                    var rid = list.First();
                    Su.Query获取资源Ht((string)rid,
                    rv =>
                    {
                        if (!rid.Is文本)
                            rid.WriteBytes(rv.字节内容);
                        else
                            rid.WriteText(rv.文本内容.Name);
                        callback?.Invoke();

                    }, cbFail);
                    return;
                }

                Su.Query获取资源列表Ht(list.Join(r => (string)r, ","),
                rv =>
                {
                    foreach (var p in rv.列表)
                    {
                        var rid = (Res8)p.Attr("Rid");
                        if (!rid.Is文本)
                        {
                            var bin = rv.GetBinary(rid.ToString());
                            rid.WriteBytes(bin);
                        }
                        else
                        {
                            rid.WriteText(p.Attr("文本"));
                        }
                    }
                    callback?.Invoke();
                }, cbFail);
            }

            public override string ToString()
            {
                // Gives the id alone, or the id followed by the embed count, for example
                // rid(3个嵌入资源).
                return (string)Rid + (Embeds.Count == 0 ? null : $"({Embeds.Count}个嵌入资源)");
            }
        }

        #region 更新检测

        static string Args;
        static Mutex mutex;

        /// <summary>
        /// Throws if So is still set from an earlier check. When the server has a package, the
        /// named mutex decides whether this process downloads it or exits because another update is
        /// running. The mutex stays in a static field so its handle is open until exit.
        /// </summary>
        private static void 更新检测(PageMngBase page, Action callback, Action<string> callbackIfFail, Action showWaiting)
        {
            if (So != null)
                throw Gbl.Exception();

            So = new SuData(page);
            So.Query更新检测(Def.ProductKey, Application.ProductVersion, (Pk更新检测 rv) =>
                {
                    if (rv.Type == "没有文件")
                    {
                        Gbl.Call(callback);
                        return;
                    }

                    bool created = false;
                    mutex = new Mutex(false, Def.ProductKey + "_Upgrade", out created);

                    if (created)
                    {
                        showWaiting.Call();
                        下载更新包();
                    }
                    else
                    {
                        mutex.Close();
                        MessageBox.Show("更新程序正在运行，请稍候！");
                        Environment.Exit(0);
                    }
                },
                callbackIfFail);

            void 下载更新包()
            {
                So.请求完成时自动关闭 = true;
                So.Query获取更新包(Def.ProductKey, Application.ProductVersion, (Pk获取更新包 rv) =>
                    {
                        var tempPath = Path.GetTempPath();
                        var file = Path.Combine(tempPath, Def.ProductKey + ".exe");
                        try
                        {
                            // A write or start failure reports the message and stack trace to
                            // callbackIfFail and returns; only success closes the main form and
                            // exits.
                            File.WriteAllBytes(file, Gbl.UnZip(rv.PacketData));
                            var psi = new System.Diagnostics.ProcessStartInfo(file, Args);
                            psi.WorkingDirectory = tempPath;
                            System.Diagnostics.Process.Start(psi);

                        }
                        catch (Exception ex)
                        {
                            Gbl.Call(callbackIfFail, "更新包写入失败！" + ex.Message + "\r\n" + ex.StackTrace);
                            return;
                        }
                        Mts.MainForm.Close();
                        Environment.Exit(0);
                    },
                    str => { Gbl.Call(callbackIfFail, str); });
            }
        }
        #endregion
    }
}
