/*
 * A fixed-size window, centred on screen, that shows only a waiting message under the main title;
 * it starts nothing itself.
 */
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
}
