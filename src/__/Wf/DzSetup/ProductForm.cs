/*
 * The main window lists one Product control for each entry of Program.ProductElm in the upper
 * panel, and it does so only after a network check succeeds. A named mutex allows a single
 * instance. If the name is already taken, the constructor retries once after a second, then brings
 * the existing window forward and exits the process. A centred loading control stays visible until
 * products are added. The status-strip links open an FAQ page and a key-entry dialog that installs
 * or runs the matching product.
 */
namespace BelsaVo.Wf.DzSetup
{
    using System;
    using System.Drawing;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.Threading;

    public partial class ProductForm : BaseForm
    {
        /// <summary>
        /// These Win32 imports are used only to restore and focus a window that is already running.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        static extern IntPtr FindWindow(String lpClassName, String lpWindowName);
        [DllImport("User32.dll", EntryPoint = "ShowWindowAsync")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        const int WS_SHOWNORMAL = 1;

        /// <summary>
        /// Searches Panel1 in order and skips non-Product children such as the loading control.
        /// Returns the first match by key, or null.
        /// </summary>
        public Product GetProduct(string productKey)
        {
            foreach (Control item in splitContainer1.Panel1.Controls)
            {
                var product = item as Product;
                if (product != null && product.ProductKey == productKey)
                    return product;
            }
            return null;
        }
        LoadingControl loadingControl;
        /// <summary>
        /// The mutex is held in a field for the form's lifetime, so the name stays taken while this
        /// window is open.
        /// </summary>
        Mutex mutex;

        public ProductForm()
        {
            bool createdNew;
            mutex = new Mutex(false, Gbl.ProductKey + "_ProductForm", out createdNew);
            if (!createdNew)
            {
                mutex.Close();
                // Waits once so that an instance which is just closing can release the name before
                // the second check.
                Thread.Sleep(1000);
                mutex = new Mutex(false, Gbl.ProductKey + "_ProductForm", out createdNew);
                if (!createdNew)
                {
                    mutex.Close();
                    // The window is found by a title equal to Application.ProductName.
                    IntPtr hWnd = FindWindow(null, Application.ProductName);
                    ShowWindowAsync(hWnd, WS_SHOWNORMAL);
                    SetForegroundWindow(hWnd);
                    // Exits the whole process before Gbl.Initialise or any UI setup runs.
                    Environment.Exit(0);
                }
            }
            Gbl.Initialise(this);
            InitializeComponent();
            // The width is a 600-pixel content area plus the width of a vertical scrollbar.
            this.ClientSize = new Size(600 + SystemInformation.VerticalScrollBarWidth, 550);
            // With SplitterWidth 1, Panel2 ends up exactly as tall as the status strip. For
            // example, 550 − 26 − 1 = 523 leaves 26.
            splitContainer1.SplitterDistance = splitContainer1.Height - statusStrip1.Height - 1;

            // loading
            loadingControl = new LoadingControl();
            loadingControl.Parent = splitContainer1.Panel1;
            loadingControl.Location = new Point(
                (splitContainer1.Panel1.ClientSize.Width - loadingControl.Width) / 2,
                (splitContainer1.Panel1.ClientSize.Height - loadingControl.Height) / 2);

            Text = Gbl.MainTitle;
        }


        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Invoker.RunWorker(Run加载页面内容);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Any resize is undone immediately, so the client size stays fixed.
            this.ClientSize = new Size(600 + SystemInformation.VerticalScrollBarWidth, 550);
        }

        void Run加载页面内容()
        {
            // On failure only a message is shown; the loading control stays visible and no
            // products are listed.
            var err = Gbl.Initialize_确认丹朱网络状态();
            if (err != null)
            {
                MessageBox.Show(err, "网络连接失败");
                return;
            }

            // Products are stacked with a 2-pixel gap. With 80-pixel rows, they are placed at y =
            // 0, 82, 164.
            Invoker.Wait(() =>
            {
                loadingControl.Visible = false;
                var y = 0;
                foreach (var item in Program.ProductElm)
                {
                    var prod = new Product(item);
                    prod.Parent = splitContainer1.Panel1;
                    prod.Location = new Point(0, y);
                    y += prod.Height + 2;
                    // Pumping messages and pausing 100 ms makes each row appear in turn.
                    Application.DoEvents();
                    Thread.Sleep(100);
                }

            });
        }

        private void lbl软件常见问题_Click(object sender, EventArgs e)
        {
            Process.Start("explorer.exe", "http://www.faq-site.example/faq/");
        }

        private void lbl安装软件_Click(object sender, EventArgs e)
        {
            // A cancelled dialog does nothing. An unknown key gets a notice. A known key offers to
            // run the product if it is installed, and to install it otherwise.
            var frm = new InputForm();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                var prod = GetProduct(frm.ProductKey);
                if (prod == null)
                {
                    MessageBox.Show(this, "没有找到对应的软件，如有需要请联系我们的技术客服！");
                    return;
                }
                if (prod.Is已安装软件)
                {
                    if (MessageBox.Show(this, prod.DisplayName + "已安装，是否立即运行此软件？", "运行软件", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        prod.Run运行软件();
                }
                else
                {
                    if (MessageBox.Show(this, prod.DisplayName + "尚未安装，是否立即安装此软件？", "安装软件", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        prod.Run立即安装();
                }
            }
        }
    }
}
