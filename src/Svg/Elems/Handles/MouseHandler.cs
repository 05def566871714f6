/*
 * Child elements that react to mouse events on their parent. Subclasses implement DoEvent, and
 * OnClick raises the parent's click for a left-button event. Button switches the page cursor to a
 * hand between Enter and Leave events.
 */
using System;
using System.Drawing;

namespace BelsaVo.Wf.Svg
{
    /// <summary>
    /// 用于处理「鼠标事件」的元素
    /// </summary>
    public abstract class MouseHandler : MetaElm
    {
        public abstract void DoEvent(MouseEvent me);

        /// <summary>
        /// 处理操作的模式
        /// </summary>
        public MouseHandlerSta Sta
        {
            // The zero value passes null; reading a missing attribute gives
            // MouseHandlerSta.Default.
            set { this.SetAttr("Sta", value == 0 ? null : value.ToString()); }
            get { return this.Enum("Sta", MouseHandlerSta.Default); }
        }

        /// <summary>
        /// 识别单击事件
        /// </summary>
        public virtual void OnClick(MouseEvent me)
        {
            // Clicks with any other button are ignored.
            if (me.Button == System.Windows.Forms.MouseButtons.Left)
                Parent.OnClicked();
        }

        public MouseHandler(Builder bb)
            : base(bb)
        {
        }

        public void DoEvent(MouseEventType type, PointF loc) => DoEvent(new MouseEvent(type, loc));

        protected override void OnKeyDataChanged()
        {
            // Changing the handler's data marks the parent so it reprocesses its own key data.
            Parent.IsKeyDataChanged = true;
        }

        public override string ToString() => $"({GetType().Name},{Sta})Parent={Parent}";

        /// <summary>
        /// 鼠标移入时显示手形光标，移出时恢复默认光标
        /// </summary>
        public class Button : MouseHandler
        {
            public Button(Builder bb)
                : base(bb)
            {
            }

            public override void DoEvent(MouseEvent me)
            {
                // Only Enter and Leave change the cursor; every other event type does nothing.
                if (me.Type == MouseEventType.Enter)
                    Doc.Page.Cursor.SetHand();
                else if (me.Type == MouseEventType.Leave)
                    Doc.Page.Cursor.SetDefault();
            }
        }
    }
}
