/*
 * Tracks the pointer over panels that show jvg documents and turns mouse and Windows touch input
 * into sprite events. FindSprite hit-tests the element under a point, SetCursorSprite moves the
 * static BindingSprite from one element to the next with enter/leave events and tooltips, and
 * click rules decide when a press raises OnClick. Mouse events come in through Bind and touch
 * events through Initialize_Touch. Both write the static X, Y, IsTouchInput and BindingSprite, so
 * every Cursor instance sees the same state. Mouse down, up and move messages that Windows makes
 * from touch are dropped, and Inva picks the cursor image from the base class counters and Current
 * and sets it on the page's owner.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static BelsaVo.Wf.Ad;
using BelsaVo;
using BelsaVo.Wf;
using Windows7.Multitouch;

namespace BelsaVo.Svg
{
    public class Cursor : CursorManagerBase
    {
        #region 本地

        [DllImport("user32.dll", EntryPoint = "LoadCursorFromFile")]
        public static extern IntPtr LoadCursorFromFile(String fileName);

        [DllImport("user32.dll", EntryPoint = "SetCursor")]
        public static extern IntPtr SetCursor(IntPtr cursorHandle);

        [DllImport("user32.dll", EntryPoint = "DestroyCursor")]
        public static extern UInt32 DestroyCursor(IntPtr cursorHandle);

        [DllImport("user32")]
        private static extern IntPtr GetSystemMetrics(int n);
        [DllImport("user32")]
        static extern IntPtr GetMessageExtraInfo();

        /// <summary>
        /// Cursor objects built once by the static constructor and shared by all instances; Inva
        /// chooses among them.
        /// </summary>
        private static System.Windows.Forms.Cursor
            normalCursor,
            waitCursor,
            handCursor,
            playBlackCursor,
            playWhiteCursor,
            playEmptyCursor,
            playForbidCursor;

        /// <summary>
        /// Each shared cursor starts as a WinForms cursor made from a system handle. When the
        /// cursor files exist, it then takes a handle loaded from an .ani or .cur file in the
        /// product's Cursor folder.
        /// </summary>
        static Cursor()
        {
            normalCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
            waitCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.WaitCursor.Handle);
            handCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Hand.Handle);

            // When Normal.ani is absent the method returns here, so only the three system-based
            // cursors are set and the four play cursors stay null.
            if (!File.Exists(Product.GetPath("Cursor\\Normal.ani")))
            {
                Console.WriteLine("没有找到光标文件，无法装载自定义的光标。");
                return;
            }

            BindingFlags flag = BindingFlags.SetField | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

            IntPtr normalCursorHandle = LoadCursorFromFile(Product.GetPath("Cursor\\Normal.ani"));
            // The private handle field of the WinForms cursor is overwritten by reflection with
            // the loaded handle, so this object now draws the file cursor instead of the system
            // cursor it was built from.
            normalCursor.GetType().InvokeMember("handle", flag, null, normalCursor, new Object[] { normalCursorHandle });
            Cursor.Show();
            // waitCursor and handCursor are rebuilt here, replacing the objects made above from
            // the system wait and hand cursors, and then take their file handles the same way.
            waitCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
            IntPtr waitCursorHandle = LoadCursorFromFile(Product.GetPath("Cursor\\Busy.ani"));
            waitCursor.GetType().InvokeMember("handle", flag, null, waitCursor, new Object[] { waitCursorHandle });

            handCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
            IntPtr handCursorHandle = LoadCursorFromFile(Product.GetPath("Cursor\\Hand.ani"));
            handCursor.GetType().InvokeMember("handle", flag, null, handCursor, new object[] { handCursorHandle });

            playBlackCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
            IntPtr playBlackCursorHandle = LoadCursorFromFile(Product.GetPath("Cursor\\PlayBlack.ani"));
            playBlackCursor.GetType().InvokeMember("handle", flag, null, playBlackCursor, new object[] { playBlackCursorHandle });

            playWhiteCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
            IntPtr playWhiteCursorHandle = LoadCursorFromFile(Product.GetPath("Cursor\\PlayWhite.ani"));
            playWhiteCursor.GetType().InvokeMember("handle", flag, null, playWhiteCursor, new object[] { playWhiteCursorHandle });

            playEmptyCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
            IntPtr playEmptyCursorHandle = LoadCursorFromFile(Product.GetPath("Cursor\\PlayEmpty.cur"));
            playEmptyCursor.GetType().InvokeMember("handle", flag, null, playEmptyCursor, new object[] { playEmptyCursorHandle });

            playForbidCursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursors.Default.Handle);
            IntPtr playForbidCursorHandle = LoadCursorFromFile(Product.GetPath("Cursor\\PlayForbid.cur"));
            playForbidCursor.GetType().InvokeMember("handle", flag, null, playForbidCursor, new object[] { playForbidCursorHandle });
        }

        /// <summary>
        /// Bit flags in the value GetSystemMetrics returns for SM_DIGITIZER; HasTouchDeviceCore
        /// tests them.
        /// </summary>
        private const uint TABLET_CONFIG_NONE = 0x00000000;
        private const uint NID_INTEGRATED_TOUCH = 0x00000001;
        private const uint NID_EXTERNAL_TOUCH = 0x00000002;
        private const uint NID_INTEGRATED_PEN = 0x00000004;
        private const uint NID_EXTERNAL_PEN = 0x00000008;
        private const uint NID_MULTI_INPUT = 0x00000040;
        private const uint NID_READY = 0x00000080;

        private const int SM_TABLETPC = 0x0056;
        private const int SM_DIGITIZER = 0x005E;
        private const int SM_MAXIMUMTOUCHES = 0x005F;
        /// <summary>
        /// Mask that IsFromTouch compares against the message extra info; a mouse message counts as
        /// coming from touch only when every bit of this mask is set.
        /// </summary>
        private const uint MOUSEEVENTF_FROMTOUCH = 0xFF515700;
        /// <summary>
        /// Milliseconds from entering a sprite with the mouse until ShowTipsTime.
        /// </summary>
        private const int MouseTimeForTips = 300;

        /// <summary>
        /// Element the pointer is over, shared by every instance; SetCursorSprite switches it with
        /// leave/enter events, while Bind's dispose handler clears it without them.
        /// </summary>
        public static JvgElm BindingSprite;
        public static JvgElm MouseDownSprite;

        public static bool HasTouchDevice { get;private set; }

        /// <summary>
        /// True only when a touch bit and the ready bit are both set, e.g. 0x81 (integrated touch
        /// plus ready) gives true, while 0x01 alone or 0x80 alone gives false.
        /// </summary>
        private static bool HasTouchDeviceCore()
        {
            int value = (int)Cursor.GetSystemMetrics(SM_DIGITIZER);
            return ((value & NID_INTEGRATED_TOUCH) != 0 || (value & NID_EXTERNAL_TOUCH) != 0)
                && (value & NID_READY) != 0;
        }

        
        /// <summary>
        /// Reads the extra info of the message now being handled, so it is only meaningful inside a
        /// mouse event handler.
        /// </summary>
        private static bool IsFromTouch()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return false; // 只有 Windows 有触摸消息
            IntPtr extinfo = GetMessageExtraInfo();

            // unchecked keeps the cast to the low 32 bits from overflowing on 64-bit processes;
            // all bits of the mask must be present, not just some.
            return (uint)MOUSEEVENTF_FROMTOUCH == (unchecked((uint)extinfo.ToInt64()) & (uint)MOUSEEVENTF_FROMTOUCH);
        }
		
        /// <summary>
        /// True between a real mouse down and mouse up; touch handlers never set it.
        /// </summary>
        public static bool IsPressed { get;private set; }

        public static void OnUpdate()
        {
            if (IsTouchInput) return;
        }

        /// <summary>
        /// Looks up the document bound to the control through its page's animator and hit-tests its
        /// root; a control without a document gives null.
        /// </summary>
        private JvgElm GetSprite(System.Windows.Forms.Control ctrl, int x, int y)
        {
            var animator = ControlEx.GetPage(ctrl).Animator;
            var doc = animator.GetDoc(ctrl);
            if (doc == null) return null;
            return FindSprite(doc.Root, x, y);
        }

        /// <summary>
        /// Moves the binding from the current sprite to sp, sending leave to the old one and enter
        /// to the new one, and restarts the tooltip and tap window.
        /// </summary>
        private void SetCursorSprite(JvgElm sp)
        {
            // Passing the same sprite is a no-op, so repeated moves over one element do not resend
            // enter or reset the window.
            if (sp == BindingSprite) return;

            // The old sprite's tooltip is cleared and OnMouseLeave sent only while its document
            // still has a bound control.
            var bc = BindingSprite?.Doc.BindingControl;
            if (bc != null)
            {
                BindingSprite.Page.SetToolTip(bc, null);
                BindingSprite.Doc.OnMouseLeave(BindingSprite);
            }

            BindingSprite = sp;

            if (BindingSprite != null)
            {
                BindingSprite.Doc.OnMouseEnter(BindingSprite);
                // Buttons always get a tooltip; the text is the Tips attribute, or the element Id
                // when that attribute is missing.
                if (BindingSprite.HasTips || BindingSprite is ButtonElm)
                {
                    BindingSprite.Page.SetToolTip(BindingSprite.Doc.BindingControl, BindingSprite.Attr("Tips") ?? BindingSprite.Id);
                }

                var now = DateTime.Now;
                // Both delays are 300 ms, so the window closes 300 ms after the sprite changes; a
                // touch lifted before then counts as a tap in TouchUp.
                ShowTipsTime = now.AddMilliseconds(IsTouchInput ? TouchTimeForClick : MouseTimeForTips);
            }
            else
            {
                // MaxValue marks the window as closed, so TouchUp raises no click.
                ShowTipsTime = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Set by every touch handler and cleared only by OnMouseEvent, when a real mouse event
        /// lands away from the last touch point.
        /// </summary>
        public static bool IsTouchInput { get; private set; }

        /// <summary>
        /// True from a first touch down until touch up; while set, the mouse handlers ignore events
        /// and a further TouchDown is treated as a second tap.
        /// </summary>
        public static bool IsTouchDown { get; private set; }

        /// <summary>
        /// Switches back to mouse mode only for events more than 20 ms after the last touch up that
        /// are over 5 px from it on an axis. E.g. with a touch up at tick 1000 at (100,100), an
        /// event at 1030 at (103,100) keeps touch mode, while one at (110,100) clears it.
        /// </summary>
        public void OnMouseEvent(MouseEventArgs e)
        {
            // Callers drop touch-made messages before calling, so this must hold.
            Gbl.Assert(!IsFromTouch());

            var now = Environment.TickCount;

            //不是从 Click 发出，但是却紧随 Click 的MouseEvent事件
            if (now - LastTouchUpTickCount > 20)  //一些机器上 Click 与MouseEvent间隔10
            {
                if (Math.Abs(e.X - LastTouchPoint.X) > 5 || Math.Abs(e.Y - LastTouchPoint.Y) > 5)
                    IsTouchInput = false;
            }
            
        }

        /// <summary>
        /// Deadline for the tooltip and the tap window, compared with touch event times;
        /// DateTime.MaxValue means no window is open.
        /// </summary>
        private DateTime ShowTipsTime { get;set; }

        private int TouchTimeForClick = 300;// 为 MaxTouchTime 256ms + 44ms 的冗余
        /// <summary>
        /// Maps each touch handler's hash code to the control it was created for; TouchDown finds
        /// the control by the sender's hash code, and Add throws if the same key is added twice.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, System.Windows.Forms.Control> TouchControls = new System.Collections.Generic.Dictionary<int, System.Windows.Forms.Control>();
        /// <summary>
        /// Anchor of the current touch; TouchMove moves it only in steps of 10 px or more, so small
        /// moves add up against the last anchor.
        /// </summary>
        private Point LastTouchPoint;
        private int LastTouchUpTickCount;
        private PageMng Page;
        /// <summary>
        /// Position and tick count of the last real mouse down, used by the click test in
        /// ctrl_MouseClick.
        /// </summary>
        private Point MouseDownPos;
        private int MouseDownTc;
        /// <summary>
        /// Set once a touch has moved 10 px or more since touch down; it stops TouchUp from raising
        /// a click.
        /// </summary>
        private bool HasMove = false;

        /// <summary>
        /// Touch is hooked on Windows 8 or 10, or on Vista-class systems that report a ready touch
        /// digitizer. Reading ctrl.Handle forces the window handle to exist.
        /// </summary>
        public void Initialize_Touch(System.Windows.Forms.Control ctrl)
        {
            if (Gbl.IsWin8or10OperatingSystem ||
                (Gbl.IsVistaOperatingSystem && HasTouchDeviceCore()))
            {
                HasTouchDevice = true;
                IsTouchDown = false;
                TouchHandler TouchHandler = Windows7.Multitouch.Win32Helper.Factory.CreateHandler<TouchHandler>(ctrl.Handle);
                TouchControls.Add(TouchHandler.GetHashCode(), ctrl);
                TouchHandler.TouchDown += TouchHandler_TouchDown;
                TouchHandler.TouchUp += TouchHandler_TouchUp;
                TouchHandler.TouchMove += TouchHandler_TouchMove;
                TouchHandler.GestureNotify += TouchHandler_GestureNotify;

                // On control disposal the handlers are detached and the map entry removed, so
                // TouchDown can no longer find the disposed control.
                ctrl.Disposed += (a, b) =>
                {
                    TouchHandler.TouchDown -= this.TouchHandler_TouchDown;
                    TouchHandler.TouchUp -= this.TouchHandler_TouchUp;
                    TouchHandler.TouchMove -= this.TouchHandler_TouchMove;
                    TouchHandler.GestureNotify -= TouchHandler_GestureNotify;
                    TouchControls.Remove(TouchHandler.GetHashCode());
                };
            }
        }

        private void TouchHandler_GestureNotify(object sender, GestureNotifyEventArgs e)
        {
            Console.WriteLine("GestureNotify " + Environment.TickCount);
        }

        /// <summary>
        /// X and Y follow every change, but HasMove is set only past 10 px. E.g. a touch down at
        /// (100,100) then a move to (106,100) keeps HasMove false, and a move to (112,100) sets it
        /// and re-anchors.
        /// </summary>
        private void TouchHandler_TouchMove(object sender, TouchEventArgs e)
        {
            IsTouchInput = true;
            bool hasXY = LastTouchPoint != e.Location;
            if (hasXY)
            {
                int deltaX = LastTouchPoint.X - e.Location.X;
                int deltaY = LastTouchPoint.Y - e.Location.Y;
                if (Math.Abs(deltaX) >= 10 || Math.Abs(deltaY) >= 10)
                {
                    LastTouchPoint = e.Location;
                    HasMove = true;
                }

                X = e.Location.X;
                Y = e.Location.Y;

                if (BindingSprite != null) BindingSprite.Doc.OnMouseMove(BindingSprite);
            }
            
            // A touch held past the deadline closes the window, so a later lift is not a tap.
            if(e.AbsoluteTime > ShowTipsTime)
            {
                Console.WriteLine("Touch超时");
                ShowTipsTime = DateTime.MaxValue;
            }
        }
        
        /// <summary>
        /// A lift raises OnClick only when the touch never moved 10 px, the window is still open,
        /// and the lift time is within it. Up and leave are then sent whatever happened.
        /// </summary>
        private void TouchHandler_TouchUp(object sender, TouchEventArgs e)
        {
            LastTouchUpTickCount = Environment.TickCount;
            Console.WriteLine("TouchUp " + LastTouchUpTickCount + ", " + e.Location.ToString());

            IsTouchInput = true;
            IsTouchDown = false;

            LastTouchPoint = e.Location;
            X = e.Location.X;
            Y = e.Location.Y;

            if (!HasMove && ShowTipsTime != DateTime.MaxValue && e.AbsoluteTime <= ShowTipsTime)
            {
                Console.WriteLine("MouseClick occured while TouchUp.");
                if (BindingSprite != null) BindingSprite.Doc.OnClick(BindingSprite);
            }

            // BindingSprite itself stays set here; only the next SetCursorSprite replaces it.
            if (BindingSprite != null)
            {
                BindingSprite.Doc.OnMouseUp(BindingSprite);
                BindingSprite.Doc.OnMouseLeave(BindingSprite);
            }
            ShowTipsTime = DateTime.MaxValue;
            
        }

        /// <summary>
        /// Opens a 300 ms tap window, hit-tests the control under the touch, and sends mouse down
        /// to the sprite found. A down that arrives while IsTouchDown is still set is handled as a
        /// second tap.
        /// </summary>
        private void TouchHandler_TouchDown(object sender, TouchEventArgs e)
        {
            Console.WriteLine("TouchDown " + Environment.TickCount + ", " + e.Location.ToString());

            IsTouchInput = true;

            LastTouchPoint = e.Location;
            X = e.Location.X;
            Y = e.Location.Y;
            // SetCursorSprite below replaces this with the current time plus 300 ms whenever the
            // sprite changes.
            ShowTipsTime = e.AbsoluteTime.AddMilliseconds(TouchTimeForClick);
            HasMove = false;

            System.Windows.Forms.Control ctrl = TouchControls[sender.GetHashCode()];
            if (ctrl == null)
            {
                Gbl.Break();
                return;
            }

            // A down while a touch is already down: with no bound sprite it binds like a first
            // touch; otherwise a tap on the same sprite becomes click, up and leave, and a tap
            // elsewhere moves the binding.
            if (IsTouchDown)
            {
                if (BindingSprite == null)
                {
                    SetCursorSprite(GetSprite(ctrl, X, Y));
                    if (BindingSprite != null)
                    {
                        BindingSprite.Doc.OnMouseDown(BindingSprite);
                        Console.WriteLine("BindingSprite: " + BindingSprite);
                    }
                }
                else                     //已有活动精灵
                {
                    var lastSprite = BindingSprite;
                    SetCursorSprite(GetSprite(ctrl, X, Y));
                    if (BindingSprite != null)
                    {
                        // SetCursorSprite returned early for the same sprite, so no enter was sent
                        // and the window from this touch stays open until it is closed below.
                        if (lastSprite == BindingSprite)
                        {
                            BindingSprite.Doc.OnClick(BindingSprite);
                            BindingSprite.Doc.OnMouseUp(BindingSprite);
                            BindingSprite.Doc.OnMouseLeave(BindingSprite);
                            ShowTipsTime = DateTime.MaxValue;
                        }
                        else
                        {
                            BindingSprite.Doc.OnMouseDown(BindingSprite);
                            Console.WriteLine("BindingSprite: " + BindingSprite);
                        }
                    }
                }
            }
            else
            {
                // First touch: mark it down before hit-testing, so mouse messages that follow the
                // touch are ignored.
                IsTouchDown = true;
                JvgElm sp = GetSprite(ctrl, X, Y);
                SetCursorSprite(sp);
                if(BindingSprite != null)
                {
                    BindingSprite.Doc.OnMouseDown(BindingSprite);
                    Console.WriteLine("BindingSprite: " + BindingSprite);
                }
            }
        }

        /// <summary>
        /// Wraps the WinForms calls, which change the system cursor display count, so each Hide
        /// needs a matching Show before the cursor is visible again.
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
        /// Last pointer position written by both the mouse and touch handlers; hit tests read these
        /// rather than the event arguments.
        /// </summary>
        public static int X { get; private set; }
        public static int Y { get; private set; }
        /// <summary>
        /// Set only on real mouse down and kept until the next one.
        /// </summary>
        public static MouseButtons Button { get; private set; }

        public static bool Is按下鼠标右键 { get { return Button == MouseButtons.Right; } }

        #endregion

        public Cursor(PageMng page)
        {
            Page = page;
        }


        /// <summary>
        /// Subscribes the mouse handlers on ctrl. When the page is disposed, statics that point
        /// into that page are cleared, the handlers are removed, and the default cursor is
        /// restored.
        /// </summary>
        public void Bind(System.Windows.Forms.Control ctrl)
        {
            ctrl.MouseMove += this.ctrl_MouseMove;
            ctrl.MouseDown += ctrl_MouseDown;
            ctrl.MouseUp += ctrl_MouseUp;
            ctrl.MouseClick += ctrl_MouseClick;
            ctrl.MouseLeave += ctrl_MouseLeave;

            Page.Disposed += (a) =>
            {
                if (BindingSprite != null && BindingSprite.Page == Page) BindingSprite = null;
                if (MouseDownSprite != null && MouseDownSprite.Page == Page) MouseDownSprite = null;
                IsPressed = false;
                this.Unbind(ctrl);
                this.SetDefault();
            };
        }

        /// <summary>
        /// Removal works because method-group delegates with the same target and method compare
        /// equal to the ones added in Bind.
        /// </summary>
        public void Unbind(System.Windows.Forms.Control ctrl)
        {
            ctrl.MouseMove -= this.ctrl_MouseMove;
            ctrl.MouseDown -= ctrl_MouseDown;
            ctrl.MouseUp -= ctrl_MouseUp;
            ctrl.MouseClick -= ctrl_MouseClick;
            ctrl.MouseLeave -= ctrl_MouseLeave;
        }

        void ctrl_MouseLeave(object sender, System.EventArgs e)
        {
            SetCursorSprite(null);
        }

        /// <summary>
        /// A real mouse click reaches OnClick only when the element under the last pointer position
        /// is still the bound sprite and the pointer barely moved since mouse down.
        /// </summary>
        void ctrl_MouseClick(object sender, MouseEventArgs e)
        {
            if (BindingSprite == null || IsTouchDown) return;

            var sprite = GetSprite((System.Windows.Forms.Control)sender, X, Y);

            if (sprite != BindingSprite) return;

            // Manhattan distance from mouse down, e.g. a down at (10,10) and a click at (13,12)
            // give 5.
            var distance = Math.Abs(e.X - MouseDownPos.X) + Math.Abs(e.Y - MouseDownPos.Y);

            if (distance > 20)
                return;

            // Moves of 3 to 20 px are allowed only if dt + distance*200 ≤ 2000: with distance 5
            // the press must last at most 1000 ms, and with distance 10 or more no positive
            // duration passes. A distance of 2 or less always clicks.
            if (distance > 2)
            {
                var dt = Environment.TickCount - MouseDownTc;
                if (dt + distance * 200 > 2000)
                    return;
            }

            sprite.Doc.OnClick(sprite);
        }

        /// <summary>
        /// Records the press position, time and button for the click test, then notifies the bound
        /// sprite and refreshes the displayed cursor.
        /// </summary>
        void ctrl_MouseDown(object sender, MouseEventArgs e)
        {
            if (IsFromTouch() || IsTouchDown)
            {
                Console.WriteLine("MouseDown 事件来自于 Touch, " + e.X + "," + e.Y + "...已忽略");
                return;
            }

            OnMouseEvent(e);

            X = e.X;
            Y = e.Y;
            Button = e.Button;
            MouseDownPos = e.Location;
            MouseDownTc = Environment.TickCount;

            IsPressed = true;

            // Mouse input calls the element's own OnMouseDown, while touch input goes through its
            // document's OnMouseDown.
            if (BindingSprite != null)
                BindingSprite.OnMouseDown();

            Inva();
        }

        void ctrl_MouseUp(object sender, MouseEventArgs e)
        {
            if (IsFromTouch() || IsTouchDown)
            {
                Console.WriteLine("MouseUp 事件来自于 Touch, " + e.X + "," + e.Y + "...已忽略");
                return;
            }

            OnMouseEvent(e);

            X = e.X;
            Y = e.Y;

            IsPressed = false;
            if (BindingSprite != null)
                BindingSprite.OnMouseUp();

            Inva();
        }

        /// <summary>
        /// Updates the position, tells the bound sprite about the move, then re-hit-tests and
        /// rebinds if the element under the pointer changed.
        /// </summary>
        public void ctrl_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsFromTouch() || IsTouchDown)
            {
                Console.WriteLine("MouseMove 事件来自于 Touch, " + e.X + "," + e.Y + "...已忽略");
                return;
            }

            OnMouseEvent(e);

            X = e.X;
            Y = e.Y;
            
            // The old sprite gets the move before the binding may switch to a new sprite.
            if (BindingSprite != null)
                BindingSprite.OnMouseMove();

            var sp = GetSprite((System.Windows.Forms.Control)sender, X, Y);
            SetCursorSprite(sp);
            Inva();
        }

        /// <summary>
        /// Walks visible children in reverse list order, so later items win, and checks children
        /// before their parent. It returns the first element that contains the point and takes
        /// mouse input.
        /// </summary>
        static JvgElm FindSprite(JvgElm cnvs, int x, int y)
        {
            foreach (var sp in Enumerable.Reverse(cnvs.VisibleItems))
            {
                if (!sp.ScrnBounds.Contains(x, y))
                    continue;

                // Only items that are paused or have SupportUI set to true are hit.
                if (!sp.IsPause && sp.SupportUI != true)
                    continue;

                var btn = sp as IButton;
                if (btn != null)
                {
                    // A disabled button under the point ends the whole search with null, so
                    // nothing beneath it is hit either.
                    if (btn.BtnStatus == BtnState.Disabled) return null;
                }

                var matched_in_children = FindSprite(sp, x, y);
                if (matched_in_children != null) return matched_in_children;

                // An item counts as a hit only if it handles mouse-on or has tips; other items
                // fall through to the ones below.
                if (sp is IMouseOn || sp.HasTips) return sp;

                // A dialog that contains the point blocks hits on everything beneath it.
                if (sp.Bool("IsDialog")) return null;
            }

            return null;
        }


        /// <summary>
        /// The wait count overrides everything, then the starting count for default and hand
        /// cursors, and otherwise the Current type picks the cursor.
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
                if (Current == CursorType.Default || Current == CursorType.Hand)
                {
                    CurrentDisplay = System.Windows.Forms.Cursors.AppStarting;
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
                // Unknown cursor types break into the debugger helper and fall back to the normal
                // cursor.
                default:
                    Gbl.Break();
                    CurrentDisplay = normalCursor;
                    break;
            }
        }

        /// <summary>
        /// Reads and writes the cursor of the page's owner, so the cursor shown belongs to the
        /// whole owner.
        /// </summary>
        private System.Windows.Forms.Cursor CurrentDisplay
        {
            get
            {
                return Page.Owner.Cursor;
            }
            set
            {
                Page.Owner.Cursor = value;
            }
        }
    }
}
