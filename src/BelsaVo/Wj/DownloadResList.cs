/*
 * Downloads an ordered list of resources one at a time and reports progress through
 * IDownloadPercent. Items are added through AddItem or the embedded-resource helpers, which skip
 * duplicates and resources already present locally. StartDownload builds a SuDataList that
 * subscribes to the list's CurrentChanged event and then moves to position 0. Each change of the
 * current item either satisfies that item locally, possibly through a nested list for the text's
 * own embedded resources, or fetches it and advances. When no current item remains, the list is
 * cleared and the success callback runs; a failed fetch clears it and runs the failure callback or
 * shows an error instead.
 */
using System;
using System.IO;
using System.Linq;
using BelsaVo;
using BelsaVo.Wf;
using BelsaVo.Net;

namespace BelsaVo.Wj
{
    /// <summary>
    ///     用于下载资源列表，提供回调接口，方便显示下载进度，资源列表按照添加顺序下载
    /// </summary>
    public class DownloadResList : IDownloadPercent
    {
        /// <summary>
        /// Drives one download run, so it exists only between StartDownload and completion or
        /// failure; all of its progress and advancing happens inside the CurrentChanged handler it
        /// registers.
        /// </summary>
        private class SuDataList : SuData
        {
            private DownloadResList ResList;
            /// <summary>
            /// Each callback is nulled before it is invoked, so each runs at most once per run, and
            /// success and failure exclude each other.
            /// </summary>
            private Action Callback全部下载完毕时;
            private Action CallbackIfFail;

            /// <summary>
            /// Reports an unexpected close through the failure callback after base handling, unless
            /// a completed run has already nulled it.
            /// </summary>
            protected override void OnAccidentClosed(string errorMsg)
            {
                base.OnAccidentClosed(errorMsg);
                Gbl.Call(CallbackIfFail);
            }

            public SuDataList(PageMngBase page, DownloadResList resList, Action callbackIfSuccess, Action callbackIfFail)
                : base(page)
            {
                ResList = resList;
                Is内嵌方式下载资源 = true;

                // Every advance of the list reaches this handler: it refreshes the progress layer,
                // then handles the new current item, or finishes the run when there is none.
                ResList.Items.CurrentChanged += a =>
                {
                    if (ResList.Is显示百分比进度 && Layer != null)
                    {
                        Layer.Visible = true;
                        Layer.On下载进度改变(ResList);
                    }
                    if (ResList.Items.Current != null)
                    {
                        // A false result means nothing usable exists locally, so the item is
                        // fetched over the network.
                        if (!如果资源存在先下载内嵌的资源(ResList.Items.Current))
                            DownloadCurrent();
                    }
                    else
                    {
                        // Past the last item the progress layer is hidden before completion, so it
                        // never shows a finished bar.
                        if (ResList.Is显示百分比进度
                            && Layer != null)
                            Layer.Visible = false;

                        On下载完毕();
                    }
                };
                Callback全部下载完毕时 = callbackIfSuccess;
                CallbackIfFail = callbackIfFail;
                // An empty list completes at once without touching CurrentPos, so the success
                // callback still fires.
                if (ResList.Count == 0)
                {
                    On下载完毕();
                }
                else
                {
                    // Moving to the first position raises CurrentChanged, which starts the chain
                    // that each later GotoNext continues.
                    ResList.Items.CurrentPos = 0;
                }
            }

            /// <summary>
            /// Returns true when the current item is already available locally and the list has
            /// been, or will be, advanced without fetching it. For a text resource, the resources
            /// it references that are missing are fetched first by a nested list without percentage
            /// progress, whose success advances this list and whose failure reuses this run's
            /// failure callback.
            /// </summary>
            private bool 如果资源存在先下载内嵌的资源(ResKey rk)
            {
                if (rk.Is系统资源)
                {
                    // A system resource counts as present only when its configuration element is
                    // found; otherwise it goes to the network path.
                    PkElm e = GblRes.FindElm(ResList.Items.Current);
                    if (e == null) return false;
                    
                    // 加下面这条语句防止多次弹出 Layer 下载进度条
                    ResList.Items.Current.已完成字节 = ResList.Items.Current.文件字节;

                    if (Res8.Is文本(e.Attr("Rid") ?? e.Attr("RID")))
                    {
                        string text = File.ReadAllText(e.FullPath());
                        DownloadResList k = new DownloadResList() { Is显示百分比进度 = false };
                        k.Add文本资源内嵌不存在的资源列表(text);
                        // No missing embedded resources means the text is complete, so the list
                        // advances at once.
                        if (k.Count == 0)
                        {
                            ResList.Items.GotoNext();
                            return true;
                        }

                        k.StartDownload(Page, () => ResList.Items.GotoNext(),
                            CallbackIfFail);
                        return true;
                    }
                    ResList.Items.GotoNext();
                    return true;
                }

                // Non-system resources are checked by RID alone, and text content gets the same
                // nested treatment as system text resources above.
                if (!Res8.IsExists(ResList.Items.Current.RID)) return false;
                // 加下面这条语句防止多次弹出 Layer 下载进度条
                ResList.Items.Current.已完成字节 = ResList.Items.Current.文件字节;

                if (Res8.Is文本(ResList.Items.Current.RID))
                {
                    string text = File.ReadAllText(Res8.GetPath(ResList.Items.Current.RID));
                    DownloadResList k = new DownloadResList() { Is显示百分比进度 = false };
                    k.Add文本资源内嵌不存在的资源列表(text);
                    if (k.Count == 0)
                    {
                        ResList.Items.GotoNext();
                        return true;
                    }
                    k.StartDownload(Page, () => ResList.Items.GotoNext(),
                       CallbackIfFail);
                    return true;
                }
                ResList.Items.GotoNext();
                return true;
            }

            private void DownloadCurrent()
            {
                // On success the item is marked fully done so the byte totals add up, and the next
                // item is started through GotoNext.
                获取资源Core(ResList.Items.Current.RID, () =>
                {
                    ResList.Items.Current.已完成字节 = ResList.Items.Current.文件字节;
                    if (!Is内嵌方式下载资源) 显示下载进度信息();
                    ResList.Items.GotoNext();
                }, On下载失败);
            }

            private void On下载完毕()
            {
                // Clearing before Close and before the callback leaves progress properties reading
                // zero and null while the callback runs.
                ResList.Items.Clear();
                Close();                
                if (Callback全部下载完毕时 != null)
                {
                    // Dropping the failure callback first keeps a later accidental close from also
                    // reporting failure.
                    CallbackIfFail = null;
                    var t = Callback全部下载完毕时;
                    Callback全部下载完毕时 = null;
                    t();
                }
            }

            private void On下载失败(string errorMsg)
            {
                // Nulling the success callback first keeps a run that has failed from ever
                // reporting success.
                Callback全部下载完毕时 = null;
                Close();
                ResList.Items.Clear();
                if (CallbackIfFail != null)
                {
                    var t = CallbackIfFail;
                    CallbackIfFail = null;
                    t();
                }
                else
                {
                    // Without a failure callback, the error is shown only while the owning page
                    // still exists.
                    if (Page != null && !Page.IsDisposed)
                        Error(errorMsg);
                }
            }

            protected override void On正在下载资源Async(TransferPacket tp)
            {
                // Byte-level progress is tracked only for non-embedded fetches; otherwise each
                // item jumps from zero to full when it finishes.
                if (Is内嵌方式下载资源)
                    return;
                Mts.Invoke(() =>
                {
                    DownloadResList.Item current = ResList.Items.Current;
                    if (current == null)
                    {
                        return;
                    }
                    // The message is read as "done/…" and only the first part is used. For example
                    // "512/2048" sets the done count to 512, and if the item's known size is below
                    // 512 the size is raised to match, so its percentage stays at or under 100.
                    string[] ss = tp.SysMessage.Split('/');
                    int F已发送行数 = int.Parse(ss[0]);
                    ResList.Items.Current.已完成字节 = F已发送行数;
                    if (ResList.Items.Current.文件字节 < F已发送行数)
                        ResList.Items.Current.文件字节 = F已发送行数;
                    显示下载进度信息();
                });

            }

            protected override void 显示下载进度信息()
            {
                if (ResList.Is显示百分比进度
                    && Layer != null)
                    Layer.On下载进度改变(ResList);
            }

        }

        public int Count { get { return Items.Count; } }
        /// <summary>
        /// Builds a list from one resource and its missing embedded resources without starting it.
        /// </summary>
        public static DownloadResList From文本资源(ResKey rk)
        {
            DownloadResList r = new DownloadResList();
            r.AddItem_考虑内嵌的资源(rk);
            return r;
        }
        /// <summary>
        /// Shortcut that builds a one-resource list and starts it at once, discarding the list
        /// object.
        /// </summary>
        public static void StartDownload(PageMngBase page, ResKey rk,
            Action callbackIfSuccess, Action callbackIfFail = null)
        {

            DownloadResList r = new DownloadResList();
            r.AddItem_考虑内嵌的资源(rk);
            r.StartDownload(page, callbackIfSuccess, callbackIfFail);
        }

        public DownloadResList()
        {
        }

        private SuData Su;

        /// <summary>
        /// Each call starts a new run over the same Items; the previous SuDataList reference is
        /// replaced.
        /// </summary>
        public void StartDownload(PageMngBase page, Action callbackIfSuccess, Action callbackIfFail = null)
        {
            Su = new SuDataList(page, this, callbackIfSuccess, callbackIfFail);
        }

        GsListBase<Item> Items = new GsListBase<Item>();
        public bool Is显示百分比进度 = true;
        public bool Is非获取资源数据包内嵌资源 = false;
        /// <summary>
        /// -999 marks "no fixed total", in which case 总字节 falls back to summing item sizes.
        /// </summary>
        private int _总字节 = -999;

        public int 总字节
        {
            get
            {
                return this._总字节 != -999 ? this._总字节 : Items.Sum(i => i.文件字节);
            }
        }

        public int 已完成字节 { get { return Items.Sum(i => i.已完成字节); } }

        // 已完成的字节
        public int 当前文件已完成字节
        {
            get
            {
                // Reads the current item's progress, so it changes as the list advances, and gives
                // 0 when the list is empty.
                return Items.Count == 0 ? 0 : Items.Current.已完成字节;
            }
        }

        public float 当前文件已完成百分比
        {
            get
            {
                return Items.Count == 0 ? 0 : Items.Current.当前完成百分比;
            }
        }

        public ResKey 当前文件请求Rk
        {
            get
            {
                return Items.Count == 0 ? null : Items.Current;
            }
        }

        public void AddItem(ResKey rk)
        {
            // Duplicates are detected with ResKey.Match, so re-adding an equivalent key leaves the
            // list and its order unchanged.
            if (!Items.Any(rk.Match))
                Items.AddCore(new Item(rk));
        }

        /// <summary>
        ///     必须在界面线程运行
        /// </summary>
        /// <param name="rk"></param>
        public void AddItem_考虑内嵌的资源(ResKey rk)
        {
            // Null keys are ignored. A key whose content exists locally is not added itself; only
            // when it is text are its missing embedded resources queued. Present non-text content
            // queues nothing.
            if (rk == null) return;

            if (rk.Is系统资源)
            {
                PkElm e = GblRes.FindElm(rk);
                // A system key with no configuration element is queued so the run fetches it.
                if (e == null)
                {
                    AddItem(rk);
                    return;
                }

                if (Res8.Is文本(e.Attr("Rid") ?? e.Attr("RID")))
                {
                    string text = File.ReadAllText(e.FullPath());
                    Add文本资源内嵌不存在的资源列表(text);
                }

                return;
            }

            if (!Res8.IsExists(rk.RID))
            {
                AddItem(rk);
                return;
            }

            if (Res8.Is文本(rk.RID))
            {
                string text = File.ReadAllText(Res8.GetPath(rk.RID));
                Add文本资源内嵌不存在的资源列表(text);
            }
        }

        public void Add文本资源内嵌不存在的资源列表(string resText)
        {
            // The first character picks the format: '(' is parsed as SGF, '<' or '&' as XML, and
            // anything else hits Gbl.Break and adds nothing. An empty string throws on indexing.
            if (resText[0] == '(')
            {
                AddSgf不存在的内嵌关键资源列表(resText);
                return;
            }
            if (resText[0].In('<', '&'))
            {
                AddXml不存在的内嵌关键资源列表(resText);
                return;
            }
            Gbl.Break();
        }

        public void AddXml不存在的内嵌关键资源列表(string xmlText)
        {
            // Each matched resource id becomes a ResKey; WMV video entries are skipped, and only
            // ids not already known to GblRes are queued.
            foreach (var v in Regex.MatchXml资源(xmlText))
            {
                string rid = v;
                ResKey rk = rid;
                if (Res8.GetType(rk.RID) == Res8.Type.Wmv视频)
                    continue;

                if (!GblRes.IsExists(rk))
                    AddItem(rk);
            }
        }

        public void AddSgf不存在的内嵌关键资源列表(string sgfText)
        {
            // Same filtering as the XML variant, applied to ids matched in SGF text.
            foreach (var v in Regex.MatchSgf资源(sgfText))
            {
                string rid = v;
                ResKey rk = rid;
                if (Res8.GetType(rk.RID) == Res8.Type.Wmv视频)
                    continue;

                if (!GblRes.IsExists(rk))
                    AddItem(rk);
            }
        }

        /// <summary>
        /// Download entry that copies a key's identity and tracks bytes done against the file's
        /// expected size.
        /// </summary>
        class Item : ResKey
        {
            public int 已完成字节;
            public int 文件字节;
            public float 当前完成百分比
            {
                get
                {
                    // Gives tenths of a percent: 250 of 1000 bytes gives 250*1000/1000 = 250, then
                    // 25.0; 1 of 3 gives 333, then 33.3. The long cast keeps the multiplication
                    // from overflowing int.
                    return (float)((long)已完成字节 * 1000 / 文件字节) / 10;
                }
            }
            public Item(ResKey rk)
            {
                // Content-text keys have no file to download, so they are rejected along with
                // null.
                if (rk == null || rk.Is内容文本) throw Gbl.Exception(null);
                RID = rk.RID;
                Name = rk.Name;
                Prefix = rk.Prefix;
                文件字节 = rk.字节数;
            }
        }

        public override string ToString()
        {
            // Produces text like "Count=2(a,b)" from the items' own ToString output.
            return "Count="+Count.ToString()+"(" + Items.Join(i => i.ToString(), ",") + ")";
        }
    }
}
