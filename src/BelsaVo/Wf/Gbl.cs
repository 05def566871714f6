/*
 * Static services for the WinForms side of the program. Initialise ties the main form to a PageMng
 * through Def.Log, creates the shared IconMng and sets the window title from the assembly's title
 * attribute, so it must run before Page, Asql, Icon or MainTitle are used. Message box helpers
 * parent each dialog to the form chosen by FindModulForm. The class also holds ping-based network
 * checks, process-name helpers and geometry helpers that fit a client size into a parent size.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BelsaVo.Wf
{
    public class Gbl : BelsaVo.Gbl
    {
        [DllImport("user32", EntryPoint = "GetActiveWindow")]
        private static extern IntPtr GetActiveWindow();
        [DllImport("kernel32.dll", EntryPoint = "TerminateProcess")]
        private static extern bool TerminateProcess(IntPtr handle, int exitCode);

        public static PageMng Page { get; set; }
        /// <summary>
        /// Reads through Page, so it throws NullReferenceException until Initialise has set Page.
        /// </summary>
        public static AsyncSql Asql => Page.Asql;

        public static string ProcessName
        {
            get
            {
                var pn = Process.GetCurrentProcess().ProcessName;
                // A name such as "App.vshost" becomes "App": the suffix ".vshost" is 7 characters
                // long, and cutting them leaves the plain process name.
                if (pn.EndsWith(".vshost")) pn = pn.Substring(0, pn.Length - 7);
                return pn;
            }
        }

        /// <summary>
        /// Set only through SetDefaultFormTitle; MainTitle adds the version to it each time it is
        /// read.
        /// </summary>
        static string titleWithoutVersion;

        public static string MainTitle
        {
            get
            {
                var t = titleWithoutVersion + " V" + Def.ProductVersion;
                if (IsDebug)
                    t = t.JoinBracket("运行环境:" + 运行环境);
                return t;
            }
        }
        public static string MessageBoxTitle => Def.ProductName + " V" + Def.ProductVersion;
        public static void SetDefaultFormTitle(string text) { titleWithoutVersion = text; }

        public static StringFormat CenterStringFormat { get; private set; }

        static Gbl()
        {
            CenterStringFormat = AlignTypeEx.GetStringFormat(StringAlignment.Center, StringAlignment.Center, false);
            // Assigning FormatFlags replaces any flags GetStringFormat set, so only NoWrap is
            // left.
            CenterStringFormat.FormatFlags = StringFormatFlags.NoWrap;
        }

        /// <summary>
        /// Passing true with a null culture makes both suffix checks case-insensitive under the
        /// current culture.
        /// </summary>
        public static bool IsSetupProgram
            => ProcessName.EndsWith("Setup", true, null) ||
                ProcessName.EndsWith("Upgrade", true, null);


        public static bool Initialize_检测网络状态(string url)
        {
            var ping = new Ping();
            var tick = Environment.TickCount;
            PingReply reply = null;
            // The ping times out after 1500 ms; any exception is swallowed and leaves reply null,
            // which counts as a failure.
            try { reply = ping.Send(url, 1500); }
            catch { }
            var r = reply != null && reply.Status == IPStatus.Success;
            // The elapsed TickCount milliseconds are written to the console on both success and
            // failure; a failure also names the ping status, or says no connection when there was
            // no reply at all.
            var msg = "检测网络时间(" + url + ")：" + (Environment.TickCount - tick);
            if (!r)
                msg += " =>失败 " + (reply == null ? "网络无法连接" : reply.Status.ToString());
            Console.WriteLine(msg);
            return r;
        }
        /// <summary>
        /// Returns null when the main host answers and sets Is外网连接 from that result. Otherwise it
        /// pings a second, general host so the message can tell "main service unreachable" apart
        /// from "no internet at all".
        /// </summary>
        public static string Initialize_确认丹朱网络状态()
        {
            Is外网连接 = Initialize_检测网络状态(BelsaVo.Net.SocketBase.DzMainUrl);
            if (Is外网连接) return null;
            if (Initialize_检测网络状态("www.qq.com"))
                return "很抱歉！你的电脑目前无法连接到丹朱网络，请稍后再重新尝试，谢谢！";
            else
                return "你的电脑目前无法连接到互联网，请检查网络状态后再重试！";
        }



        public class IconMng : IDisposable
        {
            public ImageList ImageList = new ImageList();

            /// <summary>
            /// The image key defaults to the resource name when no key is given.
            /// </summary>
            public void ReadBmp(ResKey rk, string key = null) => ImageList.Images.Add(key ?? rk.Name, rk.ReadBitmap());

            public IconMng()
            {
                ImageList.ColorDepth = ColorDepth.Depth32Bit;
                // Default size for the master list; CreateImageList builds copies with a size
                // taken from a control's font.
                ImageList.ImageSize = new Size(64, 64); //默认
            }

            public Bitmap this[string key] => (Bitmap)ImageList.Images[key];


            public ImageList CreateImageList(Font font)
            {
                // The icon edge grows with the font: for a 9 pt font, h = 0.9 × 9 + 0.9 = 9.0, and
                // 9.0 × 16/9 = 16, giving 16×16 icons.
                Size cad()
                {
                    var w = 16f / 9;
                    var h = 0.9f * font.Size + 0.90000004f;
                    var size = (h * w).Round();
                    return new Size(size, size);
                }

                var imageList = new ImageList();
                imageList.ColorDepth = ColorDepth.Depth32Bit;
                imageList.ImageSize = cad();

                // Keys come from this instance, but bitmaps are read from Gbl.Icon; when called on
                // Gbl.Icon, both are the same list.
                foreach (var key in ImageList.Images.Keys)
                    imageList.Images.Add(key, Gbl.Icon.ImageList.Images[key]);

                return imageList;
            }

            /// <summary>
            /// Gives the tree view a font-sized copy of the shared icons. Images already on the
            /// view are kept only when their key is not already used, so shared icons win on
            /// duplicate keys. The new list is added to the control's page.
            /// </summary>
            public void InitImageList(TreeView tv)
            {
                // A null control is ignored and no image list is built.
                if (tv == null) return;

                var imageList = CreateImageList(tv.Font);

                if (tv.ImageList != null)
                {
                    foreach (var key in tv.ImageList.Images.Keys)
                    {
                        if (!imageList.Images.ContainsKey(key))
                            imageList.Images.Add(key, tv.ImageList.Images[key]);
                    }
                }
                tv.GetPage().Add(imageList);
                tv.ImageList = imageList;
            }
            /// <summary>
            /// Does the same for a ListView, working on its SmallImageList only.
            /// </summary>
            public void InitImageList(ListView lv)
            {
                if (lv == null) return;

                var imageList = CreateImageList(lv.Font);

                if (lv.SmallImageList != null)
                {
                    foreach (var key in lv.SmallImageList.Images.Keys)
                    {
                        if (!imageList.Images.ContainsKey(key))
                            imageList.Images.Add(key, lv.SmallImageList.Images[key]);
                    }
                }
                lv.GetPage().Add(imageList);
                lv.SmallImageList = imageList;
            }


            /// <summary>
            /// Disposes every bitmap held in ImageList and empties it; the ImageList object itself
            /// is left as it is.
            /// </summary>
            public void Dispose()
            {
                foreach (Image img in ImageList.Images)
                    img.Dispose();
                ImageList.Images.Clear();
            }

        }

        public static IconMng Icon { get; private set; }
        public static void Initialise(System.Windows.Forms.Form mainForm, PageMng page)
        {
            // Without an explicit page, the main form must implement IPage, or the cast throws
            // InvalidCastException.
            Def.Log = page ?? ((IPage)mainForm).Page;
            Initialise(mainForm);
        }
        public static void Initialise(System.Windows.Forms.Form mainForm)
        {
            // Mts.InitAsForm runs first, because the title step reads Mts.MainForm.
            Mts.InitAsForm((Form)mainForm);

            // If Def.Log is not a PageMng, this cast throws; if it is null, the check below throws
            // Gbl.Exception instead.
            Page = (PageMng)Def.Log;

            if (Page == null)
                throw Exception();

            Icon = new IconMng();
            Page.Add(Icon);

            FirstTimeRunning = Ad.Product.Config.BoolDefTrue("FirstTime");
            // As soon as the flag reads true, the key is set to "F", so it is stored during the
            // first run itself.
            if (FirstTimeRunning)
                Ad.Product.SetConfigValue("FirstTime", "F");

            try
            {
                var type = Mts.MainForm.GetType();
                var asm = Assembly.GetAssembly(type);
                var arr = (AssemblyTitleAttribute[])asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), true);
                if (arr.Length == 0)
                    throw Exception("未定义Title！");

                SetDefaultFormTitle(arr[0].Title);
                Mts.MainForm.Text = MainTitle;
            }
            catch (Exception ex)
            {
                // Title errors are reported instead of thrown, so a missing AssemblyTitleAttribute
                // leaves the form text unchanged and Initialise still finishes.
                Error(ex);
            }
        }


        public static void Show(string msg)
        {
            // When RunTime is false, the message is dropped and no dialog appears.
            if (RunTime)
                MessageBox.Show(FindModulForm(), msg, MessageBoxTitle);
        }

        [DebuggerNonUserCode]
        public static bool ShowYesNo(string msg) => MessageBox.Show(FindModulForm(), msg, MessageBoxTitle, MessageBoxButtons.YesNo) == DialogResult.Yes;
        [DebuggerNonUserCode]
        public static bool? ShowYesNoCancel(string msg)
        {
            var r = MessageBox.Show(FindModulForm(), msg, MessageBoxTitle, MessageBoxButtons.YesNoCancel);
            // Cancel, including closing the box, maps to null; No maps to false.
            if (r == DialogResult.Cancel) return null;
            return r == DialogResult.Yes;
        }

        [DebuggerNonUserCode]
        public static bool ShowRetryCancel(string msg) => MessageBox.Show(FindModulForm(), msg, MessageBoxTitle, MessageBoxButtons.RetryCancel) == DialogResult.Retry;
        public static bool ShowOKCancel(string msg) => MessageBox.Show(FindModulForm(), msg, MessageBoxTitle, MessageBoxButtons.OKCancel) == DialogResult.OK;


        /// <summary>
        /// Walks the open forms from the most recently opened back to the first. It returns the
        /// first one, other than the main form, that is on the calling thread and is modal or is
        /// the active window; if none qualifies, it falls back to the main form.
        /// </summary>
        static System.Windows.Forms.Form FindModulForm()
        {
            var fs = Application.OpenForms;

            for (int i = fs.Count - 1; i >= 0; i--)
            {
                var f = fs[i];
                if (f != Mts.MainForm) // 不会是主窗体
                    if (!f.InvokeRequired)
                        if (f.Modal || GetActiveWindow() == f.Handle) // 激活者
                            return f;
            }

            return Mts.MainForm;
        }

        /// <summary>
        /// Ends every process with the given name through the native call, with exit code 0; no
        /// managed cleanup runs in those processes.
        /// </summary>
        public static void TerminateProcess(string processName) //非托管
        {
            var ps = Process.GetProcessesByName(processName);
            foreach (var p in ps)
                TerminateProcess(p.Handle, 0);
        }

        //呼叫者的Parent
        public static (Point pos, float scale) 获取最合适的显示区域_等比方式(Size parent, Size client)
        {
            // Fits client inside parent without changing its shape and centres it along the axis
            // that has space left over.
            var pos = Point.Empty;
            float scale;

            // The products compare the two aspect ratios without division. Parent 800×600 and
            // client 400×400 give 320000 > 240000, so the parent is wider: scale = 600/400 = 1.5
            // and X = (800 − 600)/2 = 100.
            if (parent.Width * client.Height > parent.Height * client.Width)
            {
                scale = (float)parent.Height / client.Height;
                pos.X = (int)((parent.Width - client.Width * scale) / 2);
            }
            else if (parent.Width * client.Height < parent.Height * client.Width)
            {
                scale = (float)parent.Width / client.Width;
                pos.Y = (int)((parent.Height - client.Height * scale) / 2);
            }
            else
            {
                // Equal aspect ratios give a zero offset; either ratio yields the same scale.
                scale = (float)parent.Height / client.Height;
            }

            return (pos, scale);
        }

        public static (PointF pos, float scale) 获取最合适的显示区域_等比方式(SizeF parent, SizeF client)
        {
            var pos = PointF.Empty;
            float scale;

            if (parent.Width * client.Height > parent.Height * client.Width)
            {
                scale = parent.Height / client.Height;
                // The offset is cut to a whole number by the int cast, even though PointF could
                // hold the fraction.
                pos.X = (int)((parent.Width - client.Width * scale) / 2);
            }
            else if (parent.Width * client.Height < parent.Height * client.Width)
            {
                scale = parent.Width / client.Width;
                pos.Y = (int)((parent.Height - client.Height * scale) / 2);
            }
            else
            {
                scale = parent.Height / client.Height;
            }

            return (pos, scale);
        }

        /// <summary>
        /// Scales width and height separately, but neither axis may exceed the other's scale by
        /// more than wmax or hmax. Only the capped axis is centred.
        /// </summary>
        public static (PointF pos, float scaleW, float scaleH) 获取最合适的显示区域_允许拉伸(SizeF parent, SizeF client, float wmax = 1.15f, float hmax = 1.08f)
        {
            var scaleW = parent.Width / client.Width;
            var scaleH = parent.Height / client.Height;
            // Parent 1000×500 and client 400×400 give scaleW 2.5 and scaleH 1.25. Since 2.5 > 1.25
            // × 1.15, width is capped at 1.4375 and X = (1000 − 575)/2 = 212.5.
            if (scaleW > scaleH * wmax)
            {
                var posX = (parent.Width - scaleH * wmax * client.Width) / 2;
                return (new PointF(posX, 0), scaleH * wmax, scaleH);
            }

            if (scaleH > scaleW * hmax)
            {
                var posY = (parent.Height - scaleW * hmax * client.Height) / 2;
                return (new PointF(0, posY), scaleW, scaleW * hmax);
            }
            {
                // Both ratios are within their limits, so the client is stretched to fill the
                // parent exactly.
                return (new PointF(0, 0), scaleW, scaleH);
            }
        }


    }

}
