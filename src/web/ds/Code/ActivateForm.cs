using System;
using System.Drawing;
using System.Windows.Forms;
using BelsaVo.Wf;
using BelsaVo.Wj;

namespace BelsaVo.Svg.Ds
{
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
