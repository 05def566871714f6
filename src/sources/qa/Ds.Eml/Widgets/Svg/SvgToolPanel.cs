/*
 * Turns an SVG into a toolbar where each id'd image is a clickable button, and clicks surface as
 * ButtonClicked with the image id. Each root copies the 鼠标, 按下 and 选中 images from one shared state
 * SVG as hidden overlays. A MouseHandler on each button moves these overlays onto its V2 on enter,
 * down and leave. CheckedButton places 选中 and keeps the name in its ButtonName attribute.
 */
using BelsaVo.Wf;
using System;
using System.Linq;

namespace BelsaVo.Wf.Svg
{
    public class SvgToolPanel : SvgPanel
    {
        class RootElm : SvgElm
        {
            /// <summary>
            /// Loaded once in the static constructor and shared by every toolbar; each RootElm
            /// copies its overlays out of it.
            /// </summary>
            static SvgElm Root按钮状态;
            static RootElm()
            {
                Root按钮状态 = Gbl.Page.ReadSvgRk("Global.ToolbarIconState");
            }

            protected override PkElm BuildSub(SubBuilder bb)
            {
                // Images with no id, ids starting with 分隔条, and the three overlay images get no
                // handler, so they raise no clicks.
                if (bb.Name == "image" && bb.Id!=null && !bb.Id.StartsWith("分隔条") && !bb.Id.In("鼠标", "按下", "选中"))
                {
                    var btn1 = (ImageElm)base.BuildSub(bb);
                    btn1.Append<MouseHandler>("Mouse");

                    // Forwards to the owning panel, which raises ButtonClicked with the image id.
                    btn1.Clicked += b=>Owner.OnButtonClicked(b.Id);
                    return btn1;
                }

                return base.BuildSub(bb);
            }

            private SvgToolPanel Owner => (SvgToolPanel)Doc.BindingControl;

            public ImageElm 鼠标;
            public ImageElm 按下;
            public ImageElm 选中;

            public RootElm(Builder bb) : base(bb)
            {
                鼠标 = (ImageElm)AppendToBegin(Root按钮状态.ById("鼠标"));
                鼠标.Visible = false;
                按下 = (ImageElm)AppendToBegin(Root按钮状态.ById("按下"));
                按下.Visible = false;
                选中 = (ImageElm)AppendToBegin(Root按钮状态.ById("选中"));
                选中.Visible = false;
            }

            private void SetMouseOnButton(VisElm btn)
            {
                if (btn == null)
                {
                    鼠标.Visible = false;
                }
                else
                {
                    // 鼠标 and 按下 are never shown together: showing one hides the other.
                    按下.Visible = false;
                    鼠标.Visible = true;

                    鼠标.V2 = btn.V2;
                }
            }
            private void SetMouseDownButton(VisElm btn)
            {
                if (btn == null)
                {
                    按下.Visible = false;
                }
                else
                {
                    鼠标.Visible = false;
                    按下.Visible = true;

                    按下.V2 = btn.V2;
                }
            }

            public string CheckedButton
            {
                // The name lives in the ButtonName attribute of 选中; setting null hides it and
                // removes the attribute.
                get => 选中.Attr("ButtonName");
                set
                {
                    if (value == null)
                    {
                        选中.Visible = false;
                        选中.RemoveAttr("ButtonName");
                    }
                    else
                    {
                        var vis = ById<ImageElm>(value);

                        选中.Visible = true;
                        选中.SetAttr("ButtonName", value);

                        选中.V2 = vis.V2;
                    }
                }
            }

            public class MouseHandler : BelsaVo.Wf.Svg.MouseHandler
            {
                /// <summary>
                /// The handler is appended to a button, so Parent is the button and Parent.Parent
                /// must be the RootElm; a more deeply nested button would fail this cast.
                /// </summary>
                RootElm Root => (RootElm)Parent.Parent;
                public MouseHandler(Builder bb) : base(bb)
                {
                }

                public override void DoEvent(MouseEvent me)
                {
                    if (me.Type == MouseEventType.Enter)
                    {
                        Root.SetMouseOnButton(Parent);
                    }
                    else if (me.Type == MouseEventType.Down)
                    {
                        Root.SetMouseDownButton(Parent);
                    }
                    else if (me.Type == MouseEventType.Leave)
                    {
                        // Leaving clears both overlays, so a press that leaves the button does not
                        // stay highlighted.
                        Root.SetMouseOnButton(null);
                        Root.SetMouseDownButton(null);
                    }
                }
            }
        }

        new RootElm Root => (RootElm)base.Root;


        public event Action<string> ButtonClicked;
        protected void OnButtonClicked(string name)
        {
            ButtonClicked?.Invoke(name);
        }

        public ImageElm this[string name]
        {
            get => Root.ById<ImageElm>(name);
        }

        public string CheckedButton
        {
            // Null when Gbl.RunTime is false or before the root has loaded.
            get => BelsaVo.Gbl.RunTime ? Root?.CheckedButton : null;
            set
            {
                // Before BindRes has built the root, the value is dropped, not stored for later.
                if (Root == null) return;

                Root.CheckedButton = value;
            }
        }

        protected override SvgElm OnCreateRoot(ResKey rk)
        {
            RootElm root = this.GetPage().ReadSvgRk<RootElm>(rk);
            // Aligns the toolbar drawing to the panel's top-left.
            root.PreserveAspectRatio = ParType.xMinYMin;
            return root;
        }
    }
}
