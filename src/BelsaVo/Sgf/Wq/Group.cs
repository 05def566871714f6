/*
 * A list of points that share one state St, with set-style helpers (intersect, union, overlap
 * count, adjacency count) that all use linear IndexOf scans.
 */
using System;
using System.Collections.Generic;

namespace BelsaVo.Sgf.Wq
{
	/// <summary>
	/// 表示一批棋点，它们的状态相同。
	/// </summary>
	public class Group : List<XY>
	{
		public ST St;
		public Group() { }
		public Group(ST st, params int[] xny)
		{
			// Coordinates must come in x,y pairs; an odd count throws.
			if (xny.Length % 2 != 0) throw Gbl.Exception("参数必须是 x 和 y 成对出现！");
			St = st;
			for (int i = 0; i < xny.Length; i += 2)
				Add(new XY(xny[i], xny[i + 1]));
		}
		public Group Clone()
		{
			Group r = new Group();
			r.St = St;
			foreach (XY xy in this) r.Add(xy);
			return r;
		}

		public void And(Group g)
		{
			// This is an in-place intersection: i only advances when a point is kept, so removals
			// do not skip the next entry.
			for (int i = 0; i < Count; )
			{
				var xy = this[i];
				if (g.IndexOf(xy) < 0) RemoveAt(i); else i++;
			}
		}
		public void Or(XY xy)
		{
			// Or adds a point only if it is absent. Plain Add and the constructor can still add
			// duplicates.
			if (IndexOf(xy) < 0) Add(xy);
		}
		public void Or(Group g)
		{
			foreach (XY xy in g) Or(xy);
		}
		public int HasSamePoint(Group g)
		{
			int cnt = 0;
			foreach (XY xy in g)
				if (IndexOf(xy) >= 0) cnt++;
			return cnt;
		}
		/// <summary>
		/// Counts the members for which IsNearBy(xy) is true.
		/// </summary>
		public int ByGroupNum(XY xy)
		{
			int r = 0;
			foreach (XY xy2 in this)
			{
				if (xy2.IsNearBy(xy)) r++;
			}
			return r;
		}
		public int ByGroupNum(XY xy, Group gPoint)
		{
			foreach (XY xy2 in this)
			{
				if (xy2.IsNearBy(xy))
				{
					gPoint.Add(xy2);
				}
			}
			// Returns gPoint's total Count, which includes any entries it already held.
			return gPoint.Count;
		}

		public bool RemoveXY(XY xy)
		{
			for (int i = 0; i < Count; i++) if (this[i] == xy) { RemoveAt(i); return true; }
			return false;
		}

		public override string ToString()
		{
			string buf = St.ToString();
			// The count is printed only when the group has more than three points.
			if (Count > 3) buf += "数=" + Count;
			foreach (XY xy in this) buf += "," + xy.ToString();
			return buf;
		}
	}
}
