/*
 * Holds a board-marking property. The first value lists the correct positions as comma-separated
 * coordinates, optionally followed by '$' and a mark key, and an optional second value lists the
 * wrong positions. The getters parse these lists into XY values, while the Add and Remove methods
 * edit the raw strings so that the '$' suffix stays after the coordinate part. CheckValid requires
 * a non-empty first value, coordinates that pass XY.InRange19 and a key from a fixed set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaVo.Sgf.Wq;

namespace BelsaVo.Sgf
{
    /// <summary>
    /// 表示AW,AB,L,SL,SQ,CR标记。
    /// </summary>
    public class SgfM : SgfMulti
    {
        public string Val0 { get { return this.Vals[0]; } }
        public string Val1 { get { return this.Vals.Count > 1 ? this.Vals[1] : null; } }
        public bool Is定义错误位置 { get { return this.Val1 != null; } }

        /// <summary>
        /// 返回属性值中的所有正确位置。
        /// </summary>
        public IEnumerable<XY> 正确位置
        {
            get
            {
                return StrEx.LeftIndex(this.Val0, '$').Split(',').Select(XY.Parse);
            }
        }

        /// <summary>
        /// 返回属性值中所有的错误位置。
        /// </summary>
        public IEnumerable<XY> 错误位置
        {
            get
            {
                if (this.Val1 == null) return null;
                return StrEx.LeftIndex(this.Val1, '$').Split(',').Select(XY.Parse);
            }
        }

        public string MarkKey
        {
            // A missing '$' suffix reads as "STAR". The setter treats null and "STAR" alike by
            // stripping the suffix instead of storing it, and it rewrites the value only when the
            // key actually changes.
            get { return StrEx.RightPart(this.Val0, '$') ?? "STAR"; }
            set
            {
                int pos = this.Val0.LastIndexOf('$');
                if (value.In(null, "STAR"))
                {
                    if (pos >= 0) this.Vals[0] = this.Val0.Left(pos);
                }
                else if (pos < 0) this.Vals[0] = this.Val0 + "$" + value;
                else if (this.MarkKey != value) this.Vals[0] = StrEx.LeftIndex(this.Val0, '$') + "$" + value;
            }
        }

        /// <summary>
        /// 指示所有的正确位置，是否都已放置了棋子。
        /// </summary>
        public bool Is都位于棋子上(StoneBoard board)
        {
            return 正确位置.All(c => board[c].IsStone);
        }

        public void Add正确位置(XY xy)
        {
            int pos = this.Val0.IndexOf('$');
            if (pos < 0)
            {
                var vs = this.Vals;
                // An empty first value takes the coordinate with no leading comma; otherwise a
                // comma joins it to the end of the list.
                vs[0] = vs[0] + (this.Val0 == "" ? null : ",") + xy;
            }
            else if (pos == 0) this.Vals[0] = xy + this.Val0;
            else this.Vals[0] = this.Val0.Left(pos) + "," + xy + this.Val0.Substring(pos);
        }

        /// <summary>
        /// 添加一个定义错误的位置。
        /// </summary>
        /// <param name="xy">要添加的位置。</param>
        public void Add错误位置(XY xy)
        {
            // Creates the second value on first use, and an empty second value is replaced rather
            // than given a leading comma.
            if (this.Vals.Count == 1) this.Vals.Add(xy.ToString());
            else if (this.Val1 == "") this.Vals[1] = xy.ToString();
            else this.Vals[1] += string.Format(",{0}", xy);
        }

        public void Remove正确位置(XY xy)
        {
            string coor = xy.ToString();
            int pos = this.Val0.IndexOf('$');
            if (pos < 0)
            {
                // The ?? "" covers Join yielding null once no coordinate remains, so Vals[0] stays
                // a string.
                this.Vals[0] = this.Val0.Split(',').Where(c => c != coor).Join(null, ",") ?? "";
            }
            else
            {
                // Keeps the '$' suffix unchanged after the filtered coordinate list.
                this.Vals[0] = StrEx.LeftIndex(this.Val0, '$').Split(',').Where(c => c != coor).Join(null, ",") + this.Val0.Substring(pos);
            }
        }

        public void Remove错误位置(XY xy)
        {
            string coor = xy.ToString();
            // Removing the last wrong position makes Join yield null, so the second value is
            // dropped and Is定义错误位置 becomes false.
            this.Vals[1] = this.Val1.Split(',').Where(c => c != coor).Join(null, ",");
            if (this.Vals[1] == null) this.Vals.RemoveAt(1);
        }

        public override void CheckValid()
        {
            if (this.Val0 == "") throw new SgfException("未指定正确标记！");
            if (!StrEx.LeftIndex(this.Val0, '$').Split(',').All(XY.InRange19))
                throw new SgfException("坐标内容不可识别：" + this.Val0);

            // A value with no suffix passes, because a null RightPart is in the allowed list.
            if (!StrEx.RightPart(this.Val0, '$').In(null, "STAR", "SAD", "NORMAL", "GLAD", "AIR"))
                throw new SgfException("参数内容不可识别：" + StrEx.RightPart(this.Val0, '$'));

            if (this.Is定义错误位置 && !this.Val1.Split(',').All(XY.InRange19))
                throw new SgfException("坐标内容不可识别：" + this.Val1);
        }
    }
}
