/*
 * Dialog that looks up a product key for a card number or password. Each click of 确定 opens a new
 * SuData and closes it however the query ends. On success it stores the key and closes with
 * CloseOK; on failure it shows the error text under the input.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelsaVo.Wf;
using BelsaVo.Wj;

namespace BelsaVo.Svg.Ds
{
  /// <summary>
  /// 按卡号或密码取得产品
  /// </summary>
  public class GetProductForm : BelsaVo.Wf.Form
  {
    readonly System.Windows.Forms.TextBox tb卡号 = new System.Windows.Forms.TextBox { Location = new Point(12, 36), Width = 296 };
    readonly System.Windows.Forms.Label lb错误 = new System.Windows.Forms.Label { Location = new Point(12, 62), Size = new Size(296, 28), ForeColor = Color.Red };
    /// <summary>
    /// Set only in the success callback, just before the dialog closes.
    /// </summary>
    public string ProductKey { get; private set; }

    public GetProductForm()
    {
      Text = "卡号安装";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      ClientSize = new Size(320, 130);
      var ok = new System.Windows.Forms.Button { Text = "确定", Location = new Point(152, 96), Size = new Size(75, 28) };
      var cancel = new System.Windows.Forms.Button { Text = "取消", Location = new Point(233, 96), Size = new Size(75, 28), DialogResult = DialogResult.Cancel };
      Controls.AddRange(new Control[] { new System.Windows.Forms.Label { Text = "请输入卡号或密码：", Location = new Point(12, 12), AutoSize = true }, tb卡号, lb错误, ok, cancel });
      AcceptButton = ok; CancelButton = cancel;
      ok.Click += (s, e) =>
      {
        // Clears the previous error so that an old message does not stay up while the new query
        // runs.
        lb错误.Text = "";
        var su = new SuData(Page);
        su.Query获取卡号或密码对应产品(tb卡号.Text.Trim(), rv =>
        {
          su.Close();
          ProductKey = rv.产品键;
          CloseOK();
        }, err => { su.Close(); lb错误.Text = err; });
      };
    }
  }
}
