/*
 * Plays capture animations from a node's SgfCap property on a layer of its own. Each value names a
 * colour, one or more points and an optional animation type. Every animation first places a
 * temporary stone at the point, then imports an animation group from the Wq.Cap resource. A chain
 * of move, rotate, sleep and fade managers follows, each started from the previous one's callback.
 * The temporary stone is disposed partway through and the group at the end.
 */
using System;
using System.Drawing;
using System.Linq;
using BelsaVo.Sgf;
using BelsaVo.Sgf.Wq;

namespace BelsaVo.Svg.Wq
{
    partial class BoardElm
    {
        public class CapElm : GElm
        {
            private BoardElm Doc { get { return this.AncestorElm<BoardElm>(); } }
            #region 模型方法
            public void Initialize()
            {
                Clear();
            }
            public void PlayNode(SgfNode node)
            {
                 SgfCap cap = node.Prop<SgfCap>();
                if (cap == null) return;
                // Each value must have at least two '/'-separated parts: "B" means black and
                // anything else white, the second part holds points joined by '_', and a missing
                // third part means type 1. So B/p_q/2 plays the type-2 animation for black at p
                // and q, and a type other than 1, 2 or 3 plays nothing.
                foreach (var item in cap.Vals)
                {
                    var items = item.Split('/');
                    ColorType color = items[0] == "B" ? ColorType.黑 : ColorType.白;
                    string coors = items[1];
                    int type = items.Length == 2 ? 1 : int.Parse(items[2]);
                    switch (type)
                    {
                        case 1:
                            foreach (var coor in coors.Split('_')) CreateCapture1(color, coor);
                            break;
                        case 2:
                            foreach (var coor in coors.Split('_')) CreateCapture2(color, coor);
                            break;
                        case 3:
                            foreach (var coor in coors.Split('_')) CreateCapture3(color, coor);
                            break;
                    }
                }
            }
            /// <summary>
            /// Clones the stone definition the same way StoneElm.SetStone does: the element's id is
            /// the point's text, it sits at StoneX/StoneY and is scaled by Box over the 9x9
            /// spacing, and its 棋子颜色 attribute holds the colour.
            /// </summary>
            private JvgElm CreateStoneElm(XY xy, ST st)
            {
                RootElm stoneElm = Page.ReadSvgXml(Doc.Defs.ById(st.IsBlack ? "棋子.黑子" : "棋子.白子").OuterXml);
                stoneElm.SetAttr("id", xy.ToString());
                RectangleF regionStone = new RectangleF(Doc.StoneX(xy.x), Doc.StoneY(xy.y), stoneElm.Float("width"), stoneElm.Float("height"));
                if (Doc.Box != Doc.Box9路对弈棋盘的格长)
                {
                    float boxScale = Doc.Box / Doc.Box9路对弈棋盘的格长;
                    regionStone.Size = new SizeF(regionStone.Width * boxScale, regionStone.Height * boxScale);
                }
                stoneElm.SetAttr("x", regionStone.X.ToString());
                stoneElm.SetAttr("y", regionStone.Y.ToString());
                stoneElm.SetAttr("width", regionStone.Width.ToString());
                stoneElm.SetAttr("height", regionStone.Height.ToString());
                stoneElm.SetAttr("棋子颜色", st.IsBlack ? "黑" : "白");
                return Import(stoneElm);
            }
            /// <summary>
            ///   创建提子动画1：老鹰飞落，送子到棋盘，把提子带走
            /// </summary>
            private void CreateCapture1(ColorType color, string coor)
            {
                float speed = 220;

                XY xy = XY.Parse(coor);
                ST st = new ST((int)color);

                //送子位置
                float sendStoneX = Doc.StoneX(xy.x);
                float sendStoneY = Doc.StoneY(xy.y);

                //老鹰降落提子位置
                float captureX = sendStoneX + 60;
                float captureY = sendStoneY - 30;

                //需要提走棋子的位置
                float beCaptureX = sendStoneX - 60;
                float beCaptureY = sendStoneY - 30;

                // The start x is captureX plus capOffsetX, which is BoardLen - Rad + 60 for every
                // point, so the eagle always enters from just beyond the right edge, 100 above
                // captureY.
                float capOffsetX = Doc.BoardLen - Doc.CenterX(xy.x);
                //老鹰降落偏移Y
                float fallCapOffsetY = 100;

                //显示用户贴子
                JvgElm stoneElm = CreateStoneElm(xy, st);

                //载入动画
                JvgElm capElm = Page.ReadSvgRk("Wq.Cap").ById("Capture3");
                // The landing target is moved up and left by fixed fractions of the animation's
                // size.
                sendStoneX -= capElm.Size.Width * 3 / 10;
                sendStoneY -= capElm.Size.Height / 3;
                var capElmRoot = this.Import(capElm);
                capElmRoot.SetAttr("transform", "translate(" + (captureX + capOffsetX).ToString() + "," + (captureY - fallCapOffsetY).ToString() + ")");
                capElmRoot.ById("棋子").Visible = false;
                capElmRoot.ById<StateElm>("鹰").Status = "降落";
                // The descent runs at twice the speed (440). The eagle then holds its 刁棋子 state
                // for 100 times that element's Count before showing the captured stone in the
                // right colour and removing the temporary one.
                new MoveManagerAcce(capElmRoot, new PointF(captureX + capOffsetX, captureY - fallCapOffsetY), new PointF(sendStoneX, sendStoneY), speed * 2, -50, () =>
                {
                    capElmRoot.ById<StateElm>("鹰").Status = "刁棋子";
                    new SleepManager(capElmRoot, 100 * capElmRoot.ById("鹰.刁棋子").Count, () =>
                    {
                        capElmRoot.ById("鹰.刁棋子").IsPause = true;
                        capElmRoot.ById("棋子").Visible = true;
                        capElmRoot.ById<StateElm>("棋子").Status = (color == ColorType.黑) ? "黑" : "白";
                        stoneElm.Dispose();//删除用户贴子
                        // It carries the stone to 60 left of the point at 1.2x speed, then flies
                        // off to x -250, where the group is disposed.
                        new MoveManagerAcce(capElmRoot, new PointF(beCaptureX, beCaptureY), speed * 1.2f, -50, () =>
                        {
                            capElmRoot.ById<StateElm>("鹰").Status = "飞起";
                            new MoveManagerAcce(capElmRoot, new PointF(-250, beCaptureY - fallCapOffsetY), speed * 1.5f, 50, () =>
                            {
                                capElmRoot.Dispose();//老鹰飞出窗口销毁
                            });
                        });
                    });
                });
            }
            /// <summary>
            ///   创建提子动画2：开花
            /// </summary>
            private void CreateCapture2(ColorType color, string coor)
            {
                XY xy = XY.Parse(coor);
                ST st = new ST((int)color);
                //需要提走棋子的位置
                float posX = Doc.CenterX(xy.x);
                float posY = Doc.CenterY(xy.y);
                JvgElm stoneElm = CreateStoneElm(xy, st);
                //载入动画
                JvgElm capElm = Page.ReadSvgRk("Wq.Cap").ById("Capture2");
                // This places the flower group above and left of the intersection centre, by 7/20
                // of its width and 3/4 of its height.
                posX -= capElm.Size.Width * 7 / 20;
                posY -= capElm.Size.Height * 3 / 4;
                var capElmRoot = this.Import(capElm);
                capElmRoot.ById("开花").Visible = false;
                capElmRoot.SetAttr("transform", "translate(" + posX.ToString() + "," + posY.ToString() + ")");
                capElmRoot.Rotate = "0,右下";
                // The group tilts 45 degrees and back, 0.6 each way, around the anchor set by
                // Rotate. Only then does the bloom appear, replacing the temporary stone, and 800
                // later the group is gone.
                new RotateManager(capElmRoot, 45, 0.6f, () =>
                {
                    new RotateManager(capElmRoot, -45, 0.6f, () =>
                    {
                        capElmRoot.ById("开花").Visible = true;
                        stoneElm.Dispose();//删除用户贴子
                        new SleepManager(capElmRoot, 800, capElmRoot.Dispose);//开花效果后销毁动画
                    });
                });
            }
            /// <summary>
            ///   创建提子动画3：开枪
            /// </summary>
            private void CreateCapture3(ColorType color, string coor)
            {
                float speed =500;

                XY xy = XY.Parse(coor);
                ST st = new ST((int)color);

                //送子位置
                float sendStoneX = Doc.StoneX(xy.x);
                float sendStoneY = Doc.StoneY(xy.y);
                
                //显示用户贴子
                JvgElm stoneElm = CreateStoneElm(xy, st);

                JvgElm capElm = Page.ReadSvgRk("Wq.Cap").ById("Capture4");
                // This centres the group horizontally on the stone and puts its bottom 50 below
                // the stone's top; stoneElm's width is already scaled.
                sendStoneX += ((stoneElm.Float("width") - capElm.Size.Width) / 2);
                sendStoneY = sendStoneY - capElm.Size.Height + 50;

                var capElmRoot = this.Import(capElm);
                capElmRoot.ById("棋子").Visible = capElmRoot.ById("光罩").Visible = false;
                capElmRoot.SetAttr("transform", "translate(" + (sendStoneX).ToString() + "," + sendStoneY.ToString() + ")");
                // The group slides in from just off the left edge at 500 plus a random extra of up
                // to 80.
                new MoveManagerAcce(capElmRoot, new PointF(-capElm.Size.Width, sendStoneY), new PointF(sendStoneX, sendStoneY), speed+Gbl.Rand(80), -40, () =>
                {
                    capElmRoot.ById("棋子").Visible = capElmRoot.ById("光罩").Visible = true;
                    capElmRoot.ById<StateElm>("棋子").Status = (color == ColorType.黑) ? "黑" : "白";
                    stoneElm.Dispose();//删除用户贴子
                    // Once it arrives, the glow fades at once and the stone starts fading after
                    // 1000. Meanwhile the stone rises 80 over 3 plus a random amount of up to 0.5,
                    // and then the group leaves toward x 800 at speed 400 and is disposed.
                    new FadeManager(capElmRoot.ById("光罩"), FadeType.透明渐隐, 3, null);
                    new SleepManager(capElmRoot, 1000, () =>
                    {
                        new FadeManager(capElmRoot.ById("棋子"), FadeType.透明渐隐, 2, null);
                    });
                    new MoveManager(capElmRoot.ById("棋子"), new PointF(capElmRoot.ById("棋子").X, capElmRoot.ById("棋子").Y - 80), 3 + Gbl.Rand(0, 0.5f), () =>
                    {
                        new MoveManagerAcce(capElmRoot, new PointF(800, capElmRoot.Y), speed-100, 40, capElmRoot.Dispose);//老牛飞出窗口销毁
                    });
                });
            }
            #endregion
        }
    }
}
