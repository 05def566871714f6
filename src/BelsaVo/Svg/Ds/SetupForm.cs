/*
 * Progress window for an install or upgrade. The form is its own IProductElm, so the helper from
 * Factory writes progress straight into a bar scaled 0 to 1000. The install file fills 0 to 10%
 * (all of it for Yj products), resources 10 to 90%, and the program file and shortcut 90 to 100%.
 * Work starts once the form is shown, and closing the form closes the main form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelsaVo.Wf;
using BelsaVo.Wj;

namespace BelsaVo.Svg.Ds
{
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
      // ProductKey is set first because Factory reads it to choose the helper type.
      helper = ProductHelper.Factory(this);
      Text = Gbl.MainTitle;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterScreen;
      ClientSize = new Size(400, 90);
      Controls.Add(lb); Controls.Add(bar);
      lb.Text = "正在安装" + helper.ProductName + "……";
      FormClosed += (s, e) => Mts.MainForm?.Close(); // 主窗体隐藏着，关闭它程序即结束
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      Run(() => { lb.Text = helper.ProductName + "已安装。"; Close(); });
    }
    protected virtual void Run(Action done) => helper.开始安装(done);

    /// <summary>
    /// p is a fraction clamped into 0..1000. For example, 3 of 4 resource bytes gives 0.1 + 0.75 ×
    /// 0.8 = 0.7, shown as 700.
    /// </summary>
    void Show进度(float p) => bar.Value = Math.Max(0, Math.Min(1000, (int)(p * 1000)));
    public void 获取安装文件进度(int downloadedSize, int totalSize) => Show进度((float)downloadedSize / totalSize * (helper.IsYj产品 ? 1 : 0.1f));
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
    /// <summary>
    /// An upgrade writes the new exe, starts it, and only then closes the form.
    /// </summary>
    protected override void Run(Action done) => helper.更新软件(() => { helper.运行软件(); done(); });
  }
}
