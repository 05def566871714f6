/*
 * PageMng is the page object for a WinForms owner. A private builder wires up its cursor and its
 * disposal, and it loads Jvg roots from resources. It also uploads text and byte resources only
 * when they are reported absent, and runs worker delegates with error reporting. The nested
 * AnimatController groups animation items per control and drives them from a background thread
 * paced at about 60 ticks per second. Each tick, that thread hands an update-and-draw pass to
 * Mts.Invoke and waits on the shared AutoResetEvent for the callback to finish. The thread starts
 * when the first control group is added and is aborted when the last group is unbound.
 */
namespace BelsaVo.Wf
{
    using Svg;
    using System.Collections.Generic;
    using System;
    using System.Drawing;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Linq;
    using System.Windows.Forms;

    public class PageMng : PageMngBase
    {
        #region 动画

        /// <summary>
        /// Created on first read of Animator; the AnimatController constructor also registers
        /// itself with this page through Page.Add.
        /// </summary>
        AnimatController animator;
        public AnimatController Animator
        {
            get { return animator ?? (animator = new AnimatController(this)); }
        }

        #endregion

        #region 新增

        /// <summary>
        /// Derives the RediElm and the Csx root from the owner's runtime type, then chains to the
        /// three-argument constructor.
        /// </summary>
        public PageMng(object owner)
            : this(owner, RediElm.FromType(owner.GetType()), DynUnit.GetCsxRoot(owner.GetType()))
        { }

        public bool LoadBmpOnImageElm = true;

        /// <summary>
        /// The caller's creator delegate decides which RootElm subclass is built over the document
        /// loaded from the resource key's text.
        /// </summary>
        public ROOT ReadSvgRk<ROOT>(ResKey rk, Func<ROOT> creator) where ROOT : RootElm
        {
            var doc = new JvgDoc(this);
            doc.LoadXml(GblRes2.ReadText(rk));
            return Svg.JvgElm.Creator.NewRoot(doc, creator);
        }
        /// <summary>
        /// Leaves loading to the JvgDoc constructor that takes the key, and returns its default
        /// root.
        /// </summary>
        public RootElm ReadSvgRk(ResKey rk) => new JvgDoc(this, rk).Root;
        /// <summary>
        /// Same steps as the generic ReadSvgRk, but the XML text comes from a Res8 and no creator
        /// is given.
        /// </summary>
        public RootElm ReadSvgR8(Res8 r8)
        {
            var doc = new JvgDoc(this);
            doc.LoadXml(r8.ReadText());
            return Svg.JvgElm.Creator.NewRoot(doc);
        }
        public SndDoc Snd { get; } = new SndDoc();

        /// <summary>
        /// LocalRoot is built only after the base constructor has run the builder, because it reads
        /// Csx from the constructed base.
        /// </summary>
        public PageMng(object owner, RediElm redi, CsxElm orgCsx)
            : base(new PageBuilder(owner, redi, orgCsx))
        {
            LocalRoot = LocalConfigElm.From(Csx);
        }

        private class PageBuilder : RediMng.RediBuilder
        {
            public PageBuilder(object owner, RediElm redi, CsxElm orgCsx)
                : base(owner, null, redi, orgCsx) { }

            /// <summary>
            /// Page is set before base.OnFirstInit so the base initialisation can see this page.
            /// The cursor is created afterwards, and FilterSwitch runs only when an original Csx
            /// element was supplied.
            /// </summary>
            protected override void OnFirstInit()
            {
                PageMng me = (PageMng)Me;
                Page = me;

                base.OnFirstInit();
                me.Cursor = new Svg.Cursor(me);

                Form form = Owner as Form;
                if (form != null)
                {
                    // Only a Form owner gets automatic disposal; other control owners must dispose
                    // the page themselves.
                    form.FormClosed += (s, e) => me.Dispose();
                }

                if (OrgCsx != null) me.FilterSwitch();
            }
        }

        public LocalConfigElm LocalRoot { get; private set; }

        /// <summary>因为有子类使用Mixin技术, 把Owner强制转换成了其它类型</summary>
        public new Control Owner { get { return (Control)base.Owner; } }

        /// <summary>
        /// Gives the base class an AsyncSql bound to this page.
        /// </summary>
        protected override AsyncSql OnCreateAsql()
        {
            return new AsyncSql(this);
        }

        /// <summary>
        /// One ToolTip, created on the first SetToolTip call, is shared by every control passed to
        /// it.
        /// </summary>
        ToolTip toolTip;

        /// <summary>可以省掉内存，但是界面会闪爆</summary>
        public void SetToolTip(Control ctrl, string caption)
        {
            // AutoPopDelay is 10 seconds and InitialDelay is 1 second, both in milliseconds.
            if (toolTip == null) toolTip = new ToolTip { AutoPopDelay = 10 * 1000, InitialDelay = 1000 };
            // Re-registers the caption only when it differs from the one already shown for this
            // control.
            if (toolTip.GetToolTip(ctrl) != caption) toolTip.SetToolTip(ctrl, caption);
        }

        public void Enlarger重定位子控件(Control ctrl)
        {
        }

        public void Enlarger根据Anchor调整大小和位置_Horizental(Control ctrl)
        {
        }

        public void Enlarger根据Anchor调整大小和位置_Vertical(Control ctrl)
        {
        }

        /// <summary>
        /// CSX text is uploaded as is, with no scan for resources it refers to.
        /// </summary>
        public async Task<Res8> 检查并上传Csx资源(string data)
        {
            return await 检查并上传文本资源Core(data, Res8.Type.Csx代码);
        }

        /// <summary>
        /// Resources found in the XML by Regex.MatchXml资源 are awaited before the document that
        /// refers to them is checked and uploaded.
        /// </summary>
        public async Task<Res8> 检查并上传Xml资源(string data)
        {
            await 检查并上传资源(Regex.MatchXml资源(data));
            return await 检查并上传文本资源Core(data, Res8.Type.Xml配置);
        }

        /// <summary>
        /// This and the next method differ only in the Res8.Type stored for the same YAML scan and
        /// upload.
        /// </summary>
        public async Task<Res8> 检查并上传Yml对局资源(string gameText)
        {
            await 检查并上传资源(Regex.MatchYml资源(gameText));
            return await 检查并上传文本资源Core(gameText, Res8.Type.Yml对局G);
        }

        public async Task<Res8> 检查并上传Yml课件资源(string gameText)
        {
            await 检查并上传资源(Regex.MatchYml资源(gameText));
            return await 检查并上传文本资源Core(gameText, Res8.Type.Yml课件H);
        }

        /// <summary>
        /// Jvg text is scanned with the XML matcher, because Jvg content is XML loaded through
        /// LoadXml.
        /// </summary>
        public async Task<Res8> 检查并上传Jvg资源(string data)
        {
            await 检查并上传资源(Regex.MatchXml资源(data));
            return await 检查并上传文本资源Core(data, Res8.Type.Jvg图像);
        }

        /// <summary>
        /// Reads the whole file into memory after asserting a case-insensitive .png extension.
        /// </summary>
        public async Task<Res8> 检查并上传Png资源(string path)
        {
            Gbl.Assert(path.EndsWith(".png", StringComparison.CurrentCultureIgnoreCase));
            byte[] data = System.IO.File.ReadAllBytes(path);
            return await 检查并上传字节资源Core(data, Res8.Type.Png图像L);
        }

        public async Task<Res8> 检查并上传Jpg资源(string path)
        {
            Gbl.Assert(path.EndsWith(".jpg", StringComparison.CurrentCultureIgnoreCase));
            byte[] data = System.IO.File.ReadAllBytes(path);
            return await 检查并上传字节资源Core(data, Res8.Type.Jpg图像);
        }

        public async Task<Res8> 检查并上传Zip资源(byte[] data)
        {
            return await 检查并上传字节资源Core(data, Res8.Type.Zip内容);
        }

        /// <summary>
        /// Hands the whole list to Res8ListUploader, which does the existence check and upload for
        /// each entry.
        /// </summary>
        private async Task 检查并上传资源(System.Collections.Generic.IEnumerable<Res8> list)
        {
            await Res8ListUploader.Run检查并上传(this, list);
        }

        /// <summary>
        /// The Res8 id is built from the type and the content. The upload happens only when Is不存在
        /// reports the id absent, and the id is returned either way.
        /// </summary>
        private async Task<Res8> 检查并上传文本资源Core(string data, Res8.Type type)
        {
            Res8 r8 = Res8.MakeRID(type, data);
            if (await Is不存在(r8)) await UploadCore(r8, data);
            return r8;
        }

        /// <summary>
        /// Byte counterpart of the text core: same check, then upload, then return the id.
        /// </summary>
        private async Task<Res8> 检查并上传字节资源Core(byte[] data, Res8.Type type)
        {
            Res8 r8 = Res8.MakeRID(type, data);
            if (await Is不存在(r8)) await UploadCore(r8, data);
            return r8;
        }

        #endregion
        #region 封装

        public void RunInit(object instance) { }

        /// <summary>
        /// Runs on the thread pool. A failure is passed to Error through Mts.Invoke and followed by
        /// Mts.Abort, and this catch does not rethrow.
        /// </summary>
        public async Task RunWorker(Action worker)
        {
            await Task.Run(() =>
            {
                try
                {
                    worker();
                }
                catch (Exception ex)
                {
                    Mts.Invoke<Exception>(Error, ex);
                    Mts.Abort();
                }
            });
        }

        /// <summary>
        /// Unlike the non-generic overload, it rethrows after reporting. The lambda needs that to
        /// have no value to return, and it keeps the original stack trace.
        /// </summary>
        public async Task<T> RunWorker<T>(Func<T> worker)
        {
            return await Task.Run(() =>
            {
                try
                {
                    return worker();
                }
                catch (Exception ex)
                {
                    Mts.Invoke<Exception>(Error, ex);
                    Mts.Abort();
                    throw;
                }
            });
        }

        /// <summary>
        /// Disposal is only checked after the wait, so a page disposed during the delay is noticed
        /// when the delay ends.
        /// </summary>
        public async Task Delay(int ms)
        {
            await Task.Delay(ms);
            if (IsDisposed) await Mts.TaskAbort();  // 任务结束消息未处理，强制中断
        }

        #endregion

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Gbl.RunTime is cleared while the method runs, so a nested DebugTry call returns at once
        /// without running. Exceptions go to Error, and the finally block restores the flag.
        /// </summary>
        public void DebugTry(Action method)
        {
            if (!Gbl.RunTime) return;
            try
            {
                Gbl.RunTime = false;
                method();
            }
            catch (Exception ex)
            {
                Error(ex);
            }
            finally
            {
                Gbl.RunTime = true;
            }
        }

        /// <summary>
        /// Returns default(T) both when skipped and when the method throws, for example 0 for int
        /// or null for a reference type.
        /// </summary>
        public T DebugTry<T>(Func<T> method)
        {
            if (!Gbl.RunTime) return default(T);
            try
            {
                Gbl.RunTime = false;
                return method();
            }
            catch (Exception ex)
            {
                Error(ex);
                return default(T);
            }
            finally
            {
                Gbl.RunTime = true;
            }
        }

        /// <summary>
        /// Maps the base manager's counters and current cursor type onto the WinForms cursor of the
        /// page owner.
        /// </summary>
        public class CursorManager : CursorManagerBase
        {
            PageMng Page;

            public System.Windows.Forms.Cursor CurrentDisplay
            {
                // With no owner, reading gives null and setting does nothing.
                get { return Page.Owner == null ? null : Page.Owner.Cursor; }
                private set { if (Page.Owner != null) Page.Owner.Cursor = value; }
            }

            protected override void Inva()
            {
                // A wait count beats everything. AppStarting shows only over the Default type, so
                // Hand still wins over it. Any CursorType other than Default or Hand breaks into
                // the debugger and falls back to Default.
                if (WaitCount > 0) CurrentDisplay = Cursors.WaitCursor;
                else if (StartingCount > 0 && Current == CursorType.Default) CurrentDisplay = Cursors.AppStarting;
                else
                    switch (Current)
                    {
                        case CursorType.Default: CurrentDisplay = Cursors.Default; break;
                        case CursorType.Hand: CurrentDisplay = Cursors.Hand; break;
                        default: Gbl.Break(); CurrentDisplay = Cursors.Default; break;
                    }
            }

            public CursorManager(PageMng page)
            {
                Page = page;
            }
        }

        public sealed class AnimatController : IDisposable
        {
            /// <summary>
            /// Starting target tick period in seconds, about 0.016667; TimerWorking tunes its
            /// working copy wait60 from here.
            /// </summary>
            const double V60 = 1.0 / 60;
            readonly PageMng Page;
            /// <summary>
            /// One CtrlItem per control. Non-drawing updatables share the group whose Ctrl is null,
            /// and lookups use SingleOrDefault.
            /// </summary>
            List<CtrlItem> Items = new List<CtrlItem>();
            /// <summary>
            /// Sum of tick deltas since StartThread last reset it to zero.
            /// </summary>
            public float TotalGameSeconds;
            System.Threading.Thread Working;
            HiPerformenceCounter hpcWorking;
            /// <summary>
            /// Set by the UI-side callback when a tick finishes; the worker thread waits on it for
            /// at most 100 ms.
            /// </summary>
            System.Threading.AutoResetEvent Are = new System.Threading.AutoResetEvent(false);

            public AnimatController(PageMng page)
            {
                Page = page;
                Page.Add(this);
            }

            /// <summary>
            /// Returns the Doc of the first JvgDoc item bound to the control, or null when the
            /// control or such an item is absent.
            /// </summary>
            public JvgDoc GetDoc(Control ctrl)
            {
                CtrlItem ci = Items.FirstOrDefault(i => i.Ctrl == ctrl);
                return ci == null ? null : ci.OfType<Item.JvgDoc>().FirstOrDefault()?.Doc;
            }

            /// <summary>
            /// Goes into the null-control group, so it receives OnUpdate calls but is never drawn.
            /// </summary>
            public void BindUpdatable(IUpdate updatable)
            {
                Add(null, c => new Item.Updatable(c, updatable));
            }

            public void Bind(Control ctrl, JvgDoc doc)
            {
                Add(ctrl, c => new Item.JvgDoc(c, doc));
            }

            /// <summary>
            /// The default duration grows with distance: moving 300 px right and 400 px down gives
            /// sqrt(90000+160000)=500, so (500+200)/1200 ≈ 0.583 s. The awaited task ends when the
            /// Move item sets its event.
            /// </summary>
            public async Task MoveTo(Control ctrl, Point obj, float dur = -1)
            {
                await Add(ctrl, CreateMove).GetTask();

                // GetDuration runs while Add builds the item, before any movement, so ctrl.Left
                // and ctrl.Top are still the start position.
                Item.Move CreateMove(CtrlItem c) => new Item.Move(c, obj, GetDuration());
                float GetDuration()
                {
                    if (dur >= 0) return dur;
                    int rw = obj.X - ctrl.Left, rh = obj.Y - ctrl.Top;
                    return ((float)Math.Sqrt(rw * rw + rh * rh) + 200) / 1200;
                }
            }

            /// <summary>
            /// The divisor is 600 instead of 1200, so resizing takes twice as long as moving the
            /// same distance. Growing by 60×80 gives (100+200)/600 = 0.5 s.
            /// </summary>
            public async Task Sizing(Control ctrl, Size obj, float dur = -1)
            {
                await Add(ctrl, CreateSizing).GetTask();

                Item.Sizing CreateSizing(CtrlItem c) => new Item.Sizing(c, obj, GetDuration());
                float GetDuration()
                {
                    if (dur >= 0) return dur;
                    int rw = obj.Width - ctrl.Width, rh = obj.Height - ctrl.Height;
                    return ((float)Math.Sqrt(rw * rw + rh * rh) + 200) / 600;
                }
            }

            HiPerformenceCounter hpcUpdate; // Tick 至 Tick 的时间间隔

            /// <summary>
            /// Reads and discards the elapsed time, so the next tick delta counts only from this
            /// call.
            /// </summary>
            public void Reset() { hpcUpdate.ElapsedSecond(); }

            /// <summary>
            /// Each item undoes its own bindings before the group is dropped. Clearing Working lets
            /// the next Add, which sees a count of 1, start a fresh thread.
            /// </summary>
            public void Unbind(Control ctrl)
            {
                CtrlItem ctrlItem = Items.SingleOrDefault(i => i.Ctrl == ctrl);
                if (ctrlItem == null) return;
                foreach (Item ci in ctrlItem) ci.Unbind();
                Items.Remove(ctrlItem);
                if (Items.Count == 0) { Working?.Abort(); Working = null; }
            }

            /// <summary>
            /// Each Unbind removes the group at index 0, so the loop ends once every group is gone.
            /// </summary>
            void IDisposable.Dispose()
            {
                while (Items.Count > 0) Unbind(Items[0].Ctrl);
            }

            /// <summary>
            /// The items bound to one control, plus a flag that collapses several redraw requests
            /// into one Update call.
            /// </summary>
            class CtrlItem : List<Item>
            {
                public AnimatController Owner;
                public Control Ctrl;
                bool NeedUpdate;

                public CtrlItem(AnimatController owner, Control ctrl)
                {
                    Owner = owner;
                    Ctrl = ctrl;
                }

                /// <summary>
                /// NeedRedraw is cleared in finally, even if Invalidate throws. Update runs once
                /// after all docs are checked, forcing one synchronous paint for the control.
                /// </summary>
                public void OnDraw()
                {
                    foreach (Item.JvgDoc doc in this.OfType<Item.JvgDoc>())
                        if (doc.Doc.NeedRedraw == true) try { Ctrl.Invalidate(); NeedUpdate = true; } finally { doc.Doc.NeedRedraw = false; }
                    if (NeedUpdate) { Ctrl.Update(); NeedUpdate = false; }
                }

                public override string ToString() => this.Join(i => i.ToString(), ",");
            }

            /// <summary>
            /// OnUpdateAndDraw calls Data. It defaults to the item itself, which is why Move and
            /// Sizing implement IUpdate and pass null, while Updatable and JvgDoc pass the object
            /// to update.
            /// </summary>
            abstract class Item
            {
                protected CtrlItem Owner;
                protected Control Ctrl { get { return Owner.Ctrl; } }

                public IUpdate Data; // 通用获取接口
                protected AutoResetEvent Are; // 如果有等待当前动画结束的任务时才有效，平时为null！

                /// <summary>
                /// The wait runs on a thread-pool thread until a finishing Move or Sizing sets Are;
                /// in the shown code only those two set it.
                /// </summary>
                public async Task GetTask()
                {
                    if (Are != null) throw Gbl.Exception(); // 不能等待多个动画结束，因为事件只有一个。
                    Are = new AutoResetEvent(false);
                    await Task.Run<bool>(Are.WaitOne);
                }

                protected Item(CtrlItem owner, IUpdate data = null)
                {
                    Owner = owner;
                    Data = data ?? (IUpdate)this;
                }

                public virtual void Unbind() { }

                public class Updatable : Item
                {
                    public Updatable(CtrlItem owner, IUpdate updatable) : base(owner, updatable) { }
                    public override string ToString() => "Updatable";
                }

                /// <summary>
                /// Binds the page cursor and touch handling to the control, ties the document to
                /// it, and mirrors its ClientSize into the root as "width,height", for example
                /// "640,480". It also renders the document in the control's Paint.
                /// </summary>
                public class JvgDoc : Item
                {
                    public readonly Svg.JvgDoc Doc;
                    public JvgDoc(CtrlItem owner, Svg.JvgDoc doc) : base(owner, doc)
                    {
                        Doc = doc;
                        Svg.Cursor c = (Svg.Cursor)Owner.Owner.Page.Cursor;
                        c.Bind(Ctrl);
                        c.Initialize_Touch(Ctrl);
                        doc.BindingControl = Ctrl;
                        doc.Root.SetAttr("ClientSize", string.Format("{0},{1}", Ctrl.ClientSize.Width, Ctrl.ClientSize.Height));
                        Ctrl.SizeChanged += Ctrl_SizeChanged;
                        // When the control is disposed, this removes only this item; its CtrlItem
                        // stays in Items, and OnUpdateAndDraw skips disposed controls.
                        Ctrl.Disposed += (s, e) => Owner.Remove(this);
                        Ctrl.Paint += Ctrl_Paint;
                    }
                    /// <summary>
                    /// Reverses the document binding and detaches the two named handlers added in
                    /// the constructor.
                    /// </summary>
                    public override void Unbind()
                    {
                        base.Unbind();
                        Doc.BindingControl = null;
                        Ctrl.SizeChanged -= Ctrl_SizeChanged;
                        Ctrl.Paint -= Ctrl_Paint;
                    }

                    void Ctrl_SizeChanged(object sender, EventArgs e)
                    {
                        Control c = (Control)sender;
                        Doc.Root.SetAttr("ClientSize", string.Format("{0},{1}", c.ClientSize.Width, c.ClientSize.Height));
                    }

                    void Ctrl_Paint(object sender, PaintEventArgs e)
                    {
                        Doc.OnPaint(e.Graphics);
                    }

                    public override string ToString() => "(JvgDoc)" + Doc.Root.Id;
                }

                /// <summary>
                /// Linear move. Delta is pixels per second, and Curr stays a float so sub-pixel
                /// progress adds up across ticks instead of being lost to rounding each frame.
                /// </summary>
                public class Move : Item, IUpdate
                {
                    Point Obj;
                    PointF Curr, Delta;
                    float RemainSeconds;

                    public Move(CtrlItem owner, Point obj, float dur) : base(owner, null)
                    {
                        Obj = obj;
                        RemainSeconds = dur;

                        Curr = new PointF(Ctrl.Left, Ctrl.Top);
                        Delta = new PointF((Obj.X - Ctrl.Left) / dur, (Obj.Y - Ctrl.Top) / dur);
                    }

                    /// <summary>
                    /// With a 0.5 s duration and 1/60 s ticks, this runs about 30 times. The last
                    /// tick snaps to the exact target, removes the item and releases any awaiting
                    /// task.
                    /// </summary>
                    void IUpdate.OnUpdate(float elapse)
                    {
                        RemainSeconds -= elapse;
                        if (RemainSeconds <= 0)
                        {
                            Ctrl.Location = Obj;
                            // Removing during an update is possible because OnUpdateAndDraw
                            // iterates over ToArray copies.
                            Owner.Remove(this);
                            Are?.Set();
                        }
                        else
                        {
                            Curr = new PointF(Curr.X + Delta.X * elapse, Curr.Y + Delta.Y * elapse);
                            Ctrl.Location = new Point(Curr.X.Round(), Curr.Y.Round());
                        }
                    }

                    public override string ToString() => string.Format("{0}:{1}", "Move", Obj);
                }

                /// <summary>
                /// Same scheme as Move, applied to Size: a float Curr advanced by a per-second
                /// Delta, then a snap to Obj when time runs out.
                /// </summary>
                public class Sizing : Item, IUpdate
                {
                    Size Obj;
                    SizeF Curr, Delta;
                    float RemainSeconds;

                    public Sizing(CtrlItem owner, Size obj, float dur) : base(owner, null)
                    {
                        Obj = obj;
                        RemainSeconds = dur;

                        Curr = Ctrl.Size;
                        Delta = new SizeF((Obj.Width - Ctrl.Width) / dur, (Obj.Height - Ctrl.Height) / dur);
                    }

                    void IUpdate.OnUpdate(float elapse)
                    {
                        RemainSeconds -= elapse;
                        if (RemainSeconds <= 0)
                        {
                            Ctrl.Size = Obj;
                            Owner.Remove(this);
                            Are?.Set();
                        }
                        else
                        {
                            Curr = new SizeF(Curr.Width + Delta.Width * elapse, Curr.Height + Delta.Height * elapse);
                            Ctrl.Size = new Size(Curr.Width.Round(), Curr.Height.Round());
                        }
                    }

                    public override string ToString() => string.Format("{0}:{1}", "Sizing", Obj);
                }
            }

            public override string ToString()
            {
                if (Items.Count == 0) return "(无内容)";
                else return Items.Join(i => "{" + (i?.ToString()) + "}", ",");
            }

            /// <summary>
            /// The thread is a background thread, so it does not keep the process alive. hpcUpdate
            /// is created here, so tick deltas start from thread start.
            /// </summary>
            void StartThread()
            {
                TotalGameSeconds = 0;
                hpcUpdate = HiPerformenceCounter.Create();
                Working = new System.Threading.Thread(TimerWorking) { Name = "SvgUpdate", IsBackground = true };
                Working.Start();
            }

            /// <summary>
            /// Each loop waits out the rest of the target period, or flags the tick as late. It
            /// then runs the pass through Mts.Invoke and waits for Are. About once per accumulated
            /// second it tunes wait60 toward 60 ticks.
            /// </summary>
            void TimerWorking() // 线程处理
            {
                hpcWorking = HiPerformenceCounter.Create();
                double totalElipse = 0;
                double wait60 = V60;

                bool isInsideDoEvent = false; //【注意】此参数的判断非常巧妙。
                int callTimes = 0;
                int updateAndDraw = 0;
                double testIdleSeconds = 0;
                int testNoWait = 0;
                string testUpdateAnDrawMsg = null;

                while (true)
                {
                    #region 精确等待
                    double elipse = hpcWorking.ElapsedSecond();
                    double delay = wait60 - elipse;
                    // A late tick gets no sleep; instead the callback pumps pending messages with
                    // Application.DoEvents.
                    bool needDoEvent = delay <= 0;

                    if (needDoEvent) ++testNoWait; // 不必等待
                    else
                    {
                        elipse += hpcWorking.Wait(delay); // 进行等待
                        testIdleSeconds += delay;
                    }

                    totalElipse += elipse;
                    #endregion
                    #region 30ms.发送消息
                    try
                    {
                        Mts.Invoke(() => // 同步会发送消息
                        {
                            if (Page.IsDisposed) return;
                            if (Working.ThreadState == System.Threading.ThreadState.Aborted) return;
                            if (Working.ThreadState == System.Threading.ThreadState.AbortRequested) return;

                            if (needDoEvent)
                            {
                                // A callback that arrives while an earlier one is still inside
                                // DoEvents counts itself in updateAndDraw. It runs the update only
                                // when the count reaches 4, 9, 14 and so on.
                                if (isInsideDoEvent) // 如果正忙着重入处理
                                {
                                    if (updateAndDraw++ % 5 == 4)
                                        OnUpdateAndDraw();
                                    Are.Set();
                                    return;
                                }
                                try { isInsideDoEvent = true; Application.DoEvents(); }
                                finally { isInsideDoEvent = false; }
                            }
                            // A nonzero count means nested callbacks already did the updating, so
                            // the outer call only resets the count.
                            if (updateAndDraw == 0)
                            {
                                OnUpdateAndDraw();
                            }
                            else
                            {
                                testUpdateAnDrawMsg = Str.Joins(testUpdateAnDrawMsg, updateAndDraw.ToString());
                                updateAndDraw = 0;
                            }

                            Are.Set();
                        });
                    }
                    catch (ObjectDisposedException) { return; }
                    #endregion
                    if (!Are.WaitOne(100)) Console.WriteLine("主界面线程(100ms)已超时！"); // 等待主界面线程处理完成，同第三段

                    ++callTimes;
                    // The leftover above one second is kept for the next window. With 50 ticks in
                    // a window, wait60 drops by 0.0003; with 58 or 59 ticks it drops by 0.00004,
                    // and only while it is above 0.010. With 61 to 65 ticks it rises by 0.00007;
                    // above 65 ticks it rises by 0.0002.
                    if (totalElipse > 1.0)
                    {
                        testUpdateAnDrawMsg = null;

                        totalElipse -= 1;
                        if (callTimes != 60)
                        {
                            if (callTimes > 60)
                            {
                                wait60 += (callTimes > 65 ? 0.0002 : 0.00007);
                            }
                            else
                            {
                                if (wait60 > 0.010) wait60 -= callTimes > 57 ? 0.00004 : 0.00030;
                            }
                        }

                        callTimes = 0;
                        testIdleSeconds = 0;
                        testNoWait = 0;
                    }
                }
            }

            /// <summary>
            /// Every item gets the same delta. Groups with no control are updated but not drawn.
            /// Disposed or hidden controls are skipped entirely, so their animations do not
            /// advance. The inner ToArray copies let items remove themselves.
            /// </summary>
            void OnUpdateAndDraw()
            {
                float totalSeconds = (float)hpcUpdate.ElapsedSecond();
                TotalGameSeconds += totalSeconds;

                foreach (CtrlItem ctrlItem in Items.ToArray()) //【修正】ToArray【及时】避免OnUpdate方法在遍历期间修改Items
                    if (ctrlItem.Ctrl == null) // 不用绘图的控件
                    {
                        foreach (Item ci in ctrlItem.ToArray()) ci.Data.OnUpdate(totalSeconds);
                        continue;
                    }
                    else if (ctrlItem.Ctrl.IsDisposed || !ctrlItem.Ctrl.Visible)
                        continue;
                    else // 有画面的控件
                    {
                        foreach (Item ci in ctrlItem.ToArray()) ci.Data.OnUpdate(totalSeconds);
                        ctrlItem.OnDraw();
                    }
            }

            /// <summary>
            /// Creates the control's group when missing and passes the group to func, so the new
            /// item can reach its control. The thread starts only when this adds the first group.
            /// </summary>
            ITEM Add<ITEM>(Control ctrl, Func<CtrlItem, ITEM> func) where ITEM : Item
            {
                CtrlItem ctrlItem = Items.SingleOrDefault(c => c.Ctrl == ctrl);
                ITEM item;
                if (ctrlItem == null)
                {
                    ctrlItem = new CtrlItem(this, ctrl);
                    ctrlItem.Add(item = func(ctrlItem));
                    Items.Add(ctrlItem);
                    if (Items.Count == 1) StartThread();
                }
                else
                    ctrlItem.Add(item = func(ctrlItem));
                return item;
            }
        }
    }
}
