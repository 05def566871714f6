/*
 * A set of stone points with a color St, plus adjacency and distance tests against points and
 * other sets. CreateStrn builds one connected set by taking the first point of a pool and
 * repeatedly absorbing pool points adjacent to what it has so far.
 */
using System;
using System.Linq;
using BelsaVo;

namespace BelsaVo.Sgf.Wq {
    /// <summary>
    /// 棋子串：由相邻关系构成的最大点集
    /// </summary>
    public class Strn : Group {
        public Strn Clone() {
            Strn s = new Strn();
            foreach (XY p in this) s.Add(p);
            s.St = this.St;
            return s;
        }

        public bool IsNearBy(XY xy) {
            foreach (XY p in this)
                foreach (XY xy2 in xy.Dir4)
                    if (xy2 == p) 
                        return true;
            return false;
        }

        public bool IsNearBy(Strn s) {
            foreach (XY p in s) {
                if (IsNearBy(p)) return true;
            }
            return false;
        }

        public void AddStrn(Strn s) {
            Gbl.Assert(this != s);
            foreach (XY p in s) this.Add(p);
        }

        /// <summary>
        /// Returns the smallest XY.Distance to any member, or 100 for an empty set.
        /// </summary>
        public int DistanceFrom(XY xy) {
            int ret = 100;
            foreach (XY xy2 in this) {
                int dstVal = xy.Distance(xy2);
                if (dstVal < ret) ret = dstVal;
            }
            return ret;
        }

        public int DistanceFrom(Strn s) {
            int ret = 100;
            foreach (XY p in s) {
                int dstVal = DistanceFrom(p);
                if (dstVal < ret) ret = dstVal;
            }
            return ret;
        }

        /// <summary>
        /// Consumes gPoints: absorbed points are removed, and the unconnected ones stay behind for
        /// further calls.
        /// </summary>
        public void CreateStrn(Group gPoints) {
            Gbl.Assert(gPoints.Count > 0);
            Add(gPoints[0]);
            gPoints.RemoveAt(0);
            this.St = gPoints.St;
            int i = 0;
            while (i < gPoints.Count) {
                if (!IsNearBy(gPoints[i])) {
                    ++i;
                    continue;
                }
                Add(gPoints[i]);
                gPoints.RemoveAt(i);
                // Restarts the scan because the new point may touch points that were skipped
                // earlier.
                i = 0;
            }
        }
    }
}
