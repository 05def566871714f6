/*
 * Entry point and main window of the launcher. Main attaches an assembly resolver, allows one
 * instance per executable path and starts the form. OnLoad reads a Run, Setup or Upgrade command
 * line with a product key. It then runs an installed product directly, opens a setup or upgrade
 * form, or shows the tabbed UI. The CurrTab setter swaps the SVG content under each tab, and
 * 切换页面并安装 and 切换页面并运行Wj let page elements jump to a tab and act on its ProductElm. Page errors and
 * unhandled exceptions are written to tb信息.
 */
using System;
using System.Linq;
using System.Threading;
using BelsaVo.Wf;
using static BelsaVo.GblRes2;
using System.Windows.Forms;
using static BelsaVo.Wj.ClientSocket;
using System.Runtime.InteropServices;
using System.Drawing;

namespace BelsaVo.Svg.Ds
{
  public class MainForm : BelsaVo.Wf.Form
  {
    /// <summary>
    /// Kept in a static field for the whole process so the named mutex handle stays open while this
    /// instance runs.
    /// </summary>
    private static Mutex mutex = null;

    /// <summary>
    /// Used with GetClassLong in OnLoad to OR CS_DropSHADOW into the window class style selected by
    /// GCL_STYLE.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SetClassLong", CharSet = CharSet.Auto)]
    public static extern int SetClassLong(nint hwnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll", EntryPoint = "GetClassLong", CharSet = CharSet.Auto)]
    public static extern int GetClassLong(nint hwnd, int nIndex);

    /// <summary>
    /// The resolver is attached first so DLLs stored under ResRoot can load. The single-instance
    /// check may end the process before any form is built.
    /// </summary>
    [STAThread]
    private static void Main(params string[] args)
    {
      AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      var exeFileFullName = System.Windows.Forms.Application.ExecutablePath;
      Run检查是否有其他Ds正在运行(exeFileFullName, args);
      Application.Run(new MainForm(args));
    }

    /// <summary>
    /// The mutex name is Def.ProductKey, which is "Ds" by now, plus "_Main_" plus a hash of the
    /// executable path. If the mutex already exists, the method waits 500 ms and tries once more.
    /// When both tries find it taken, a "Run &lt;key&gt;" command line for an installed product
    /// still launches that product. Otherwise a message is shown, and the process exits either way.
    /// </summary>
    private static void Run检查是否有其他Ds正在运行(string exePath, string[] args)
    {
      // Casting to uint keeps a negative hash from putting a minus sign into the name.
      uint uuu = (uint)exePath.GetHashCode();
      var mutexStr = Def.ProductKey + "_Main_" + uuu;
      bool createdNew;
      mutex = new Mutex(false, mutexStr, out createdNew);
      if (!createdNew)
      {
        mutex.Close();
        System.Threading.Thread.Sleep(500);
        mutex = new Mutex(false, mutexStr, out createdNew);
        if (!createdNew)
          mutex.Close();
      }

      if (!createdNew)
      {
        if (args.Length == 2 && args[0] == "Run")
        {
          var productHelper = new ProductHelper_Wj(args[1]);
          if (productHelper.Is已安装)
          {
            productHelper.直接运行软件();
            Environment.Exit(0);
            return;
          }
        }
        System.Windows.Forms.MessageBox.Show("程序正在运行，请等待另一个程序完成。");
        Environment.Exit(0);
      }
    }

    private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
      var assemblyName = args.Name.Split(',')[0];
      if (assemblyName.EndsWith(".resources") ||
          assemblyName.EndsWith(".mshtml") ||
          assemblyName.StartsWith("System.") ||
          assemblyName.StartsWith("mscorlib."))
      {
        return null;
      }
      var dataElm = ResRoot.FindData("Dll." + assemblyName);
      if (dataElm == null) return null;
      var fileName = dataElm.FullPath;
      if (!System.IO.File.Exists(fileName))
      {
        BelsaVo.Gbl.Break();
        return null;
      }
      return System.Reflection.Assembly.LoadFrom(fileName);
    }

    private string[] args = null;
    private System.Drawing.Point formPoint = System.Drawing.Point.Empty;
    /// <summary>
    /// The product keys accepted by the Setup and Upgrade command lines. For any key not in this
    /// list, OnLoad falls through to the normal UI.
    /// </summary>
    public static string[] Products = new[] { "Wj1", "Wj2", "Wj3", "Wj4", "Wj5", "Wj6", "Wj1A", "Wj1B", "Xj1", "Xj2", "Yj1", "Yj2", "Yj3", "Wn", "Cy", "Dt" };

    /// <summary>
    /// Runs before Main, because Main is a static member of this class, so the mutex name already
    /// sees ProductKey "Ds".
    /// </summary>
    static MainForm()
    {
      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
      BelsaVo.Def.ProductKey = "Ds";
      BelsaVo.Def.Namespace = "BelsaVo.Svg.Ds";
    }

    private JvgDoc Doc;
    private LayoutElm Root => (LayoutElm)Doc.Root;
    /// <summary>
    /// Set only by a "Run" command line for a trial Wj product. OnLoad then opens the 围棋 tab and
    /// runs that product instead of showing the home tab.
    /// </summary>
    private string 需激活ProductKey;

    private FrameButtonElm currTab;
    public MainForm(string[] args)
    {
      BelsaVo.Wf.Gbl.Initialise(this, null);
      InitializeComponent();

      Opacity = 0; // 瞬间下载，快速运行，程序启动时有闪烁，因此先隐藏。Hide在OnLoad事件调用。
      Page.MessageUI = tb信息;
      Page.PromptOccur += Page_ErrorOccur;
      Page.ErrorOccur += msg => Page_ErrorOccur("[E]" + msg);
      Text = Gbl.MainTitle;
      Doc = Page.ReadSvgRk<LayoutElm>(RK.UI.Layout, () => new LayoutElm()).Doc;

      this.args = args;
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // BeginInvoke defers this work until OnLoad has returned. The form is hidden, made opaque
      // again, and shown only on the paths that reach base.Show. The Setup and Upgrade paths leave
      // it hidden.
      BeginInvoke(new Action(() =>
      {
        Hide();
        Opacity = 1;
        Gbl.Initialize_确认丹朱网络状态();
        // Without an outside connection, only the "Run" shortcut for an installed product works.
        // Otherwise the bare layout, with just the title and close button wired and no tab
        // handlers, is shown together with the network error.
        if (Gbl.Is外网连接)
        {
          // The arguments are "/verysilent" plus the command line in switch form. For example,
          // args Run Wj1 give "/verysilent /Run=Wj1". With any other argument count the added part
          // is null, so only "/verysilent" is passed.
          SuData.同步更新检测(Page,
             "/verysilent" + (args.Length == 2 ? " /" + args[0] + "=" + args[1] : null),
             () =>
             {
               var waitingForm = new WaitingForm();
               waitingForm.Show();
             });
        }
        else
        {
          if (args.Length == 2 && args[0] == "Run")
          {
            var productHelper = new ProductHelper_Wj(args[1]);
            if (productHelper.Is已安装)
            {
              productHelper.直接运行软件();
              Environment.Exit(0);
              return;
            }
          }
          if (Environment.OSVersion.Platform == PlatformID.Win32NT) SetClassLong(this.Handle, GCL_STYLE, GetClassLong(this.Handle, GCL_STYLE) | CS_DropSHADOW);
          Page.Animator.Bind(noBackgroundPanel1, Doc);
          Root.z标题.Text = Gbl.MainTitle;
          Root.z关闭.Clicked += btn => Close();
          base.Show();
          Activate();

          Page_ErrorOccur_网络连接失败();
          return;
        }

        // "Run <key>" for a trial Wj product defers to the 围棋 tab, and for any other installed
        // product it runs the product and exits. "Setup <key>" and "Upgrade <key>" open their own
        // form when the key is in Products. Every other case falls through to the normal UI.
        if (args.Length == 2)
        {
          if (args[0] == "Run")
          {
            var productHelper = new ProductHelper_Wj(args[1]);
            if (productHelper.IsWj产品 && productHelper.Is试用版)
            {
              需激活ProductKey = args[1];
            }
            else if (productHelper.Is已安装)
            {
              productHelper.直接运行软件();
              Environment.Exit(0);
              return;
            }
          }
          else if (args[0] == "Setup")
          {
            var productKey = args[1];
            // Strips the Setup part, so "Wj2Setup" becomes "Wj2". The bare key "Setup" is left
            // unchanged.
            if (productKey != "Setup" && productKey.EndsWith("Setup")) productKey = productKey.Replace("Setup", "");
            if (Products.Contains(productKey))
            {
              var setupForm = new SetupForm(productKey);
              setupForm.Show();
              return;
            }
          }
          else if (args[0] == "Upgrade")
          {
            if (Products.Contains(args[1]))
            {
              var upgradeForm = new UpgradeForm(args[1]);
              upgradeForm.Show();
              return;
            }
          }
        }
        if (Environment.OSVersion.Platform == PlatformID.Win32NT) SetClassLong(this.Handle, GCL_STYLE, GetClassLong(this.Handle, GCL_STYLE) | CS_DropSHADOW);
        Page.Animator.Bind(noBackgroundPanel1, Doc);
        Root.z标题.Text = Gbl.MainTitle;
        Root.z关闭.Clicked += btn => Close();
        // Tab clicks only assign CurrTab. Its setter does the swapping and can refuse the change
        // while an install is running.
        Root.z选项卡_首页.Clicked += btn => CurrTab = Root.z选项卡_首页;
        Root.z选项卡_围棋.Clicked += btn => CurrTab = Root.z选项卡_围棋;
        Root.z选项卡_中象.Clicked += btn => CurrTab = Root.z选项卡_中象;
        Root.z选项卡_国象.Clicked += btn => CurrTab = Root.z选项卡_国象;
        if (需激活ProductKey == null)
        {
          CurrTab = Root.z选项卡_首页;
        }
        else
        {
          切换页面并运行Wj(需激活ProductKey);
        }

        base.Show(); // 使程序正常显示
        Activate();
      }));
    }

    /// <summary>
    /// Maps the key to its tab and to the id of its ProductElm there. "Wn" is on 首页, Wj keys are on
    /// 围棋, Xj keys are on 中象, and every other key (for example "Yj1" or "Cy") is on 国象. This gives
    /// ids such as "围棋.Wj3", whose element then starts its download.
    /// </summary>
    public void 切换页面并安装(string productKey)
    {
      string tabAndId;
      if (productKey == "Wn")
      {
        CurrTab = Root.z选项卡_首页;
        tabAndId = "首页.Wn";
      }
      else if (productKey.StartsWith("Wj"))
      {
        CurrTab = Root.z选项卡_围棋;
        tabAndId = "围棋." + productKey;
      }
      else if (productKey.StartsWith("Xj"))
      {
        CurrTab = Root.z选项卡_中象;
        tabAndId = "中象." + productKey;
      }
      else
      {
        CurrTab = Root.z选项卡_国象;
        tabAndId = "国象." + productKey;
      }
      var productElm = Root.ById<ProductElm>(tabAndId);
      productElm.Do立即下载();
    }

    /// <summary>
    /// Always switches to the 围棋 tab, so the key must name a ProductElm under 围棋. That element's
    /// Do运行软件 is called, which subclasses may override.
    /// </summary>
    public void 切换页面并运行Wj(string productKey)
    {
      CurrTab = Root.z选项卡_围棋;
      var productElm = Root.ById<ProductElm>("围棋." + productKey);
      productElm.Do运行软件();
    }

    private void noBackgroundPanel1_MouseMove(object sender, MouseEventArgs e)
    {
      // Point.Empty means no drag is in progress.
      if (formPoint.IsEmpty) return;
      var p = Control.MousePosition;
      // Keeps the grab offset under the cursor. For example, a press at client (100,10) with the
      // cursor now at screen (600,400) puts the form at (500,390).
      p.Offset(-formPoint.X, -formPoint.Y);
      this.Location = p;
    }

    private void noBackgroundPanel1_MouseDown(object sender, MouseEventArgs e)
    {
      var p = this.PointToClient(MousePosition);
      // A drag starts only in the top strip: Y below 30 and X between 20 and 620 of the 720-wide
      // client area.
      if (p.Y < 30 && p.X.Between(20, 620))
        formPoint = p;
    }

    private void noBackgroundPanel1_MouseUp(object sender, MouseEventArgs e)
    {
      formPoint = System.Drawing.Point.Empty;
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);
      // F4 toggles the message box. The error texts tell the user to press it to recover.
      if (e.KeyCode == Keys.F4)
      {
        tb信息.Visible = !tb信息.Visible;
      }
    }

    /// <summary>
    /// Only messages starting with "[E]" are shown, which are the ones coming from ErrorOccur;
    /// untagged PromptOccur messages are dropped. Substring(3) removes the tag before display.
    /// </summary>
    private void Page_ErrorOccur(string obj)
    {
      // 常见软件运行时异常
      if (obj.StartsWith("[E]"))
      {
        tb信息.Visible = true;
        tb信息.Prompt("很抱歉，程序运行时已发生常规性的错误！");
        tb信息.Prompt("请检查电脑的运行时环境（如网络，内存等），你可以按F4键尝试恢复。");
        tb信息.Prompt(obj.Substring(3));
      }
    }

    private void Page_ErrorOccur_网络连接失败()
    {
      // 常见软件运行时异常
      tb信息.Visible = true;
      tb信息.Prompt("很抱歉，程序连接网络失败！");
      tb信息.Prompt("请检查电脑的网络连接是否正常，网络连接正常后再重启软件。");
    }

    /// <summary>
    /// Terminating and non-terminating exceptions get different texts; the exception's own details
    /// are not shown. When Mts.InvokeRequired is true, the lines go to a MessageBox. Otherwise they
    /// are written to the main form's tb信息.
    /// </summary>
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      string[] array = e.IsTerminating
        ? new[] { "很抱歉，程序运行时已发生严重的错误！", "请把错误信息反馈给弈友园地在线客服，并尽快重启程序。" }
        : new[] { "很抱歉，程序运行时已发生不可预料的错误！", "某些操作可能已被终止，你可以按F4键尝试恢复。" };
      if (Mts.InvokeRequired)
      {
        MessageBox.Show(array.JoinCR());
      }
      else
      {
        array.ForEach(((MainForm)Mts.MainForm).tb信息.Prompt);
      }
    }

    /// <summary>
    /// Re-selecting the current tab does nothing. Leaving a tab is refused while any of its
    /// ProductElms is installing. Otherwise the old button is reset, its content group (the element
    /// with the same id as the button) is cleared, and any open 激活 element is closed. Then the new
    /// tab's content is loaded from its RK.UI resource. Tab button ids must match the content group
    /// ids and the case labels below.
    /// </summary>
    private FrameButtonElm CurrTab
    {
      get { return currTab; }
      set
      {
        if (currTab == value) return;
        if (currTab != null)
        {
          if (Is有软件正在安装())
          {
            BelsaVo.Wf.Gbl.Show("正在安装软件，无法切换页面！");
            return;
          }
          currTab.BtnStatus = BtnState.Normal;
          Root.ById(currTab.Id).Clear();
        }

        var activateElm = this.Doc.Root.ById("激活") as ActivateElm;
        if (activateElm != null) activateElm.Close();

        currTab = value;
        currTab.BtnStatus = BtnState.Checked;
        switch (currTab.Id)
        {
          case "首页":
            Root.ById(currTab.Id).ReplaceRk<IndexElm>(RK.UI.Index, () => new IndexElm());
            break;
          case "围棋":
            Root.ById(currTab.Id).ReplaceRk<ProductTabElm>(RK.UI.Wq, () => new ProductTabElm());
            break;
          case "中象":
            Root.ById(currTab.Id).ReplaceRk<ProductTabElm>(RK.UI.Xq, () => new ProductTabElm());
            break;
          case "国象":
            Root.ById(currTab.Id).ReplaceRk<ProductTabElm>(RK.UI.Yq, () => new ProductTabElm());
            break;
        }
      }
    }

    /// <summary>
    /// Checks the ProductElms of the current tab's content group; true if any of them shows the
    /// 取消下载 status. Called only when currTab is set.
    /// </summary>
    private bool Is有软件正在安装()
    {
      return Root.ById(currTab.Id).OfType<ProductElm>().Any(p => p.Is正在安装);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.noBackgroundPanel1 = new BelsaVo.Wf.NoBackgroundPanel();
      this.tb信息 = new BelsaVo.Wf.DisplayBox();
      this.noBackgroundPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // noBackgroundPanel1
      // 
      this.noBackgroundPanel1.Controls.Add(this.tb信息);
      this.noBackgroundPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.noBackgroundPanel1.Location = new System.Drawing.Point(0, 0);
      this.noBackgroundPanel1.Name = "noBackgroundPanel1";
      this.noBackgroundPanel1.Size = new System.Drawing.Size(720, 500);
      this.noBackgroundPanel1.TabIndex = 0;
      this.noBackgroundPanel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.noBackgroundPanel1_MouseDown);
      this.noBackgroundPanel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.noBackgroundPanel1_MouseMove);
      this.noBackgroundPanel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.noBackgroundPanel1_MouseUp);
      // 
      // tb信息
      // 
      this.tb信息.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.tb信息.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
      this.tb信息.Location = new System.Drawing.Point(0, 30);
      this.tb信息.Multiline = true;
      this.tb信息.Name = "tb信息";
      this.tb信息.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.tb信息.Size = new System.Drawing.Size(720, 470);
      this.tb信息.TabIndex = 1;
      this.tb信息.Visible = false;
      // 
      // MainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(720, 500);
      this.ControlBox = false;
      this.Controls.Add(this.noBackgroundPanel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.KeyPreview = true;
      this.Name = "MainForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.noBackgroundPanel1.ResumeLayout(false);
      this.noBackgroundPanel1.PerformLayout();
      this.ResumeLayout(false);

    }

    private BelsaVo.Wf.NoBackgroundPanel noBackgroundPanel1;


    #endregion

    private BelsaVo.Wf.DisplayBox tb信息;

    /// <summary>
    /// 类样式：启用阴影  摘自 MSDN http://msdn.microsoft.com/en-us/library/ms633574(VS.85).aspx
    /// </summary>
    private const int CS_DropSHADOW = 0x20000;

    /// <summary>
    /// 支持窗口阴影
    /// </summary>
    private const int GCL_STYLE = (-26);
  }
}
