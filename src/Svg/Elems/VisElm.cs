/*
 * Base for elements that are drawn. It owns a GraphicsData, stores visibility in the display
 * attribute and opacity in the opacity attribute, and multiplies opacity up the parent chain for
 * drawing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BelsaVo.Wf.Svg
{
    public abstract class VisElm : JvgElm
    {
        public GraphicsData GraphData { get; protected set; }

        public VisElm(Builder bb)
            : base(bb)
        {
            GraphData = new GraphicsData(this);
        }

        /// <summary>
        /// 用于「显示/隐藏」效果
        /// </summary>
        public bool Visible
        {
            get => this.Attr("display") != "none";
            set
            {
                // Showing passes null so the display value is dropped; hiding sets it to none.
                this.SetAttr("display", value ? null : "none");
            }
        }

        /// <summary>
        /// 包括祖辈的显示/隐藏效果。
        /// </summary>
        public bool Visible包括祖辈 => this.AttrAncestor("display") != "none";

        /// <summary>
        /// Update is not allowed while the element itself is hidden.
        /// </summary>
        protected override bool AllowUpdate => base.AllowUpdate && Visible;

        public IEnumerable<VisElm> VisItems => this.OfType<VisElm>();

        /// <summary>
        /// 改变对象透明度。是透明度，不是浓度。
        /// </summary>
        public float Opacity
        {
            get
            {
                var ord = this.Attr("opacity");
                // A missing attribute means fully opaque; setting 1 passes null so the default
                // stays implicit.
                return ord == null ? 1f : Parser.ToFloat(ord, 0f);
            }
            set { this.SetAttr("opacity", value == 1 ? null : value.ToString()); }
        }

        protected float GetTotalOpacity()
        {
            // The element's own opacity is multiplied by every ancestor's: 0.5 under a parent at
            // 0.4 gives 0.2.
            var opacity = Opacity;
            var parent = this.Parent;
            while (parent != null)
            {
                opacity *= parent.Opacity;
                parent = parent.Parent;
                if (parent == null) break;
            }
            return opacity;
        }
    }
}
