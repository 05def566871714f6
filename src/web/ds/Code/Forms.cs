using System;
using System.Drawing;
using System.Windows.Forms;
using BelsaVo.Wf;
using BelsaVo.Wj;

namespace BelsaVo.Svg.Ds
{
  /// <summary>
  /// 下载更新包时显示（随后程序退出）
  /// </summary>
  public class WaitingForm : System.Windows.Forms.Form
  {
    public WaitingForm()
    {
      Text = Gbl.MainTitle;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterScreen;
      ClientSize = new Size(360, 80);
      Controls.Add(new System.Windows.Forms.Label { Text = "正在下载更新，请稍候……", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
    }
  }

  /// <summary>
  /// 按卡号或密码取得产品
  /// </summary>
  public class GetProductForm : BelsaVo.Wf.Form
  {
    readonly System.Windows.Forms.TextBox tb卡号 = new System.Windows.Forms.TextBox { Location = new Point(12, 36), Width = 296 };
    public string ProductKey { get; private set; }

    public GetProductForm()
    {
      Text = "卡号安装";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      ClientSize = new Size(320, 110);
      var ok = new System.Windows.Forms.Button { Text = "确定", Location = new Point(152, 72) };
      var cancel = new System.Windows.Forms.Button { Text = "取消", Location = new Point(233, 72), DialogResult = DialogResult.Cancel };
      Controls.AddRange(new Control[] { new System.Windows.Forms.Label { Text = "请输入卡号或密码：", Location = new Point(12, 12), AutoSize = true }, tb卡号, ok, cancel });
      AcceptButton = ok; CancelButton = cancel;
      ok.Click += (s, e) =>
      {
        var su = new SuData(Page);
        su.Query获取卡号或密码对应产品(tb卡号.Text.Trim(), rv =>
        {
          su.Close();
          ProductKey = rv.产品键;
          CloseOK();
        }, err => { su.Close(); Gbl.Show(err); });
      };
    }
  }

  /// <summary>
  /// 安装（Setup X）、更新（Upgrade X）产品的窗体，完成后程序退出
  /// </summary>
  public class SetupForm : BelsaVo.Wf.Form, IProductElm
  {
    protected readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Bottom, Maximum = 1000 };
    protected readonly System.Windows.Forms.Label lb = new System.Windows.Forms.Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
    protected readonly ProductHelper helper;
    public string ProductKey { get; set; }

    public SetupForm(string productKey)
    {
      ProductKey = productKey;
      helper = ProductHelper.Factory(this);
      Text = Gbl.MainTitle;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterScreen;
      ClientSize = new Size(400, 90);
      Controls.Add(lb); Controls.Add(bar);
      lb.Text = "正在安装" + helper.ProductName + "……";
      FormClosed += (s, e) => Application.Exit();
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      Run(() => { lb.Text = helper.ProductName + "已安装。"; Close(); });
    }
    protected virtual void Run(Action done) => helper.开始安装(done);

    void Show进度(float p) => bar.Value = Math.Max(0, Math.Min(1000, (int)(p * 1000)));
    public void 获取安装文件进度(int downloadedSize, int totalSize) => Show进度((float)downloadedSize / totalSize * 0.1f);
    public void 获取资源文件进度(int downloadedSize, int totalSize) => Show进度((float)downloadedSize / totalSize * 0.8f + 0.1f);
    public void 创建快捷方式进度(int step, int allSetps) => Show进度((float)step / allSetps * 0.1f + 0.9f);
    public void SetCancel(bool allowCancel) { }
    public void Run安装失败() => lb.Text = helper.ProductName + "安装失败！";
    public void Run激活() => Page.Prompt(helper.ProductName + "需要激活。");
  }

  public class UpgradeForm : SetupForm
  {
    public UpgradeForm(string productKey) : base(productKey)
    {
      lb.Text = "正在更新" + helper.ProductName + "……";
    }
    protected override void Run(Action done) => helper.更新软件(() => { helper.运行软件(); done(); });
  }

  /// <summary>
  /// 输入12位激活码激活产品
  /// </summary>
  public class ActivateForm : BelsaVo.Wf.Form
  {
    readonly System.Windows.Forms.TextBox tb激活码 = new System.Windows.Forms.TextBox { Location = new Point(12, 36), Width = 296 };

    public ActivateForm(ProductHelper_Wj productHelper)
    {
      Text = "激活" + productHelper.ProductName;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      ClientSize = new Size(320, 110);
      var ok = new System.Windows.Forms.Button { Text = "激活", Location = new Point(152, 72) };
      var cancel = new System.Windows.Forms.Button { Text = "取消", Location = new Point(233, 72), DialogResult = DialogResult.Cancel };
      Controls.AddRange(new Control[] { new System.Windows.Forms.Label { Text = "请输入12位激活码：", Location = new Point(12, 12), AutoSize = true }, tb激活码, ok, cancel });
      AcceptButton = ok; CancelButton = cancel;
      ok.Click += (s, e) =>
      {
        var code = tb激活码.Text.Trim();
        if (!AuthenService.VerifyInputingActiveCode12(code)) { Gbl.Show("激活码格式不正确！"); return; }
        AuthenService3.RunAuthentication(Page, productHelper, code, CloseOK, err => Gbl.Show(err));
      };
    }
  }
}
