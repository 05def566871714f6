/*
 * Dialog that sends a trimmed 12-character activation code to AuthenService3 for the given
 * product. The code's format is checked locally first. While the request runs, the button is
 * disabled and the prompt line shows progress. Success closes the dialog through CloseOK; an error
 * text goes into the prompt line and enables the button again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelsaVo.Wf;
using BelsaVo.Wj;

namespace BelsaVo.Svg.Ds
{
  /// <summary>
  /// 输入12位激活码激活产品：格式不对的激活码不发送；服务器的拒绝显示在提示行中。
  /// </summary>
  public class ActivateForm : BelsaVo.Wf.Form
  {
    readonly System.Windows.Forms.TextBox tb激活码 = new System.Windows.Forms.TextBox { Name = "tb激活码", Location = new Point(12, 36), Width = 296, MaxLength = 12 };
    readonly System.Windows.Forms.Label lb提示 = new System.Windows.Forms.Label { Name = "lb提示", Location = new Point(12, 62), Size = new Size(296, 40), ForeColor = Color.Firebrick };
    readonly System.Windows.Forms.Button btn激活 = new System.Windows.Forms.Button { Text = "激活", Location = new Point(152, 104), Size = new Size(75, 28) };

    public ActivateForm(ProductHelper_Wj productHelper)
    {
      Text = "激活" + productHelper.ProductName;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      StartPosition = FormStartPosition.CenterParent;
      ClientSize = new Size(320, 144);
      var cancel = new System.Windows.Forms.Button { Text = "取消", Location = new Point(233, 104), Size = new Size(75, 28), DialogResult = DialogResult.Cancel };
      Controls.AddRange(new Control[] { new System.Windows.Forms.Label { Text = "请输入12位激活码：", Location = new Point(12, 12), AutoSize = true }, tb激活码, lb提示, btn激活, cancel });
      AcceptButton = btn激活; CancelButton = cancel;
      btn激活.Click += (s, e) => 激活(productHelper);
    }

    void 激活(ProductHelper_Wj productHelper)
    {
      var code = tb激活码.Text.Trim();
      // Only the prompt text changes here, and the button stays enabled.
      if (!AuthenService.VerifyInputingActiveCode12(code)) { lb提示.Text = "激活码格式不正确，应为12位数字！"; return; }
      lb提示.Text = "正在激活……";
      // Stays disabled until the error callback enables it again, so a code cannot be sent twice
      // while a request is pending.
      btn激活.Enabled = false;
      AuthenService3.RunAuthentication(Page, productHelper, code, CloseOK, err =>
      {
        // The error can arrive after the dialog has closed; the disposed controls are then left
        // alone.
        if (IsDisposed) return;
        lb提示.Text = err;
        btn激活.Enabled = true;
      });
    }
  }
}
