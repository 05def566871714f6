// Stand-in for the Windows 7 Multitouch library (a touch device). Only the members the launcher's cursor
// (src/Svg/Cursor.cs) calls. There is no touch device here: a handler is created for a window and raises no events.
using System;
using System.Drawing;

namespace Windows7.Multitouch
{
    public class TouchEventArgs : EventArgs
    {
        public Point Location { get; set; }
        public DateTime AbsoluteTime { get; set; }
    }

    public class GestureNotifyEventArgs : EventArgs { }

    public class TouchHandler
    {
        public IntPtr Handle { get; internal set; }
        public event EventHandler<TouchEventArgs> TouchDown;
        public event EventHandler<TouchEventArgs> TouchUp;
        public event EventHandler<TouchEventArgs> TouchMove;
        public event EventHandler<GestureNotifyEventArgs> GestureNotify;
    }

    public static class Win32Helper
    {
        public static class Factory
        {
            public static T CreateHandler<T>(IntPtr hWnd) where T : TouchHandler, new() => new T { Handle = hWnd };
        }
    }
}
