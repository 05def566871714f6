/*
 * Routes mouse wheel deltas from a control to a handler, but only while the form that owns the
 * control's page is active. The handler is removed when the control is disposed. On systems other
 * than Windows 8 or 10, the control also takes focus while the mouse is over it and hands focus
 * back when the mouse leaves.
 */
using System;
using System.Windows.Forms;
using BelsaVo.Wf;
using Action = System.Action;

namespace BelsaVo.Wf
{
    public static class MouseWheelNevigator
    {
        /// <summary>
        /// Shared by every registered control, so it holds the focus saved by the most recent
        /// MouseEnter.
        /// </summary>
        static Control lastFocusControl;

        public static void Register(Control cntrl, Action<int> handler)
        {
            MouseEventHandler mouseWheel = (s, e) =>
            {
                // Throws when the page owner is not a Form, so a control may only be registered
                // under a form-owned page.
                if (cntrl.GetPage().Owner is Form form)
                {
                    if (form.IsActive) handler(e.Delta);
                }
                else
                    throw Gbl.Exception();
            };

            cntrl.MouseWheel += mouseWheel;

            // Unhooking on Disposed drops the closure's reference to the handler.
            cntrl.Disposed += delegate { cntrl.MouseWheel -= mouseWheel; };

            if (!Gbl.IsWin8or10OperatingSystem)
            {
                cntrl.MouseEnter += (s, e) =>
                {
                    lastFocusControl = GetLastFocusControl(cntrl.FindForm());
                    cntrl.Focus();
                };

                cntrl.MouseLeave += (s, e) =>
                {
                    if (lastFocusControl != null)
                        lastFocusControl.Focus();
                };
            }
        }
        /// <summary>
        /// Follows ActiveControl down through nested containers to the innermost focused control; a
        /// container with no active control returns itself.
        /// </summary>
        static Control GetLastFocusControl(ContainerControl parent)
        {
            var ctrl = parent.ActiveControl;
            if (ctrl == null) return parent;

            if (ctrl is ContainerControl container)
                return GetLastFocusControl(container);
            else
                return ctrl;
        }
    }
}
