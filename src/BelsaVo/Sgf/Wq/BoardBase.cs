/*
 * Stores a Go board as one flat array of ST values with a border of Wall cells, indexed by x +
 * y*Size1, with real coordinates running from 1 to Size. InitBoard sizes the array and fills it
 * with Wall, then Clear sets every inner point to No and resets Ko. Enumeration yields the inner
 * points row by row, and the Line helpers fold a point toward its nearest edge.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BelsaVo.Sgf.Wq
{
	/// <summary>
	/// 表示一个Go棋子的棋盘。
	/// 关键常数：N＝size,初始N=19,　N1=N+1,　Half=N1/2
	/// 棋盘之外的点为 Wall，索引为 Ind = X + Y*(N+1)，共有 N1*N1 + N1 + 1 个点。
	/// </summary>
	public abstract class BoardBase : IEnumerable<XY>, System.Collections.IEnumerable
	{
		/// <summary>
		/// 有关棋盘长度的数据。
		/// </summary>
		public int Length { get; private set; } = 421;
		/// <summary>
		/// These defaults match a 19-line board: Size1 = 20, Half = 10 and Length = 20*20 + 20 + 1
		/// = 421.
		/// </summary>
		public int Size { get; private set; } = 19;
		public int Size1 { get; private set; } = 20;
		public int Half { get; private set; } = 10;

		/// <summary>
		/// 棋盘数据，索引为 Ind = X + Y*(N+1)。
		/// </summary>
		public ST[] Data;

		/// <summary>
		/// 劫。
		/// </summary>
		public XY Ko;

		public void InitBoard(int size)
		{
			// 可设置成 2..26，如果设置其它值，会出现不可预料的情况。
			Gbl.Assert(size >= 2 && size <= 26);
			int oldsize = Size;
			Size = size;
			Size1 = size + 1;
			Half = Size1 / 2;
			// Column 0 also acts as the right-hand wall of the row above, since (Size1, y) and (0,
			// y+1) share an index, so each row needs only one wall cell.
			Length = Size1 * Size1 + Size1 + 1;
			Data = new ST[Length];
			for (int i = 0; i < Length; i++) Data[i] = ST.Wall;
			// Clear only overwrites inner points, so the Wall border set just before it stays in
			// place.
			Clear();
		}

		public void Clear()
		{
			foreach (XY it in this) this[it] = ST.No;
			Ko = XY.Pass;
		}

		public BoardBase(int size)
		{
			InitBoard(size);
		}

		public BoardBase(BoardBase src)
		{
			// CopyTo resizes the new board through InitBoard and then copies every cell and Ko.
			src.CopyTo(this);
		}

		public void CopyTo(BoardBase bd)
		{
			bd.InitBoard(Size);
			for (int i = 0; i < Length; i++) bd.Data[i] = Data[i];
			bd.Ko = Ko;
		}

		public ST this[XY xy]
		{
			get { return Data[xy.y * Size1 + xy.x]; }
			set
			{
				int index = xy.y * Size1 + xy.x;
				// Writing a value the cell already holds returns early.
				if (Data[index] == value) return;
				Data[index] = value;
			}
		}

		public ST this[int x, int y]
		{
			get { return Data[y * Size1 + x]; }
			set { this[new XY(x, y)] = value; }
		}

		public void SetGroup(Group grp)
		{
			foreach (XY xy in grp) this[xy] = grp.St;
		}

		/// <summary>
		/// 判断一个XY是否在棋盘内
		/// </summary>
		public bool InBoard(XY xy)
		{
			return xy.x > 0 && xy.y > 0 && xy.x <= Size && xy.y <= Size;
		}

		/// <summary>
		/// 确定XY是在棋盘内，还是一个停一手
		/// </summary>
		public bool InBoardOrPass(XY xy)
		{
			return xy.IsPass || InBoard(xy);
		}

		public int LineNum(XY xy)
		{
			// This gives the distance from the nearest edge, where 1 is the edge line. On 19
			// lines, (4,17) folds Y to 20-17 = 3, so the result is 3.
			int X = xy.x; if (X > Half) X = Size1 - X;
			int Y = xy.y; if (Y > Half) Y = Size1 - Y;
			return X < Y ? X : Y;
		}

		public XY LineXY(XY xy)
		{
			int X = xy.x; if (X > Half) X = Size1 - X;
			int Y = xy.y; if (Y > Half) Y = Size1 - Y;
			// Returns the folded pair with the smaller value first.
			if (X <= Y) return new XY(X, Y); else return new XY(Y, X);
		}

		public int LineNumXY(XY xy)
		{
			int X = xy.x; if (X > Half) X = Size1 - X;
			int Y = xy.y; if (Y > Half) Y = Size1 - Y;
			// Packs the folded pair as smaller*10 + larger; for example, (4,17) on 19 lines gives
			// 34.
			if (X < Y) return X * 10 + Y; else return Y * 10 + X;
		}

		/// <summary>
		/// Advances in row-major order and returns false once (Size,Size) has been passed.
		/// </summary>
		private bool Next(ref XY xy)
		{
			if (xy.x == Size)
			{
				// last colum in that line
				if (xy.y == Size) return false;
				xy.x = 1;
				xy.y++;
			}
			else
			{
				xy.x++;
			}
			return true;
		}

		#region Enumerable Members

		public IEnumerator<XY> GetEnumerator()
		{
			// Starting at (0,1) makes the first Next produce (1,1).
			XY xy = new XY(0, 1);
			//1.n到Size.n的顺序扫描
			while (Next(ref xy)) yield return xy;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			XY xy = new XY(0, 1);
			while (Next(ref xy)) yield return xy;
		}

		#endregion
	}
}
