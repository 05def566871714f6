/*
 * After normal click handling, closes the form holding this button, if any.
 */
using System;
using System.Windows.Forms;

namespace BelsaVo.Wf {
	public class Button取消 : Button {
		public Button取消() {
			Text = "取消(&C)";
		}
		protected override void OnClick(EventArgs e) {
			base.OnClick(e);
			FindForm()?.Close();
		}
	}
}
