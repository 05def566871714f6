/*
 * Picks the part of the board that a game actually uses: either the whole board, or a square
 * corner with a side of 9 to 13. Calc有效区域 scans every node of an SgfWp for played points, setup
 * stones and marks, and builds their bounding box. It then maps that box to one Type value. The
 * Is, Size and Xb/Xe/Yb/Ye properties derive the corner and its inclusive 1-based coordinate range
 * from that value alone. The corner factories add an offset of 0 to 4 to the corner's 09 member.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BelsaVo.Sgf.Wq;

namespace BelsaVo.Sgf
{
    public class WpEffectiveArea
    {
        /// <summary>
        /// Members are ordered so that (int)value - 1 modulo 5 gives the offset from each corner's
        /// 09 member, with 全盘 at 0; Size depends on this order.
        /// </summary>
        private enum Type
        {
            全盘,
            左上角09, 左上角10, 左上角11, 左上角12, 左上角13,
            右上角09, 右上角10, 右上角11, 右上角12, 右上角13,
            左下角09, 左下角10, 左下角11, 左下角12, 左下角13,
            右下角09, 右下角10, 右下角11, 右下角12, 右下角13,
        }

        public int FullSize;

        public static WpEffectiveArea 全盘(int boardSize)
        {
            return new WpEffectiveArea(boardSize) { type = Type.全盘 };
        }
        public static WpEffectiveArea 左上角(int boardSize, int deltaFrom9)
        {
            return new WpEffectiveArea(boardSize) { type = Type.左上角09 + deltaFrom9 };
        }
        public static WpEffectiveArea 右上角(int boardSize, int deltaFrom9)
        {
            return new WpEffectiveArea(boardSize) { type = Type.右上角09 + deltaFrom9 };
        }
        public static WpEffectiveArea 左下角(int boardSize, int deltaFrom9)
        {
            return new WpEffectiveArea(boardSize) { type = Type.左下角09 + deltaFrom9 };
        }
        public static WpEffectiveArea 右下角(int boardSize, int deltaFrom9)
        {
            return new WpEffectiveArea(boardSize) { type = Type.右下角09 + deltaFrom9 };
        }

        public static WpEffectiveArea Calc有效区域(SgfWp game)
        {
            int size = game.Size;
            // Boards with a side of 10 or less are never cut down.
            if (size <= 10) return 全盘(size);

            // The bounds start inverted so the first point found sets them; if no point is found
            // they stay at 1 and size.
            int xMax = 1;
            int yMax = 1;
            int xMin = size;
            int yMin = size;

            foreach (SgfNode node in game.AllNodes)
            {
                if (node.IsStd)
                {
                    if (!node.Std.Xy.IsPass)
                    {
                        if (node.Xy.x < xMin) xMin = node.Xy.x;
                        if (node.Xy.x > xMax) xMax = node.Xy.x;
                        if (node.Xy.y < yMin) yMin = node.Xy.y;
                        if (node.Xy.y > yMax) yMax = node.Xy.y;
                    }
                }
                foreach (WqSetup setup in node.OfType<WqSetup>())
                {
                    // HA setups are expanded into their points by Ex.EnumHandicaps; other setups
                    // list their points directly.
                    IEnumerable<XY> xys = setup.Key == "HA"
                    ? Ex.EnumHandicaps(game.Size, setup)
                    : setup.Coors;

                    foreach (XY xy in xys)
                    {
                        if (xy.x < xMin) xMin = xy.x;
                        if (xy.x > xMax) xMax = xy.x;
                        if (xy.y < yMin) yMin = xy.y;
                        if (xy.y > yMax) yMax = xy.y;
                    }
                }

                foreach (SgfMark mark in node.OfType<SgfMark>())
                {
                    foreach (XY xy in mark.Coors)
                    {
                        if (xy.x < xMin) xMin = xy.x;
                        if (xy.x > xMax) xMax = xy.x;
                        if (xy.y < yMin) yMin = xy.y;
                        if (xy.y > yMax) yMax = xy.y;
                    }
                }
            }
            // Turns each minimum into its reach counted from the high edge; on a 19 board an xMin
            // of 3 becomes 17.
            xMin = size + 1 - xMin;
            yMin = size + 1 - yMin;

            // Keeps the smaller reach per axis, measured from the edge the points lie nearest; a
            // reach over 11, or within 3 of the full side, leaves no corner that fits.
            int xBig = Math.Min(xMax, xMin);
            int yBig = Math.Min(yMax, yMin);
            if (xBig > 11 || yBig > 11)
                return 全盘(size);
            if (Math.Max(xBig, yBig) >= size - 3)
                return 全盘(size);

            if (xBig < 7) xBig = 7;
            if (yBig < 7) yBig = 7;

            // Example on 19: x 3..8 and y 14..17 give xBig 8 and yBig 6, raised to 7. So delta is
            // 1 and the result is 左下角 with Size 10, covering x 1..10 and y 10..19. An empty game
            // ends as 左上角 with delta 0.
            int delta = Math.Max(xBig, yBig) - 7;

            if (xMax <= xMin)
            {
                if (yMax <= yMin)
                    return 左上角(size, delta);
                else
                    return 左下角(size, delta);
            }
            else
            {
                if (yMax <= yMin)
                    return 右上角(size, delta);
                else
                    return 右下角(size, delta);
            }
        }

        private WpEffectiveArea(int boardSize)
        {
            FullSize = boardSize;
        }

        private Type type;

        public bool Is全盘 { get { return type == Type.全盘; } }
        public bool Is左上角 { get { return type >= Type.左上角09 && type <= Type.左上角13; } }
        public bool Is右上角 { get { return type >= Type.右上角09 && type <= Type.右上角13; } }
        public bool Is左下角 { get { return type >= Type.左下角09 && type <= Type.左下角13; } }
        public bool Is右下角 { get { return type >= Type.右下角09 && type <= Type.右下角13; } }

        public bool Is左无边 { get { return Is右上角 || Is右下角; } }
        public bool Is右无边 { get { return Is左上角 || Is左下角; } }
        public bool Is上无边 { get { return Is左下角 || Is右下角; } }
        public bool Is下无边 { get { return Is左上角 || Is右上角; } }

        /// <summary>
        /// For example, 右上角11 has value 8, which gives (8 - 1) % 5 + 9 = 11.
        /// </summary>
        public int Size { get { return type == Type.全盘 ? FullSize : ((int)type - 1) % 5 + 9; } }

        /// <summary>
        /// Ranges are inclusive; a corner on the high-x side starts at FullSize - Size + 1, e.g. 19
        /// - 10 + 1 = 10.
        /// </summary>
        public int Xb { get { return Is左无边 ? FullSize - Size + 1 : 1; } }
        public int Xe { get { return Is右无边 ? Size : FullSize; } }
        public int Yb { get { return Is上无边 ? FullSize - Size + 1 : 1; } }
        public int Ye { get { return Is下无边 ? Size : FullSize; } }
    }
}
