/*
 * Keeps one image element per stone on the board, with the point's text as its id, so stones are
 * found and removed by id. PlayNode applies either a move, which places a stone and removes its
 * prisoners, or the node's setup properties. A click reports the intersection under the cursor
 * through Doc.ClickOnPoint. Two subclasses turn left-button drags into selections: one edits
 * SeLectElm only, the other writes SL properties into the current node and asks the manager to
 * redraw.
 */
using System.Drawing;
using System.Linq;
using BelsaVo.Sgf;
using BelsaVo.Sgf.Wq;

namespace BelsaVo.Svg.Wq
{
    partial class BoardElm
    {
        /// <summary>
        ///   显示棋子的元素。
        /// </summary>
        public class StoneElm : GElm, IClick, IMouseOn
        {
            protected BoardElm Doc { get { return this.AncestorElm<BoardElm>(); } }
            public float Box { get { return Doc.Box; } }
            public float Rad { get { return Doc.Rad; } }
            protected float BeginX { get { return Doc.BeginX; } }
            protected float BeginY { get { return Doc.BeginY; } }

            #region 模型方法
            public void Initialize()
            {
                Clear();
            }
            private float BoxScale { get { return Box / Doc.Box9路对弈棋盘的格长; } }
            public void OnClick()
            {
                // Before OnInit there is no manager, so clicks are ignored; so are clicks off
                // every intersection.
                XY xy = Doc.Mng == null ? XY.UnKnown : Doc.GetXY();
                if (!xy.IsUnknown) Doc.ClickOnPoint?.Invoke(xy);
            }
            public void PlayNode(SgfNode node)
            {
                var std = node.Std;
                if (std != null)
                {
                    PlayStandard(std);
                    return;
                }
                foreach (WqSetup setup in node.OfType<WqSetup>()) PlaySetup(setup);
            }
            private void PlayStandard(SgfStd std)
            {
                // A pass changes nothing. Each prisoner must match exactly one stone element by
                // id, or Single throws.
                if (std.Xy.IsPass) return;
                SetStone(std.Xy, (ST)std.Color);
                if (!std.HasPrisoner) return;
                foreach (var xy in std.Prisoners)
                {
                    var stone = this.Single(j => j.Id == xy.ToString());
                    stone.Dispose();
                }
            }
            private void PlaySetup(WqSetup setup)
            {
                // An HA setup places black stones on the handicap points the board size gives; any
                // other setup places its coordinates in setup.St.
                if (setup.Key == "HA")
                {
                    foreach (var xy in Doc.Board.Size.EnumHandicaps(setup))
                        SetStone(xy, ST.Black);
                }
                else
                {
                    foreach (var xy in setup.Coors)
                        SetStone(xy, setup.St);
                }
            }
            public void SetStone(XY xy, ST st)
            {
                // Removing from an empty point only triggers the Gbl.Break仅提示 notice and returns.
                if (st == ST.空)
                {
                    var elm = ById(xy.ToString());
                    if (elm == null)
                    {
                        Gbl.Break仅提示("原位置为空时进行AE操作：" + xy);
                        return;
                    }
                    elm.Dispose();
                }
                else
                {
                    var stone = ById(xy.ToString());
                    if (stone != null)
                    {
                        // A stone of the same colour is left as it is; one of the other colour is
                        // replaced.
                        if (stone.Attr("棋子颜色") == "黑" && st.IsBlack) return;
                        if (stone.Attr("棋子颜色") == "白" && st.IsWhite) return;
                        stone.Dispose();
                    }
                    var item = (ImageElm)Doc.Defs.ById(st.IsBlack ? "棋子.黑子" : "棋子.白子");
                    stone = Page.ReadSvgXml(item.OuterXml);
                    stone.SetAttr("id", xy.ToString());
                    var region = new RectangleF(Doc.StoneX(xy.x), Doc.StoneY(xy.y), stone.Float("width"), stone.Float("height"));
                    if (Box != Doc.Box9路对弈棋盘的格长) region.Size = new SizeF(region.Width * BoxScale, region.Height * BoxScale);
                    stone.SetAttr("x", region.X.ToString());
                    stone.SetAttr("y", region.Y.ToString());
                    stone.SetAttr("width", region.Width.ToString());
                    stone.SetAttr("height", region.Height.ToString());
                    stone.SetAttr("棋子颜色", st.IsBlack ? "黑" : "白");
                    Import(stone);
                }
            }
            #endregion
        }
        /// <summary>
        ///   显示棋子的元素。同时支持临时选择区域操作。
        /// </summary>
        public class StoneElm支持临时选择区域 : StoneElm
        {
            private BoardElm.SeLectElm SeLect { get { return Doc.SeLect; } }

            private bool IsMouseDown = false; // 支持鼠标按下瞬间的操作
            /// <summary>
            /// A right-button press does not start a drag.
            /// </summary>
            public override void OnMouseDown()
            {
                base.OnMouseDown();
                if (Cursor.Is按下鼠标右键) return;
                IsMouseDown = true;
            }
            public override void OnMouseMove()
            {
                base.OnMouseMove();
                if (IsMouseDown)
                {
                    var xy = Doc.GetXY();
                    if (xy.IsUnknown) return;
                    // Points are added once each as the cursor crosses them; a right-button
                    // release empties the selection, and leaving the element ends the drag.
                    if (!SeLect.Contains(xy)) SeLect.Add(xy);
                }
            }
            public override void OnMouseUp()
            {
                base.OnMouseUp();
                if (Cursor.Is按下鼠标右键)
                {
                    if (SeLect.HasPoints) SeLect.Clear();
                }
                else if (IsMouseDown)
                {
                    IsMouseDown = false;
                }
            }
            public override void OnMouseLeave() // 支持鼠标离开后弹起(主要是处理按下左键后把鼠标移动到窗口外的情况)。
            {
                base.OnMouseLeave();
                IsMouseDown = false;
            }
        }
        /// <summary>
        ///   显示棋子的元素。同时支持永久选择区域操作。
        /// </summary>
        public partial class StoneElm支持永久选择区域 : StoneElm
        {
            private BoardElm.SeLectElm SeLect
            {
                get { return Doc.SeLect; }
            }
            private bool IsMouseDown = false; // 支持鼠标按下瞬间的操作
            // 支持回退操作，即取消删除操作。
            private string lastSelectPoints = null;
            public override void OnMouseDown()
            {
                base.OnMouseDown();
                if (Cursor.Is按下鼠标右键) return;
                IsMouseDown = true;
                lastSelectPoints = null; // 重新点击时取消上一次的回退操作。
            }
            public override void OnMouseMove()
            {
                base.OnMouseMove();
                if (IsMouseDown)
                {
                    XY xy = Doc.GetXY();
                    if (xy.IsUnknown) return;
                    if (!SeLect.Contains(xy)) Add(xy);
                }
            }
            public override void OnMouseUp()
            {
                base.OnMouseUp();
                if (Cursor.Is按下鼠标右键)
                {
                    if (SeLect.HasPoints)
                    {
                        lastSelectPoints = SeLect.Attr("Points");
                        Clear();
                    }
                }
                else if (IsMouseDown)
                {
                    IsMouseDown = false;
                }
            }
            public override void OnMouseLeave() // 支持鼠标离开后弹起(主要是处理按下左键后把鼠标移动到窗口外的情况)。
            {
                base.OnMouseLeave();
                IsMouseDown = false;
            }
            /// <summary>
            /// Each new point is written as an SL property on the current node; the record is
            /// marked modified and the manager redraws from Doc.Node, so the selection layer picks
            /// it up from there.
            /// </summary>
            private void Add(XY xy)
            {
                Doc.Node.AddProp("SL", xy);
                Doc.Mng.IsModified = true;
                Doc.Mng.DoInva(Doc.Node);
            }
            private void Clear()
            {
                lastSelectPoints = SeLect.Attr("Points");
                // The current points are kept in lastSelectPoints first. Depending on IsSame, SL
                // is then set to null or to an empty SL[].
                if (IsSame) Doc.Node.SetProp("SL", (string)null); else Doc.Node.SetProp("SL[]");
                Doc.Mng.IsModified = true;
                Doc.Mng.DoInva(Doc.Node);
            }
        }
    }
}
