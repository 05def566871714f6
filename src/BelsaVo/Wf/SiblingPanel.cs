/*
 * Panels sharing one parent, of which Activate shows one at a time, optionally sliding the new one
 * in over the old through ControlAnimator. A panel with a ParentPanel gets a small back button in
 * its top-right corner when it is created; clicking it activates ParentPanel and then raises
 * On返回按钮Click. Activated and Deactivated report each switch, Activated only after any animation
 * completes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BelsaVo.Wf {
	[DockingAttribute(DockingBehavior.AutoDock)]
	public class SiblingPanel : UserControl {
		private SiblingPanel parentPanel;
		public SiblingPanel ParentPanel {
			get { return parentPanel; }
			set {
				if(parentPanel == value) return;
				if(BackButton != null) BackButton.Dispose();
				parentPanel = value;
			}
		}
		public _BackButton BackButton { get; private set; }

		public event EventHandler On返回按钮Click;
		public event Action<SiblingPanel> Activated;
		public event Action<SiblingPanel> Deactivated;
		protected virtual void OnActivated() {
			if(Activated != null) Activated(this);
		}
		protected virtual void OnDeactivated() {
			if(Deactivated != null) Deactivated(this);
		}
		public SiblingPanel() {
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BorderStyle = BorderStyle.FixedSingle;
		}

		protected override void OnCreateControl() {
			base.OnCreateControl();
			if(DesignMode || Parent == null) return;
			CreateBackButton();
		}
		/// <summary>
		/// Runs only from OnCreateControl, so ParentPanel must be set before the panel is created
		/// for a back button to appear. The tooltip uses ParentPanel's Name with a leading "Panel"
		/// or "Sp" removed in any case, e.g. "PanelOrders" shows "Orders".
		/// </summary>
		private void CreateBackButton() {
			if(ParentPanel == null) return;
			BackButton = new _BackButton(this);
			BackButton.BringToFront();
			BackButton.Click += (a, b) => {
				if(Parent == null || ParentPanel == null) {
					Gbl.Break();
					//快速点返回按钮，导致Parent为null，Name为null
					return;
				}
				ParentPanel.Activate(true);
				if(On返回按钮Click != null) On返回按钮Click(this, EventArgs.Empty);
			};
			var txt = ParentPanel.Name;
			if(txt.StartsWith("Panel", StringComparison.CurrentCultureIgnoreCase)) txt = txt.Substring(5);
			else if(txt.StartsWith("Sp", StringComparison.CurrentCultureIgnoreCase)) txt = txt.Substring(2);

			this.GetPage().SetToolTip(BackButton, "返回“" + txt + "”");
		}
		public class _BackButton : Button {
			private static Font FixedFont = new Font("宋体", 9 * Enlarger.Ratio, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			public _BackButton(SiblingPanel parent) {
				BackColor = Color.FromArgb(255, 255, 192);
				Font = FixedFont;
				Size = new Size(24, 24);
				Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
				Name = "btn" + Name + "返回";
				TabIndex = 1;
				Text = "《";
				TextAlign = ContentAlignment.MiddleRight;
				UseVisualStyleBackColor = false;

				Parent = parent;
				Location = new Point(Parent.Width - Width, 0);	//不能放到OnCreateControl里，因为ParentPanel大小可能在后面再修改，导致按钮位置像是没有效果一样。
			}
		}

		private SiblingPanel 当前显示的面板 { get { return Parent.Controls.OfType<SiblingPanel>().FirstOrDefault(p => p.Visible); } }
		/// <summary>
		/// The current panel is the first visible sibling. When none is visible, every other
		/// sibling is hidden and this one shown, raising Activated only if it was hidden.
		/// </summary>
		public void Activate(bool useAnimation) {
			var curr = 当前显示的面板;
			if(curr == this) return;
			if(curr == null) {
				foreach(var c in Parent.Controls.OfType<SiblingPanel>()) if(c != this) c.Visible = false;
				if(!Visible) {
					Visible = true;
					OnActivated();
				}
				return;
			}

			curr.OnDeactivated();
			Visible = true;
			if(!useAnimation) {
				curr.Visible = false;
				OnActivated();
				return;
			}

			// Both panels are undocked and sized to the parent's client area so they can move
			// during the animation; the completion callback docks them to Fill again.
			curr.Dock = DockStyle.None;
			curr.Size = Parent.ClientSize;
			Dock = DockStyle.None;
			Size = Parent.ClientSize;

			// TabIndex sets the slide direction: an equal or higher TabIndex starts just off the
			// right edge, e.g. parent width 400 gives Left 401; a lower one starts just off the
			// left edge.
			Left = curr.TabIndex <= TabIndex ? Parent.Width + 1 : -Parent.Width - 1;

			ControlAnimator.SwapControl(this, curr, () => {
				Dock = DockStyle.Fill;
				OnActivated();
				curr.Visible = false;
				curr.Dock = DockStyle.Fill;
			});
		}

	}
}
