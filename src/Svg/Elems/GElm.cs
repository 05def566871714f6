/*
 * Defines the group elements. SvgElm is a root carrying viewBox, ClientSize and aspect-ratio
 * settings, and GElm is a plain container. SingleFrameGElm has a VisibleItem setter that shows one
 * child and hides the rest. AnimatElm steps that visible child through its siblings on a timer to
 * play frame-by-frame animation.
 */
using System;
using System.Linq;

namespace BelsaVo.Wf.Svg
{
    public class SvgElm : GElm
    {
        public static float DefWidth = 1280, DefHeight = 800;

        public ParType PreserveAspectRatio
        {
            // Assigning the zero enum value passes null, keeping the attribute absent; reading
            // falls back to xMidYMid.
            set { this.SetAttr("preserveAspectRatio", value == 0 ? null : value.ToString()); }
            get { return this.Enum("preserveAspectRatio", ParType.xMidYMid); }
        }

        public System.Drawing.RectangleF ViewBox => Parser.ToRectF(Attr("viewBox"));

        public System.Drawing.Size ClientSize => Parser.ToSize(Attr("ClientSize"));

        public SvgElm(Builder bb)
            : base(bb)
        {
            // Replaces the GraphicsData the VisElm constructor created with the Svg variant.
            GraphData = new GraphicsData.Svg(this);
        }
    }

    public class GElm : VisElm
    {
        public GElm(Builder bb)
            : base(bb)
        {
        }
    }

    /// <summary>
    /// 一个单帧的子节点，该节点下的每个元素都只显示一个
    /// </summary>
    public class SingleFrameGElm : GElm
    {
        public SingleFrameGElm(Builder bb)
            : base(bb)
        {
        }

        /// <summary>
        /// 获取或设置可视的链节，设置时，如果无此节点，则都不可视。
        /// 可视的链节具有「可点击触发器」而不可视的链节则不具备。
        /// </summary>
        public VisElm VisibleItem
        {
            // Passing null, or an element that is not a child, hides every child.
            set { foreach (VisElm item in VisItems) item.Visible = value == item; } // 此写法比用Linq写法要快非常多。
            get { return VisItems.FirstOrDefault(e => (e).Visible); }
        }

        /// <summary>
        /// 通过自定义的方法进行匹配
        /// </summary>
        public void SetVisibleItem(Func<JvgElm, bool> predicate)
        {
            // SingleOrDefault throws if more than one element matches, and no match leaves
            // visibility as it was. The match must be a VisElm or the cast throws.
            var elm = this.SingleOrDefault(predicate);
            if (elm != null) VisibleItem = (VisElm)elm;
        }
    }

    /// <summary>
    /// 动画图元素。
    /// 实质上是一个内部帧图片集的选择器。
    /// 将最外层的G元素改为这个元素即可。
    /// </summary>
    public class AnimatElm : SingleFrameGElm
    {
        public AnimatElm(Builder bb)
            : base(bb)
        {
        }

        private float FrameTime;
        private float Elapsed;

        protected override void OnKeyDataChanged()
        {
            // A missing FrameTime attribute means 0.2 seconds per frame; values below 0.1 throw.
            FrameTime = float.Parse(Attr("FrameTime") ?? "0.2"); // 一帧的时间
            if (FrameTime < 0.1f) throw Gbl.Exception(null);
        }

        public override void Update(float elapsed)
        {
            // 执行下一帧。
            base.Update(elapsed);
            if (!Visible) return; // 将结束时不会进入
            Elapsed += elapsed;

            // Leftover time carries over, and a long tick can advance several frames: with
            // FrameTime 0.2, an elapsed of 0.5 shows two frames and keeps 0.1.
            while (Elapsed >= FrameTime) // 一帧时间短于FrameTime的话 不更新
            {
                Elapsed -= FrameTime;
                var org = VisibleItem;
                var next = FindNextVisibleItemCore(org);
                org.Visible = false;
                next.Visible = true;
            }
        }

        /// <summary>
        /// 找出链表中「下一个可视」的项
        /// </summary>
        private static VisElm FindNextVisibleItemCore(VisElm org)
        {
            var node = org.PrevSiblingCore; // 由于SVG和PowerTrees将链表的方向相反了，取下一个实际上是取PrevSibling
            while (true)
            {
                if (node is VisElm ve) return ve;
                // Non-VisElm siblings are skipped, and after the first sibling the search wraps to
                // the parent's LastChild, so the frames cycle.
                if (node == null) // 说明到末尾了，下一个为首元素
                {
                    node = org.Parent.LastChild;
                    if (node is VisElm ve1) return ve1;
                }
                node = node.PrevSiblingCore;
            }
        }
    }
}
