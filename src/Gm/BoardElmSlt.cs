/*
 * Keeps a set of selected intersections as a comma-joined string in the layer's Points attribute
 * and draws a translucent grey square over each. The set is rebuilt from SL properties as nodes
 * are played, or edited directly by the StoneElm subclasses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BelsaVo.Sgf;

namespace BelsaVo.Svg.Wq
{
    partial class BoardElm
    {
        public class SeLectElm : GElm
        {
            private BoardElm Doc { get { return this.AncestorElm<BoardElm>(); } }
            private string Points 
            { 
                get { return Attr("Points");} 
                set { SetAttr("Points", value);} 
            }
            public bool HasPoints { get { return !string.IsNullOrEmpty(Points); } }
            public IEnumerable<XY> AllPoints
            {
                get
                {
                    // Null when nothing is selected, so callers check HasPoints first, as Contains
                    // does.
                    return Points?.Split(',').Select(XY.Parse);
                }
            }
            public bool Contains(XY xy)
            {
                return HasPoints && AllPoints.Contains(xy);
            }
            public void Add(XY xy)
            {
                Points = HasPoints ? string.Format("{0},{1}", Points, xy) : xy.ToString();
            }
            public void Clear()
            {
                Points = null;
            }
            public override void Draw()
            {
                base.Draw();
                if (!HasPoints) return;
                // 值从实验得到，不是实际值；测试机为分辨率1600*900的ACER。
                const float rate = 0.485f;
                float side = 0.96f * Doc.Box;
                foreach (var xy in AllPoints)
                {
                    // The 0.485 Box offset and the 0.96 Box side leave each square almost centred:
                    // with Box 86 it starts 41.7 left of the centre and is 82.6 wide.
                    float x = xy.x * Doc.Box - Doc.Box * rate + Doc.BeginX;
                    float y = xy.y * Doc.Box - Doc.Box * rate + Doc.BeginY;
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(90, 160, 160, 160)))
                        Gr.FillRectangle(brush, x, y, side, side);
                    Gr.DrawRectangle(Pens.Gray, x, y, side, side);
                }
            }
            #region 模型方法
            public void Initialize()
            {
                Clear();
            }
            public void PlayNode(SgfNode node)
            {
                // Any node carrying Fen or a move drops the selection before its own SL values
                // apply. An SL marked 清除 replaces the set with all values after the first;
                // otherwise the values are comma-joined and appended to Points through Str.
                if (node.Fen != null || node.IsStd) Clear();
                var sl = node.Prop<SgfSeLect>();
                if (sl == null) return;
                if (sl.Is清除)
                {
                    Clear();
                    Points = sl.Vals.Skip(1).Join(null, ",");
                }
                else
                {
                    var str = (Str)Points;
                    str.Join(sl.Vals.Join(null, ","), ",");
                    Points = (string)str;
                }
            }
            #endregion
        }
    }
}
