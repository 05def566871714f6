/*
 * Carries an event type, a location fixed at construction, the button, and a Handled flag that
 * click dispatch checks to stop calling further handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelsaVo.Wf.Svg
{
	public class MouseEvent
	{
		public readonly MouseEventType Type;
		public PointF Location { get; private set; }
		public bool Handled { get; set; }
		public MouseButtons Button;
		public MouseEvent(MouseEventType type, PointF location)
		{
			Type = type;
			Location = location;
		}
		public override string ToString() => $"{Type},{Location}";
	}
}
