/*
 * Shows the application's mouse pointer and passes WinForms mouse events from bound controls to
 * MouseHandler nodes in a JvgElm.JvgDoc tree. The static constructor builds the shared pointer
 * objects, swapping in cursor files loaded through user32 when Normal.ani exists. Bind hooks a
 * control's mouse events and, when the page is disposed, clears the static sprite references and
 * unhooks. The mouse handlers look up the control's document, walk its handlers with
 * enumMouseHandlers, and move each one through the Default, Enter and Down states. The move, down,
 * up and leave handlers then call Inva, which picks the pointer from WaitCount, StartingCount and
 * Current.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Windows7.Multitouch;
using Windows7.Multitouch.WinForms;

namespace BelsaVo.Wf.Svg
{
	public class Cursor : CursorManagerBase
	{
		static Cursor()
		{
			// System cursors are set first, so these fields hold a usable pointer even when the
			// custom files are absent.
			normalCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
			waitCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.WaitCursor.Handle);
			handCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Hand.Handle);

			// Only Normal.ani is checked. If it is missing, the system cursors stay in place and
			// the play* fields stay null.
			if (!System.IO.File.Exists(Ad.Product.GetPath("Cursor\\Normal.ani")))
			{
				Console.WriteLine("没有找到光标文件，无法装载自定义的光标。");
				return;
			}

			// These flags let reflection write the non-public instance field "handle" of the
			// WinForms Cursor, so the object shows the handle returned by LoadCursorFromFile.
			var bf = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.SetField;
			var hand0 = LoadCursorFromFile(Ad.Product.GetPath("Cursor\\Normal.ani"));
			normalCursor.GetType().InvokeMember("handle", bf, null, normalCursor, new object[] { hand0 });
			Show();

			// A new wrapper is built from the default handle before its handle is overwritten with
			// Busy.ani. The system wait cursor made above is replaced.
			waitCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
			var hand1 = LoadCursorFromFile(Ad.Product.GetPath("Cursor\\Busy.ani"));
			waitCursor.GetType().InvokeMember("handle", bf, null, waitCursor, new object[] { hand1 });

			handCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
			var hand2 = LoadCursorFromFile(Ad.Product.GetPath("Cursor\\Hand.ani"));
			handCursor.GetType().InvokeMember("handle", bf, null, handCursor, new object[] { hand2 });

			playBlackCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
			var handPlay = LoadCursorFromFile(Ad.Product.GetPath("Cursor\\PlayBlack.ani"));
			playBlackCursor.GetType().InvokeMember("handle", bf, null, playBlackCursor, new object[] { handPlay });

			playWhiteCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
			var hand4 = LoadCursorFromFile(Ad.Product.GetPath("Cursor\\PlayWhite.ani"));
			playWhiteCursor.GetType().InvokeMember("handle", bf, null, playWhiteCursor, new object[] { hand4 });


			playEmptyCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
			// The last two files are .cur rather than .ani; LoadCursorFromFile accepts both
			// formats.
			var hand5 = LoadCursorFromFile(Ad.Product.GetPath("Cursor\\PlayEmpty.cur"));
			playEmptyCursor.GetType().InvokeMember("handle", bf, null, playEmptyCursor, new object[] { hand5 });

			playForbidCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
			var hand6 = LoadCursorFromFile(Ad.Product.GetPath("Cursor\\PlayForbid.cur"));
			playForbidCursor.GetType().InvokeMember("handle", bf, null, playForbidCursor, new object[] { hand6 });

		} 

		#region 光标类型
		[DllImport("user32.dll")]
        public static extern IntPtr LoadCursorFromFile(string fileName);
        [DllImport("user32.dll")]
        public static extern IntPtr SetCursor(IntPtr cursorHandle);
        [DllImport("user32.dll")]
        public static extern uint DestroyCursor(IntPtr cursorHandle);
        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern IntPtr GetSystemMetrics(int n);
		const UInt32 TABLET_CONFIG_NONE = 0x00000000;
		const UInt32 NID_INTEGRATED_TOUCH = 0x00000001;
		const UInt32 NID_EXTERNAL_TOUCH = 0x00000002;
		const UInt32 NID_INTEGRATED_PEN = 0x00000004;
		const UInt32 NID_EXTERNAL_PEN = 0x00000008;
		const UInt32 NID_MULTI_INPUT = 0x00000040;
		const UInt32 NID_READY = 0x00000080;
		const Int32 SM_TABLETPC = 0x0056;
		const Int32 SM_DIGITIZER = 0x005E;
		const Int32 SM_MAXIMUMTOUCHES = 0x005F;
		const uint MOUSEEVENTF_FROMTOUCH = 0xFF515700;
        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern IntPtr GetMessageExtraInfo();
		/// <summary>
		/// Returns true only when the SM_DIGITIZER flags report integrated or external touch and
		/// also NID_READY. For example, 0x81 (integrated touch plus ready) gives true, while 0x01
		/// alone gives false.
		/// </summary>
		static bool HasTouchDeviceCore()
		{
			// http://msdn.microsoft.com/ja-jp/library/ms812373.aspx
			var x = (int)GetSystemMetrics(SM_DIGITIZER);
			var x1 = (x & Cursor.NID_INTEGRATED_TOUCH) != 0 || (x & Cursor.NID_EXTERNAL_TOUCH) != 0;
			var x2 = (x & Cursor.NID_READY) != 0;
			return x1 && x2;
		}
		/// <summary>
		/// GetMessageExtraInfo describes the last message the thread retrieved, so this test is
		/// only meaningful while a mouse message is being handled. It is true when the low 32 bits
		/// contain every bit of MOUSEEVENTF_FROMTOUCH.
		/// </summary>
		static bool IsFromTouch()
		{
			// http://msdn.microsoft.com/en-us/library/ms927178.aspx
			IntPtr extra = GetMessageExtraInfo();
			return ((unchecked((int)extra.ToInt64()) & unchecked((int)MOUSEEVENTF_FROMTOUCH)) == unchecked((int)MOUSEEVENTF_FROMTOUCH));
		}
		public static bool HasTouchDevice { get; private set; }
		/// <summary>
		/// Static pointer objects are shared by every Cursor instance and are assigned only in the
		/// static constructor.
		/// </summary>
		static System.Windows.Forms.Cursor normalCursor;
		static System.Windows.Forms.Cursor waitCursor;
		static System.Windows.Forms.Cursor handCursor;
		static System.Windows.Forms.Cursor playBlackCursor;
		static System.Windows.Forms.Cursor playWhiteCursor;
		static System.Windows.Forms.Cursor playEmptyCursor;
		static System.Windows.Forms.Cursor playForbidCursor;
		#endregion

		public static void OnUpdate()
		{
		}

		void SetCursorSprite(JvgElm sp)
		{
		}
		
		/// <summary>
		/// Static references are cleared by the Page.Disposed handler added in Bind when the
		/// sprite's Page is the disposed page.
		/// </summary>
		public static JvgElm BindingSprite;
		public static JvgElm MouseDownSprite;
		public static bool IsTouchInput { get; private set; }
		public static bool IsTouchDown { get; private set; }
		/// <summary>
		/// Milliseconds added to the touch-down time to form the ShowTipsTime deadline.
		/// </summary>
		int TouchTimeForClick = 300;
		/// <summary>
		/// TouchHandler_TouchDown looks controls up by sender.GetHashCode(), so a sender must be
		/// stored under its hash code before its touch-down arrives.
		/// </summary>
		Dictionary<int, Control> TouchControls = new Dictionary<int, Control>();

		public void OnMouseEvent(MouseEventArgs e)
		{
		}
		/// <summary>
		/// Deadline for the touch timeout message; DateTime.MaxValue means no deadline is pending.
		/// </summary>
		DateTime ShowTipsTime { get; set; }
		const int MouseTimeForTips = 300;
		System.Drawing.Point LastTouchPoint = new System.Drawing.Point();
		int LastTouchUpTickCount;
		public void Initialize_Touch(Control ctrl)
		{
		}

		void TouchHandler_GestureNotify(object sender, Windows7.Multitouch.GestureNotifyEventArgs e)
		{
			Console.WriteLine("GestureNotify " + System.Environment.TickCount);
		}
		/// <summary>
		/// Once a move arrives after the deadline, the message is logged and the deadline is reset
		/// to MaxValue so it logs once. Example: a touch down at t sets the deadline to t+300 ms,
		/// and a move at t+350 ms logs the message and resets it.
		/// </summary>
		void TouchHandler_TouchMove(object sender, Windows7.Multitouch.TouchEventArgs e)
		{
			IsTouchInput = true;
			bool hasMove = LastTouchPoint != e.Location;
			if (hasMove)
			{
			}
			if (e.AbsoluteTime > ShowTipsTime)
			{
				Console.WriteLine("Touch超时");
				ShowTipsTime = DateTime.MaxValue;
			}
		}
		/// <summary>
		/// Records the release point in the static X/Y, clears IsTouchDown and cancels any pending
		/// deadline.
		/// </summary>
		void TouchHandler_TouchUp(object sender, Windows7.Multitouch.TouchEventArgs e)
		{
			LastTouchUpTickCount = System.Environment.TickCount;
			Console.WriteLine("TouchUp " + LastTouchUpTickCount + ", " + e.Location);
			IsTouchInput = true;
			IsTouchDown = false;
			LastTouchPoint = e.Location;
			X = e.Location.X;
			Y = e.Location.Y;
			ShowTipsTime = DateTime.MaxValue;
		}
		/// <summary>
		/// Records the point and arms the deadline TouchTimeForClick after e.AbsoluteTime.
		/// </summary>
		void TouchHandler_TouchDown(object sender, Windows7.Multitouch.TouchEventArgs e)
		{
			Console.WriteLine("TouchDown " + System.Environment.TickCount + ", " + e.Location);
			IsTouchInput = true;
			LastTouchPoint = e.Location;
			X = e.Location.X;
			Y = e.Location.Y;

			ShowTipsTime = e.AbsoluteTime.AddMilliseconds(TouchTimeForClick);
			var ctrl = TouchControls[sender.GetHashCode()];
			if (ctrl == null)
			{
				Gbl.Break();
				return;
			}
			if (IsTouchDown)
				return;
		}

		/// <summary>
		/// Hide and Show map to Win32 ShowCursor, whose display counter accumulates, so calls must
		/// be balanced.
		/// </summary>
		public static void Hide()
		{
			System.Windows.Forms.Cursor.Hide();
		}
		public static void Show()
		{
			System.Windows.Forms.Cursor.Show();
		}

		/// <summary>
		/// Static values in the client coordinates of whichever bound control last raised down, up
		/// or move.
		/// </summary>
		public static int X { get; private set; }
		public static int Y { get; private set; }
		public static MouseButtons Button { get; private set; }
		/// <summary>
		/// Button is set only by MouseDown and is not reset by MouseUp, so this keeps reporting the
		/// last button pressed.
		/// </summary>
		public static bool Is按下鼠标右键 => Button == MouseButtons.Right;
		/// <summary>
		/// Reads and writes the owner's Cursor; the setter does nothing and the getter returns null
		/// while Page.Owner is null.
		/// </summary>
		System.Windows.Forms.Cursor CurrentDisplay
		{
			get => Page.Owner?.Cursor;
			set
			{
				var c = Page.Owner;
				if (c != null) c.Cursor = value;
			}
		}
		/// <summary>
		/// Priority is WaitCount, then StartingCount, then Current. WaitCount 1 with Current 黑子
		/// shows the wait cursor. StartingCount 2 with Current 黑子 skips AppStarting, which applies
		/// only to 0 or Hand, and shows playBlackCursor.
		/// </summary>
		protected override void Inva()
		{
			if (WaitCount > 0)
			{
				CurrentDisplay = waitCursor;
				return;
			}
			if (StartingCount > 0)
			{
				if (Current == 0 || Current == CursorType.Hand)
				{
					CurrentDisplay = Cursors.AppStarting;
					return;
				}
			}
			switch (Current)
			{
				case CursorType.Default:
					CurrentDisplay = normalCursor;
					break;
				case CursorType.Hand:
					CurrentDisplay = handCursor;
					break;
				case CursorType.黑子:
					CurrentDisplay = playBlackCursor;
					break;
				case CursorType.白子:
					CurrentDisplay = playWhiteCursor;
					break;
				case CursorType.清除棋子:
					CurrentDisplay = playEmptyCursor;
					break;
				case CursorType.禁止:
					CurrentDisplay = playForbidCursor;
					break;
				// An unknown CursorType breaks into Gbl.Break and then falls back to the normal
				// pointer.
				default:
					Gbl.Break();
					CurrentDisplay = normalCursor;
					break;
			}
		}

		PageMng Page;
		List<Control> AllCtrls = new List<Control>();

		public Cursor(PageMng page)
		{
			Page = page;
		}
		/// <summary>
		/// Every call adds another Page.Disposed lambda, and binding the same control twice
		/// subscribes each handler twice. On disposal the lambda clears this page's sprites,
		/// unbinds and restores the default pointer.
		/// </summary>
		public void Bind(Control ctrl)
		{
			ctrl.MouseMove += ctrl_MouseMove;
			ctrl.MouseDown += ctrl_MouseDown;
			ctrl.MouseUp += ctrl_MouseUp;
			ctrl.MouseClick += ctrl_MouseClick;
			ctrl.MouseEnter += Ctrl_MouseEnter;
			ctrl.MouseLeave += ctrl_MouseLeave;
			Page.Disposed += a =>
			{
				if (BindingSprite != null)
					if (BindingSprite.Page == Page) BindingSprite = null;
				if (MouseDownSprite != null)
					if (MouseDownSprite.Page == Page) MouseDownSprite = null;
				Unbind(ctrl);
				SetDefault();
			};
		}
		/// <summary>
		/// Removes exactly the delegates Bind added; removing one that was never added leaves the
		/// event unchanged.
		/// </summary>
		public void Unbind(Control ctrl)
		{
			ctrl.MouseMove -= ctrl_MouseMove;
			ctrl.MouseDown -= ctrl_MouseDown;
			ctrl.MouseUp -= ctrl_MouseUp;
			ctrl.MouseClick -= ctrl_MouseClick;
			ctrl.MouseEnter -= Ctrl_MouseEnter;
			ctrl.MouseLeave -= ctrl_MouseLeave;
		}
		/// <summary>
		/// EventArgs carries no position, so the point comes from Control.MousePosition converted
		/// to client coordinates. Handlers already in Enter are skipped so Enter is not sent twice.
		/// A handler in Down is moved back to Enter.
		/// </summary>
		void Ctrl_MouseEnter(object sender, EventArgs e)
		{
			var ctrl = (Control)sender;
			var page = Page.Animator.GetDoc(ctrl);
			var pt = ctrl.PointToClient(Control.MousePosition);
			var me = new MouseEvent(MouseEventType.Enter, pt);
			foreach (var jmh in enumMouseHandlers(page, (jvg) => jvg.Visible && !jvg.IsDisabled && jvg.GraphData.IsVisible(pt)))
			{
				if (jmh.Sta == MouseHandlerSta.Enter)
					continue;
				jmh.Sta = MouseHandlerSta.Enter;
				jmh.DoEvent(me);
			}
		}
		/// <summary>
		/// The predicate accepts everything, but enumHandler still prunes disabled subtrees. Each
		/// handler not in Default is reset and given Leave at PointF.Empty.
		/// </summary>
		void ctrl_MouseLeave(object sender, EventArgs e)
		{
			var ctrl = (Control)sender;
			var page = Page.Animator.GetDoc(ctrl);
			foreach (var jmh in enumMouseHandlers(page, (jvg) => true))
			{
				if (jmh.Sta == MouseHandlerSta.Default)
					continue;
				jmh.Sta = MouseHandlerSta.Default;
				jmh.DoEvent(MouseEventType.Leave, PointF.Empty);
			}
			Inva();
		}
		/// <summary>
		/// Only handlers still in Down get OnClick, which relies on MouseClick being raised before
		/// ctrl_MouseUp returns them to Enter. Dispatch stops at the first handler that sets
		/// Handled, so earlier handlers in tree order win.
		/// </summary>
		void ctrl_MouseClick(object sender, MouseEventArgs e)
		{
			var ctrl = (Control)sender;
			var page = Page.Animator.GetDoc(ctrl);
			var me = new MouseEvent(MouseEventType.Click, e.Location) { Button = e.Button };
			var xxx = enumMouseHandlers(page, (jvg) => jvg.Visible && !jvg.IsDisabled && jvg.GraphData.IsVisible(me.Location));
			foreach (var jmh in xxx)
			{
				if (jmh.Sta != MouseHandlerSta.Down)
					continue;
				jmh.OnClick(me);
				if (me.Handled) break;
			}
		}
		/// <summary>
		/// OnMouseEvent is called before X, Y and Button are updated, so it still sees the previous
		/// values through the static properties.
		/// </summary>
		void ctrl_MouseDown(object sender, MouseEventArgs e)
		{
			OnMouseEvent(e);
			X = e.X;
			Y = e.Y;
			Button = e.Button;
			var ctrl = (Control)sender;
			var page = Page.Animator.GetDoc(ctrl);
			var me = new MouseEvent(MouseEventType.Down, new PointF(X, Y));
			foreach (var jmh in enumMouseHandlers(page, (jvg) => jvg.Visible && !jvg.IsDisabled && jvg.GraphData.IsVisible(me.Location)))
			{
				// A press is valid only after Enter; handlers in any other state are logged and
				// left unchanged.
				if (jmh.Sta != MouseHandlerSta.Enter)
				{
					Console.WriteLine("[E]非法状态：" + jmh.Sta);
					continue;
				}
				jmh.Sta = MouseHandlerSta.Down;
				jmh.DoEvent(me);
			}
			Inva();
		}
		void ctrl_MouseUp(object sender, MouseEventArgs e)
		{
			OnMouseEvent(e);
			X = e.X;
			Y = e.Y;
			var ctrl = (Control)sender;
			var page = Page.Animator.GetDoc(ctrl);
			foreach (var jmh in enumMouseHandlers(page, (jvg) => jvg.Visible && !jvg.IsDisabled && jvg.GraphData.IsVisible(e.Location)))
			{
				// Only handlers pressed by ctrl_MouseDown take part; each returns to Enter and
				// receives Up.
				if (jmh.Sta != MouseHandlerSta.Down)
				{
					Console.WriteLine("[E]非法状态：" + jmh.Sta);
					continue;
				}
				jmh.Sta = MouseHandlerSta.Enter;
				jmh.DoEvent(MouseEventType.Up, e.Location);
			}
			Inva();
		}
		public void ctrl_MouseMove(object sender, MouseEventArgs e)
		{
			OnMouseEvent(e);
			X = e.X;
			Y = e.Y;
			var ctrl = (Control)sender;
			var page = Page.Animator.GetDoc(ctrl);
			var me = new MouseEvent(MouseEventType.Move, e.Location);
			// Every handler is visited, and the hit test uses its Parent with Visible包括祖辈. A
			// handler whose parent is hidden or disabled higher up is still reached here and gets
			// Leave. Example: a Default handler inside its parent gets Enter then Move; the next
			// move outside gets Leave and returns to Default; later outside moves skip it.
			var jmhs = enumMouseHandlers(page, (jvg) => true);
			foreach (var jmh in jmhs)
			{
				if (jmh.Parent.Visible包括祖辈 && !jmh.Parent.IsDisabled && jmh.Parent.GraphData.IsVisible(me.Location))
				{
					if (jmh.Sta == MouseHandlerSta.Default)
					{
						jmh.Sta = MouseHandlerSta.Enter;
						jmh.DoEvent(MouseEventType.Enter, me.Location);
					}
					jmh.DoEvent(me);
				}
				else
				{
					if (jmh.Sta == MouseHandlerSta.Default) continue;
					jmh.Sta = MouseHandlerSta.Default;
					jmh.DoEvent(MouseEventType.Leave, me.Location);
				}
			}
			Inva();
		}

		/// <summary>
		/// Lazy depth-first walk that yields nothing for a null doc. A VisElm that fails the
		/// predicate or is disabled prunes its whole subtree, and MouseHandler children are yielded
		/// in child order.
		/// </summary>
		IEnumerable<MouseHandler> enumMouseHandlers(JvgElm.JvgDoc doc, Func<VisElm, bool> predicate)
		{
			if (doc == null)
				yield break;
			foreach (var handler in enumHandler(doc.Root))
			{
				yield return handler;
			}
			IEnumerable<MouseHandler> enumHandler(VisElm parent)
			{
				if (!predicate(parent) || parent.IsDisabled)
					yield break;
				foreach (var o in parent)
				{
					if (o is VisElm g)
					{
						foreach (var mh in enumHandler(g))
						{
							yield return mh;
						}
					}
					else if (o is MouseHandler mh)
					{
						yield return mh;
					}
				}
			}
		}
	}

}
