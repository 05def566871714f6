/*
 * Slides two controls together by the same per-frame step on a 40 ms WinForms timer, then snaps
 * both to the deactivated control's starting location and invokes an optional callback.
 * `SwapControl` only starts the run: the private `_SwapControl` precomputes the frame count and
 * step, and the timer's tick handler does all the moving.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BelsaVo.Wf
{
    public static class ControlAnimator
    {
        private const int FramesPerSecond = 25; // 25 frames per second
        private const int Velocity = 1200; // 1200 pixels per second
        /// <summary>
        /// Adds a fixed 200-pixel margin, so even a zero distance animates: (0 + 200) / 1200 ≈
        /// 0.167 s. A 1000-pixel move gives (1000 + 200) / 1200 = 1 s.
        /// </summary>
        private static float GetSeconds(float distance) => (distance + 200) / Velocity;
        private static float GetSeconds(int deltaX, int deltaY) => GetSeconds((float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY));

        /// <summary>
        /// Returns immediately; the animation runs later on the UI thread as timer ticks arrive.
        /// </summary>
        public static void SwapControl(Control activate, Control deactivate, Action callback)
        {
            new _SwapControl(activate, deactivate, callback);
        }

        private class _SwapControl
        {
            private Control ucNew;
            private Control ucOld;
            /// <summary>
            /// Location every control ends on once the frame count runs out.
            /// </summary>
            private Point Obj;
            /// <summary>
            /// Per-frame step applied to both controls, kept as floats so fractional steps
            /// accumulate instead of truncating each frame.
            /// </summary>
            private PointF Delta;
            private PointF Curr;
            private PointF Curr2;
            /// <summary>
            /// Frames remaining; the last tick snaps positions instead of stepping.
            /// </summary>
            private int Times;
            private Timer Timer;
            private Action Callback;
            public _SwapControl(Control ucActivate, Control ucDeactivate, Action callback)
            {
                ucNew = ucActivate;
                ucOld = ucDeactivate;
                Callback = callback;
                Obj = ucOld.Location;
                Curr = new PointF(ucActivate.Left, ucActivate.Top);
                Curr2 = new PointF(ucDeactivate.Left, ucDeactivate.Top);
                // The step and frame count come from the activated control's trip to (0,0); the
                // deactivated control reuses the same step.
                Times = GetTimes(ucActivate, Point.Empty, out Delta);
                PageMng p = ucActivate.GetPage();
                Gbl.Assert(p != null);
                this.Timer = new Timer();
                p.Add(Timer);
                this.Timer.Interval = 40; // 25 frames per second
                this.Timer.Tick += Timer_Tick;
                this.Timer.Start();
            }

            private void Timer_Tick(object sender, EventArgs e)
            {
                // Decrementing before the test means a count of 25 gives 24 stepped frames plus
                // one final snap tick.
                if (--this.Times <= 0)
                {
                    this.Timer.Stop();
                    this.Timer.Dispose();
                    // Exact assignment removes any rounding drift left by the float steps.
                    ucNew.Location = Obj;
                    ucOld.Location = Obj;
                    Callback?.Invoke();
                }
                else
                {
                    Curr = new PointF(Curr.X + Delta.X, Curr.Y + Delta.Y);
                    ucNew.Location = new Point((int)Curr.X, (int)Curr.Y);
                    Curr2 = new PointF(Curr2.X + Delta.X, Curr2.Y + Delta.Y);
                    ucOld.Location = new Point((int)Curr2.X, (int)Curr2.Y);
                }
            }

            // 用带方向的速度矢量，每帧的距离和方向都是确定的。
            private int GetTimes(Control c, Point target, out PointF delta)
            {
                // Distance from the control's top-left corner to the target.
                float distance = (float)Math.Sqrt((target.X - c.Left) * (target.X - c.Left) + (target.Y - c.Top) * (target.Y - c.Top)); // 使用勾股定理
                float seconds = GetSeconds(distance);
                // Example: a control at Left 1000, Top 0 gives seconds = 1 and a step of (-40, 0)
                // per frame.
                delta = new PointF((target.X - c.Left) / seconds / FramesPerSecond, (target.Y - c.Top) / seconds / FramesPerSecond);
                // Truncates, so the minimum, at zero distance, is (int)(0.167 × 25) = 4 frames.
                return (int)(seconds * FramesPerSecond);
            }
        }
    }
}
