/*
 * Combo box that narrows its drop-down list to the entries matching what the user types, and can
 * optionally refuse to give up focus when its text is not an entry. OriginalValues holds the full
 * list. It is taken from Items when the control is created, unless SetOriginalValues has already
 * filled it, and every filter pass rebuilds Items from it. Filtering runs only between a key press
 * and its release, so text changed by code leaves the list alone.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace BelsaVo.Wf {
	//作用：
	//（1）： 可以输入，则输入时自动显示与之匹配的项目；
	//（2）： MustInList = true; 可开启必选功能，如果值都不是列表项，则不能设置焦点。
	//（3）： 混合开启方法： this.ValidatingItem += (s, e) => { e.CheckDefault(); ... };
	//bugs：
	// 当用户直接把输入法关掉后（通过鼠标点击右下角“中/英”），无法区分是用户正在输入，还是用户删除一个空格而已。
	[ToolboxItem(false)]
	public class OptionalComboBox : ComboBox {
		public string[] OriginalValues;
		public bool MustInList { get; set; }

		protected override void OnCreateControl() {
			base.OnCreateControl();
			if(OriginalValues != null) return;
			OriginalValues = new string[Items.Count];
			for(int i = 0; i < Items.Count; i++) OriginalValues[i] = Items[i].ToString();
		}

		public void SetOriginalValues(params string[] orgValues) {
			OriginalValues = orgValues;
			RestoreOriginalValues();
		}
		private void RestoreOriginalValues() {
			Items.Clear();
			foreach(var v in OriginalValues) Items.Add(v);
		}
		private bool InputingText = false;	//有Text输入，需要筛选
		public OptionalComboBox() {
			ImeMode = ImeMode.Off;
			Validating += GsComboBox_Validating;
			TextChanged += GsAutoCodeComboBox_TextChanged;
		}

		protected void GsComboBox_Validating(object sender, CancelEventArgs e) {
			// Empty text always passes; any other text must equal an OriginalValues entry exactly,
			// or validation is cancelled and focus stays here.
			if(!MustInList || Text == "") return;
			foreach(var item in OriginalValues)
				if(item == Text)
					return;
			Gbl.Show("请从列表选择一个值");
			e.Cancel = true;
		}

		public void GsAutoCodeComboBox_TextChanged(object sender, EventArgs e) {
			if(!Gbl.RunTime || !InputingText)
				return;
			var txt = Text;//当前输入的文本
			DroppedDown = false;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			if(txt.Length == 0) {
				RestoreOriginalValues();
				return;
			}
			// Exact match with a listed item restores the full list instead of filtering to it.
			foreach(var item in Items) {
				if(item.ToString() == txt) {
					RestoreOriginalValues();
					return;
				}
			}
			Items.Clear();
			foreach(var item in OriginalValues) {
				if(item.StartsWith(txt) || PinYinCodeManager.IndexCode(item, 6).StartsWith(txt))
					Items.Add(item);
			}
			// Two or more matches open the drop-down; none restores the full list; exactly one is
			// written into the text and fully selected.
			if(Items.Count >= 2) {
				SelectionStart = txt.Length;

				DroppedDown = true;//这里也容易触发DropDownClosed事件
				System.Windows.Forms.Cursor.Show();

			} else if(Items.Count == 0) {
				RestoreOriginalValues();
				SelectionStart = txt.Length;
			} else {
				Text = Items[0].ToString();
				RestoreOriginalValues();
				SelectionStart = 0;
				SelectionLength = Text.Length;
			}
		}

		protected override void OnTextChanged(EventArgs e) {
			// Text containing " - " is cut back to what precedes it, e.g. "A01 - Apple" becomes
			// "A01"; that assignment raises this again with the short text, which then reaches the
			// base handler.
			if(Text.Contains(" - ")) {
				Text = Text.Substring(0, Text.IndexOf(" - "));
			}
			else base.OnTextChanged(e);
		}
		protected override void OnKeyDown(KeyEventArgs e) {
			InputingText = true;
			base.OnKeyDown(e);
		}
		protected override void OnKeyUp(KeyEventArgs e) {
			base.OnKeyUp(e);
			InputingText = false;
		}



	}
}
