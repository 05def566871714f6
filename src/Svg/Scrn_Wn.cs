/*
 * Tracks how the designed screen area maps onto a WinForms control. Whenever the control's size
 * changes, the scale and location of the best-fitting area are recomputed with equal X and Y
 * scale. The view properties derive the visible left edge and width from that. Static helpers walk
 * the element tree to get an element's absolute position and scale by combining each ancestor's
 * translation and scale.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BelsaVo.Wf.Svg
{
    /// <summary>
    /// 主窗体显示控制类。
    /// Display 指的是 Window(透明象素)或Form(窗体)
    /// Screen 指的是 Form(窗体)或人的眼睛看到的屏幕（呈一个比原始显示器大1像素的的矩形）
    /// </summary>
    public class Scrn_Wn : Wf.Scrn_Wn
    {
        public Control Ctrl;
        public PointF Loc { get; protected set; }
        /// <summary>
        /// The location's X converted back to unscaled units: Loc.X 50 with ScaleX 0.5 gives 100.
        /// </summary>
        public int ViewLeft { get { return (Loc.X / ScaleX).Round(); } }
        public int ViewRight { get { return Width_Std + System.Math.Min(0, ViewLeft); } }
        /// <summary>
        /// A negative ViewLeft shrinks the view on both sides: ViewLeft -10 gives a width 20 less
        /// than Width_Std, while any ViewLeft of 0 or more leaves it at Width_Std.
        /// </summary>
        public int ViewWidth { get { return Width_Std + System.Math.Min(0, ViewLeft) * 2; } }
        public int Width { get { return Width_Std; } }
        public int Height { get { return Height_Std; } }
        /// <summary>
        /// 注意：此属性值当 ViewLeft>=0 时，不等于 ViewWidth
        /// </summary>
        public int Right { get { return Width_Std + ViewLeft; } }
        public PointF CenterPoint { get { return new PointF(Width / 2, Height / 2); } }
        /// <summary>
        /// 检查是否有缩放
        /// </summary>
        public bool NoScale => ScaleX == 1 && ScaleY == 1;
        /// <summary>
        /// 检查是否有缩放
        /// </summary>
        public bool IsScale => ScaleX != 1 || ScaleY != 1;
        /// <summary>
        /// 是否等比模式
        /// </summary>
        public bool Is等比模式 => ScaleX == ScaleY;
        /// <summary>
        /// 是否窄模式（客户端宽度<设计参考宽度）
        /// </summary>
        public bool Is窄模式 => ScaleX < ScaleY;
        /// <summary>
        /// 是否胖模式（客户端宽度>设计参考宽度）
        /// </summary>
        public bool Is胖模式 => ScaleX > ScaleY;

        /// <summary>
        /// Set together by OnClientSizeChanged, where ScaleY is copied from ScaleX.
        /// </summary>
        public float ScaleX = 1, ScaleY = 1;

        bool IsClientSizeChanging = false;

        public Scrn_Wn(Control ctrl)
        {
            Ctrl = ctrl;
            // Later resizes recompute the mapping; the next line computes it once for the current
            // size.
            Ctrl.SizeChanged += (s, e) => OnClientSizeChanged(((Control)s).Size);
            OnClientSizeChanged(ctrl.Size);
        }

        public static Size 根据模式创建ClientSize()
        {
            var rect = GetWorkingArea();
            var width = rect.Width - 窗体模式ExtraWidth;
            var height = rect.Height - 窗体模式ExtraHeight;
            if (width < Width_Std || height < Height_Std)
            {
                // When the working area minus the window extras is below standard, the size keeps
                // a 1280 by 800 ratio: 960 by 700 available gives ratio 0.75 and 960 by 600.
                var ratio = System.Math.Min(width / 1280f, height / 800f);
                return new Size((ratio * 1280).Round(), (ratio * 800).Round());
            }
            return new Size(Width_Std, Height_Std);
        }

        public void ResetParams()
        {
            ScaleX = ScaleY = 1;
            Loc = new PointF();
        }

        private void OnClientSizeChanged(Size size)
        {
            // The flag blocks re-entry if recomputing triggers another size event, and a zero
            // width or height is ignored.
            if (IsClientSizeChanging) return;
            if (size.Width == 0 || size.Height == 0) return;

            IsClientSizeChanging = true;
            var lstWidth = ViewWidth;

            Loc = 获取最合适的显示区域_等比方式(out ScaleX, size);

            // Equal scales keep the designed aspect ratio, so Is等比模式 holds after each
            // recalculation.
            ScaleY = ScaleX;

            IsClientSizeChanging = false;
        }

        public static float GetX(JvgElm sp)
        {
            // This is recursive: a child's TX is scaled by the product of all ancestor scales and
            // added to the parent's absolute X, so TX 10 under a root at TX 100 with ScaleX 2
            // gives 120.
            return (sp.Parent == null) ? sp.TX : sp.TX * GetTotalScaleX(sp.Parent) + GetX(sp.Parent);
        }
        public static float GetY(JvgElm sp)
        {
            return (sp.Parent == null) ? sp.TY : sp.TY * GetTotalScaleY(sp.Parent) + GetY(sp.Parent);
        }

        public static PointF GetLocation(JvgElm sp)
        {
            return new PointF(GetX(sp), GetY(sp));
        }

        public static float GetTotalScaleX(JvgElm sp)
        {
            // The root's own scale ends the recursion, so the result is the product of ScaleX
            // along the whole chain.
            if (sp.Parent == null) return sp.ScaleX;
            return sp.ScaleX * GetTotalScaleX(sp.Parent);
        }
        public static float GetTotalScaleY(JvgElm sp)
        {
            if (sp.Parent == null) return sp.ScaleY;
            return sp.ScaleY * GetTotalScaleY(sp.Parent);
        }
    }
}
