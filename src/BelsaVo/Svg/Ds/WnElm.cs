/*
 * Product element with an update button and a horizontal progress bar. Install and update both
 * switch the button to 取消下载 and show the bar from 0. When they finish, the bar is hidden and the
 * button status is restored from Get状态.
 */
namespace BelsaVo.Svg.Ds
{
  /// <summary>
  /// 首页的五牛（Wn）产品：有更新软件按钮和横向进度条
  /// </summary>
  public class WnElm : ProductElm
  {
    GElm g进度条 => ById<GElm>("进度条");

    public WnElm()
    {
      ById("功能按钮.更新软件").Clicked += btn => Do更新软件();
      g进度条.Visible = false;
      g进度条.ById<ImageElm>("进度").PreserveAspectRatio = PreserveAspectRatioType.none;
      productHelper.更新检测(b => { if (b) 功能按钮.Status = "更新软件"; });
    }

    public override void Do立即下载()
    {
      功能按钮.Status = "取消下载";
      g进度条.Visible = true;
      DrawProcess(0);
      productHelper.开始安装(() =>
      {
        g进度条.Visible = false;
        功能按钮.Status = productHelper.Get状态();
      });
    }

    public void Do更新软件()
    {
      功能按钮.Status = "取消下载";
      g进度条.Visible = true;
      DrawProcess(0);
      productHelper.更新软件(() =>
      {
        g进度条.Visible = false;
        功能按钮.Status = productHelper.Get状态();
      });
    }

    protected override void DrawProcess(float percent)
    {
      var ie = g进度条.ById<ImageElm>("进度");
      ie.Visible = percent > 0;
      // percent is a fraction from 0 to 1. For example, 0.42 sets the fill to 42% of the
      // background width and the text to "42%"; 0 hides the fill.
      if (percent > 0) ie.Width = g进度条.ById<ImageElm>("背景").Width * percent;
      g进度条.ById<TextElm>("进度文本").Text = (int)(percent * 100) + "%";
    }
  }
}
