/*
 * Title strip docked to the top, 30 pixels high, that paints its Text twice, first dark red one
 * pixel down and right, then white, giving a shadowed caption.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace BelsaVo.Wf {
	public class SiblingTitleControl : UserControl {
		StringFormat sf;
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public override string Text {
			get {
				return base.Text;
			}

			// Setting Text repaints, because the caption is drawn only in OnPaint.
			set {
				base.Text = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Default matches the constructor, so the designer does not write out Dock when it is Top.
		/// </summary>
		[DefaultValue(DockStyle.Top)]
		public override DockStyle Dock {
			get {
				return base.Dock;
			}
			set {
				base.Dock = value;
			}
		}

		public SiblingTitleControl() {
			Dock = DockStyle.Top;
			Height = 30;
			Font = FontHelper.LargeBold(FontHelper.Standard);
			BackColor = DzData.Color苹果绿;
			sf = Gbl.GetStringFormat(StringAlignment.Near, StringAlignment.Center, false);
		}
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			e.Graphics.DrawString(Text, Font, Brushes.DarkRed, new RectangleF(6, 1, Width, Height), sf);
			e.Graphics.DrawString(Text, Font, Brushes.White, new RectangleF(5, 0, Width, Height), sf);

		}
	}
}
