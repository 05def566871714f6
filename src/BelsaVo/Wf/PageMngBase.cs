/*
 * Abstract page manager that combines logging, loading-indicator and wait-cursor bookkeeping, a
 * bitmap cache, owned disposables and a lazily created AsyncSql. It also downloads and uploads
 * resources kept in the HtRes.dbo.Data table. Prompt and Error first raise their events and then
 * forward to MessageUI. The IUiLog handlers pair a request count with the cursor's wait counter.
 * Download and UploadCore recurse into the first-level resources that Regex finds in text content
 * before handling the resource itself. Dispose releases the registered items, the cached bitmaps
 * and the AsyncSql instance.
 */
namespace BelsaVo.Wf {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Threading.Tasks;

    public abstract class PageMngBase : RediMng, IPageLog, ILog, IUiLog, IAutoDownload {
        #region 日志管理
        public void SetMessageUI(ILog ui) => MessageUI = ui;
        /// <summary>
        /// Stays Def.Log until SetMessageUI assigns another sink.
        /// </summary>
        public ILog MessageUI { get; set; } = Def.Log;
        public void Debug(string msg) { }
        public void Prompt(string msg) { PromptOccur?.Invoke(msg); MessageUI.Prompt(msg); }
        public void Error(string msg) { ErrorOccur?.Invoke(msg); MessageUI.Error(msg); }
        public void Error(Exception ex) => Error(Gbl.GetExceptionMsg(ex));
        public event Action<string> PromptOccur;
        public event Action<string> ErrorOccur;
        public Exception Ex(string msg) => throw Gbl.Exception(msg);
        public async Task Abort(string msg) { await Mts.TaskAbort(); }
        // 错误时是否中断任务
        public bool Is错误时中断任务 = true;
        /// <summary>
        /// Counts overlapping requests so Loading is hidden only when the last one ends. For
        /// example, two starts and one completion leave it visible.
        /// </summary>
        private int logCount = 0;
        void IUiLog.On请求开始() {
            logCount++;
            if (Page.Loading != null) Page.Loading.Visible = true;
            // Every SetWait here is balanced by EndWait in On请求完成 or On请求失败Abort.
            Page.Cursor.SetWait();
        }
        void IUiLog.On请求完成() {
            Page.Cursor.EndWait();
            if (--logCount > 0) return;
            if (Page.Loading != null) Page.Loading.Visible = false;
        }
        async Task IUiLog.On请求失败Abort() {
            Page.Cursor.EndWait();
            if (--logCount <= 0 && Page.Loading != null) Page.Loading.Visible = false;
            await Def.Abort;
        }
        #endregion

        #region 资源词典管理
        public ILoading Loading { get; set; }
        public CursorManagerBase Cursor { get; set; }


        /// <summary>
        /// ReadBitmap from cache.
        /// </summary>
        /// <param name="rk"></param>
        /// <returns></returns>
        public Bitmap ReadBitmap(ResKey rk) {
            // A cache hit returns the stored Bitmap without reading it again.
            if (ResBitmaps[(string)rk] is Bitmap rt) return rt;
            ResBitmaps[(string)rk] = rt = rk.ReadBitmap();
            return rt;
        }

        public Bitmap ReadBitmap(Res8 r8) {
            if (ResBitmaps[(string)r8] is Bitmap rt) return rt;
            // A missing file returns null without caching, so a later call checks the file again.
            if (!File.Exists(r8.FullPath)) return null;
            ResBitmaps[(string)r8] = rt = (Bitmap)Image.FromFile(r8.FullPath);
            return rt;
        }

        /// <summary>
        /// Values are typed IDisposable so that Dispose can release them all.
        /// </summary>
        public Dict<IDisposable> ResBitmaps = new Dict<IDisposable>();

        #endregion

        public bool IsDisposed { get; private set; }
        public List<IDisposable> DisposableItems = new List<IDisposable>();
        public void Add(IDisposable item) { DisposableItems.Add(item); }

        public event Action<object> Disposed;
        public virtual void Dispose() {
            // IsDisposed is set before Disposed is raised and before owned items are released.
            IsDisposed = true;
            Disposed?.Invoke(Owner);
            foreach (var a in DisposableItems) a.Dispose();
            foreach (var a in ResBitmaps) a.Dispose();
            asql?.Dispose();
        }

        #region 异步数据库
        private AsyncSql asql;
        public virtual AsyncSql Asql {
            // Outside Gbl.RunTime this returns null without creating anything. Otherwise the first
            // access calls OnCreateAsql and caches the result.
            get { return !Gbl.RunTime ? null : asql ?? (asql = OnCreateAsql()); }
        }

        protected abstract AsyncSql OnCreateAsql();
        #endregion

        #region 下载管理
        public Action<float> DisplayPercent;
        protected PageMngBase(RediBuilder rb) : base(rb) { }

        /// <summary>
        /// Single quotes are doubled so the id can sit inside a SQL string literal, for example a'b
        /// becomes a''b.
        /// </summary>
        private static string SqlText(Res8 r8) => $"{r8}".Replace("'", "''");

        /// <summary>
        /// 下载一个文本，下载到默认路径，并下载其关联资源
        /// </summary>
        /// <param name="r8"></param>
        /// <returns></returns>
        public async Task Download(Res8 r8) {
            if (r8.IsExist) return;
            // Only text resources are fetched; any other kind reaches the throw below.
            if (r8.Is文本) {
                var sql = $"SELECT 文本 FROM HtRes.dbo.Data WHERE Id='{SqlText(r8)}'";
                var txt = await Asql.RunString(sql);
                if (txt == null) throw Gbl.Exception("找不到的资源：" + r8);
                // 添加新的关联资源
                foreach (var rr in MatchRes8(txt)) await Download(rr);
                // 写入缓存
                System.IO.File.WriteAllText(r8.FullPath, txt);
                return;
            }
            throw Gbl.Exception(null);

            // 匹配尚未缓存的一级关联资源
            List<Res8> MatchRes8(string content) {
                var rt = new List<Res8>();
                // The resource's kind, svg, sgf or yml, chooses the matcher. Already cached and
                // repeated resources are skipped, and any other kind yields an empty list.
                if (r8.IsSvg) {
                    foreach (var i in Regex.MatchXml资源(content)) {
                        if (i.IsExist || rt.Contains(i)) continue;
                        rt.Add(i);
                    }
                    return rt;
                }
                if (r8.IsSgf) {
                    foreach (var i in Regex.MatchSgf资源(content)) {
                        if (i.IsExist || rt.Contains(i)) continue;
                        rt.Add(i);
                    }
                    return rt;
                }
                if (r8.IsYml) {
                    foreach (var i in Regex.MatchYml资源(content)) {
                        if (i.IsExist || rt.Contains(i)) continue;
                        rt.Add(i);
                    }
                    return rt;
                }
                return rt;
            }
        }
        public async Task<bool> Is不存在(Res8 r8) {
            // True when the query returns null, that is, when no row has this Id.
            return await Asql.RunString($"SELECT Id FROM HtRes.dbo.Data WHERE Id='{SqlText(r8)}'") == null;
        }

        #region 上传核心

        /// <summary>
        /// 上载资源，并处理一级关联资源。
        /// </summary>
        /// <param name="r8"></param>
        /// <param name="data">要上载的数据，不填则上载本地缓存的同名文件</param>
        /// <returns></returns>
        public async Task UploadCore(Res8 r8, object data = null) {
            // Without data, the content comes from the local cached file of the same name.
            if (data == null) {
                if (r8.Is文本) await 上传文本(r8.ReadText());
                else await 上传二进制文件(r8.ReadBytes());
            } else {
                if (r8.Is文本) {
                    var f = (string)data;
                    await 上传文本(f);
                    // Supplied data is also written to the local cache when absent, so IsExist
                    // holds afterwards.
                    if (!r8.IsExist) r8.WriteText(f);
                } else {
                    var f = (byte[])data;
                    await 上传二进制文件(f);
                    if (!r8.IsExist) r8.WriteBytes(f);
                }
            }
            async Task 上传文本(string tt) {
                // Each related resource with no row is uploaded first. The recursive call passes
                // no data, so it reads that resource from the local cache. Sgf content uses the
                // matcher that includes embedded resources.
                if (r8.IsXml类) {
                    foreach (var i in Regex.MatchXml资源(tt)) {
                        if (await Is不存在(i)) await UploadCore(i);
                    }
                } else if (r8.IsSgf) {
                    foreach (var i in Regex.MatchSgf包括内嵌资源(tt)) {
                        if (await Is不存在(i)) await UploadCore(i);
                    }
                } else if (r8.IsYml) {
                    foreach (var i in Regex.MatchYml资源(tt)) {
                        if (await Is不存在(i)) await UploadCore(i);
                    }
                }
                var asu = (SqlAdapterU)$"INSERT HtRes.dbo.Data(文本,Id) VALUES(@T0,'{SqlText(r8)}')";
                // The text goes in as the @T0 parameter, while the id is embedded through SqlText.
                asu.AddCommandPar(tt);
                await Asql.RunNonQuery(asu);
            }
            async Task 上传二进制文件(byte[] dd) {
                var asu = (SqlAdapterU)$"INSERT HtRes.dbo.Data(内容,Id) VALUES(@B0,'{SqlText(r8)}')";
                asu.AddBinaryPar(dd);
                await Asql.RunNonQuery(asu);
            }
        }

        #endregion
        #endregion
    }
}
