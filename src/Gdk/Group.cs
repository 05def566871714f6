/*
 * Holds a list of points together with one stone value St and adds set-like operations. These
 * operations compare points with IndexOf, so each one costs a scan of the list.
 */
using System;
using System.Collections.Generic;

namespace BelsaVo.Dortatix.Wq
{
    public partial class Group : List<XY>
    {
        /// <summary>棋格集合的类型.</summary>
        public ST St;
        public Group() { }
        public Group(ST st, params int[] xny)
        {
            if (xny.Length % 2 != 0) throw Gbl.Exception("参数必须是 x 和 y 成对出现！");

            St = st;
            for (int i = 0; i < xny.Length; i += 2)
                Add(new XY(xny[i], xny[i + 1]));
        }
        public Group Clone()
        {
            Group g = new Group();
            g.St = St;
            foreach (XY xy in this) g.Add(xy);
            return g;
        }
        /// <summary>自身和另一棋局的交集结果置于自身.</summary>
        public void And(Group g)
        {
            // Keeps only the points also found in g, removing in place and advancing i only when
            // nothing was removed.
            int i = 0;
            while (i < Count)
            {
                XY xy = this[i];
                if (g.IndexOf(xy) < 0)
                    RemoveAt(i);
                else i++;
            }
        }
        public void Or(Group g)
        {
            foreach (XY xy in g) Or(xy);
        }
        /// <summary>
        /// Counts the points of g that are present in this list; a point repeated in g counts each
        /// time.
        /// </summary>
        public int HasSamePoint(Group g)//返回相同的点
        {
            int ret = 0;
            foreach (XY xy in g)
            {
                if (this.IndexOf(xy) >= 0) ret++;
            }
            return ret;
        }
        public int ByGroupNum(XY xy)
        {
            int sum = 0;
            foreach (XY v in this)
                if (v.IsNearBy(xy)) sum++;
            return sum;
        }
        /// <summary>
        /// Appends the members next to xy to gPoint and returns gPoint.Count, which includes
        /// anything gPoint already held.
        /// </summary>
        public int ByGroupNum(XY xy, Group gPoint)
        {
            foreach (XY v in this)
            {
                if (v.IsNearBy(xy))
                {
                    gPoint.Add(v);
                }
            }
            return gPoint.Count;
        }

        /// <summary>
        /// Removes only the first matching point.
        /// </summary>
        public bool RemoveXY(XY xy)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i] == xy)
                {
                    RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
        public override string ToString()
        {
            string v = St.ToString();
            if (Count > 3) v += ("数=" + Count.ToString());
            foreach (XY xy in this) v += ("," + xy.ToString());
            return v;
        }
    }
}
