/*
 * Adds Go rules on top of BoardBase. It handles stone placement with capture and ko detection,
 * replaying SGF nodes, undoing through Move records, liberty counting, string collection, legality
 * checks, and hint selection for the capture game. IsDead, CalcAir and their recursive helpers
 * share the scratch fields tst and gTmp. Callers such as CreateMove and GetDeadEnemy read gTmp
 * right after IsDead, so any liveness or liberty call made in between overwrites what they expect.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Sgf.Wq
{
	/// <summary>
	/// 方便求棋子死活的棋盘。
	/// </summary>
	public class StoneBoard : BoardBase
	{
		/// <summary>
		/// KoStatus is written only by GetEnterStoneLib.
		/// </summary>
		public bool KoStatus;

		#region GetStoneFromSequence 静态方法
		/// <summary>
		/// 什么时候需要调用此函数，而不是使用缓存？
		/// 如果不是从头开始访问，那么，可能要从头开始构造棋盘才能验证棋点的存在关系。
		/// </summary>
		public static ST GetStoneFromSequence(SgfNode node, XY xy)
		{
			// A null node gives 空 without building a board.
			if (node == null) { return ST.空; }
			var board = new StoneBoard(node.Game.Size);
			// Builds a fresh board and replays every node from the root, so the cost grows with
			// the game's length.
			node.EnumFromRoot.ForEach(n => board.PlayNode(n));
			return board[xy];
		}
		#endregion
		public StoneBoard(int size) : base(size) { }

		public StoneBoard(SgfNode node) : this(node.Game.Size)
		{
			node.EnumFromRoot.ForEach(PlayNode);
		}

		public StoneBoard(StoneBoard src) : base(src) { KoStatus = src.KoStatus; }

		public Move CreateMove(XY xy, ST st)
		{
			Gbl.Assert(st.IsStone);
			var m = new Move(xy, st);
			if (st == ST.空) //removing
			{
				// On removal, the old colour is kept in Prisoners.St so UndoMove can put the stone
				// back.
				var oldst = this[xy];
				Gbl.Assert(oldst != ST.空);
				this[xy] = ST.空;
				m.Prisoners = new Group();
				m.Prisoners.St = oldst;
			}
			else //playing
			{
				if (this[xy].IsStone) { throw new SgfException("非法走子：位置=" + xy + ",着手=" + st); }
				// The previous Ko is saved before clearing, so even a pass clears the ko and can
				// still be undone.
				m.OrgKo = Ko;
				Ko = XY.Pass;
				if (xy.IsPass) { return m; }
				this[xy] = st;
				m.Prisoners = GetDeadEnemy(xy);
				if (m.Prisoners != null)
				{
					// This is ko when exactly one stone is captured and the placed stone is a
					// single stone with no liberty while the captured stone is still on the board.
					// Ko then becomes the captured point.
					bool isKo = m.Prisoners.Count == 1 && IsDead(xy) && gTmp.Count == 1;
					if (isKo) { m.Ko = m.Prisoners[0]; }
					if (isKo) { Ko = m.Ko; }
					foreach (XY xy2 in m.Prisoners) { this[xy2] = ST.No; }
				}
			}
			return m;
		}

		Group GetDeadEnemy(XY xy)
		{
			// For each neighbour of the opponent colour that is not already collected, IsDead
			// fills gTmp with its whole string, and a dead string is added. The result is null
			// when nothing is captured.
			ST opp = this[xy].Opp;
			Group grp = new Group();
			for (int i = 0; i < 4; i++)
			{
				XY aroundpos = xy.Dir(i);
				if (this[aroundpos] != opp) { continue; }
				if (grp.IndexOf(aroundpos) >= 0) { continue; }
				if (!IsDead(aroundpos)) { continue; }
				foreach (var t in gTmp) { grp.Add(t); }
			}
			return grp.Count == 0 ? null : grp;
		}

		/// <summary>
		/// 走子时，调用此函数
		/// </summary>
		public void PlayMove(Move m)
		{
			// Replays a recorded move without any legality check, taking its Ko and captures as
			// given.
			this[m.Xy] = m.St;
			Ko = m.Ko;
			if (m.HasPrisoner)
			{
				foreach (XY xy in m.Prisoners) { this[xy] = ST.空; }
			}
		}

		#region PlayStandard - 落子
		/// <summary>
		/// Works out captures itself and writes them into std.Tag as a comma list, with "/Ko"
		/// appended when the capture forms a ko.
		/// </summary>
		public void PlayStandard创建方式(SgfStd std)
		{
			Ko = XY.Pass;
			XY xy = std.Xy;

			if (xy.IsPass) { return; }
			if (this[xy].IsStone) { throw new SgfException(string.Format("非法走子：{0}", std)); }
			this[xy] = (ST)std.Color;
			Group grp = GetDeadEnemy(xy);
			if (grp != null)
			{
				bool isKo = grp.Count == 1 && IsDead(xy) && gTmp.Count == 1;
				std.Tag = grp.Join(null, ",");
				foreach (XY xy2 in grp) { this[xy2] = ST.空; }
				if (isKo)
				{
					std.Tag += "/Ko";
					Ko = grp[0];
				}
			}
		}
		#endregion

		#region PlaySetup - 摆子
		private void PlaySetup(WqSetup setup)
		{
			// HA setups place black stones at the handicap points for this size; other setups
			// place setup.St on each listed coordinate.
			if (setup.Key == "HA")
			{
				foreach (XY xy in Ex.EnumHandicaps(Size, setup))
				{
					this[xy] = ST.Black;
				}
			}
			else
			{
				foreach (XY xy in setup.Coors)
				{
					this[xy] = setup.St;
				}
			}
		}
		#endregion

		public virtual void PlayNode创建方式(SgfNode node)
		{
			foreach (SgfProp prop in node)
			{
				// Each property of the node is offered first to the standard-move handler and then
				// to the setup handler.
				if (prop.IsType<SgfStd>(PlayStandard创建方式)) { }
				else if (prop.IsType<WqSetup>(PlaySetup))
				{
					continue;
				}
			}
		}

		#region PlayStandard - 落子
		/// <summary>
		/// Unlike the 创建方式 variant, this trusts the prisoners and Ko stored in std instead of
		/// computing them.
		/// </summary>
		public void PlayStandard(SgfStd std)
		{
			Ko = XY.Pass;
			XY xy = std.Xy;

			if (xy.IsPass) { return; }
			if (this[xy].IsStone) { throw new SgfException(string.Format("非法走子：{0}", std)); }
			this[xy] = (ST)std.Color;
			if (std.HasPrisoner)
			{
				foreach (XY xy2 in std.Prisoners) { this[xy2] = ST.空; }
				Ko = std.Ko;
			}
		}
		#endregion
		public virtual void PlayNode(SgfNode node)
		{
			foreach (SgfProp prop in node)
			{
				if (prop.IsType<SgfStd>(PlayStandard)) { }
				else if (prop.IsType<WqSetup>(PlaySetup))
				{
					continue;
				}
			}
		}

		public void UndoMove(Move r)
		{
			// Undoing a pass only restores the earlier Ko.
			if (r.Xy.IsPass) { Ko = r.OrgKo; return; }
			if (r.St == ST.空) //unremoving
			{
				Gbl.Assert(r.Prisoners != null && (r.Prisoners.St == ST.黑 || r.Prisoners.St == ST.白));
				this[r.Xy] = r.Prisoners.St;
			}
			else //unplaying
			{
				// Clears the played point, restores the earlier Ko, and returns the captured
				// stones in the opponent colour.
				this[r.Xy] = ST.No;
				Ko = r.OrgKo;
				if (r.HasPrisoner)
				{
					var st = r.St.Opp;
					foreach (var t in r.Prisoners)
					{
						this[t] = st;
					}
				}
			}
		}
		/// <summary>
		/// tst is the colour being flood-filled and gTmp is the set of visited points.
		/// </summary>
		ST tst = ST.No;
		Group gTmp = new Group();

		/// <summary>
		/// 检查tst开始的一大块子是不是死子，并将这块子的所有棋点登录到gTmp中。
		/// </summary>
		int RecurDead(XY xy)
		{
			// Returns -1 as soon as the fill reaches an empty point, meaning the string has a
			// liberty. Walls, other colours and visited points return 0, so a result of 0 means
			// dead.
			ST st = this[xy];
			if (st == ST.No) return -1;  //有气
			if (st != tst || gTmp.IndexOf(xy) >= 0) return 0;  //这块子统计过了
			gTmp.Add(xy);
			int r = 0;
			for (int i = 0; i < 4; i++)
			{
				int temp = RecurDead(xy.Dir(i));
				if (temp < 0) return -1; else r += temp;
			}
			return r;
		}

		int RecurAir(XY xy)
		{
			// Empty points are added to gTmp as well, so each liberty is counted once even when
			// several stones touch it.
			if (gTmp.IndexOf(xy) >= 0) return 0;
			ST st = this[xy];
			if (st.IsStone)
			{
				int r = 0;
				if (st == tst)
				{
					gTmp.Add(xy);
					for (int i = 0; i < 4; i++)
					{
						r += RecurAir(xy.Dir(i));
					}
				}
				return r;
			}
			else
			{
				if (st == ST.Wall) { return 0; }
				gTmp.Add(xy); return 1;
			}
		}

		public bool IsDead(XY xy)
		{
			tst = this[xy];
			gTmp.Clear();
			int ret = RecurDead(xy);
			return ret >= 0;
		}

		/// <summary>
		/// 计算任意棋点的气数。
		/// </summary>
		public int CalcAir(XY xy)
		{
			// Counting starts from the four neighbours. For an empty point, tst is No, so only
			// adjacent empty points count. A lone stone at (1,1) on an empty board gives 0 + 0 for
			// the walls and 1 + 1 for the empties, so 2.
			tst = this[xy];
			gTmp.Clear();
			int air = 0;
			for (int i = 0; i < 4; i++)
			{
				air += RecurAir(xy.Dir(i));
			}
			return air;
		}

		/// <summary>
		/// 计算任意棋点的气数，并且统计这里的气点。
		/// </summary>
		public int CalcAir(XY xy, Group air)
		{
			int r = CalcAir(xy);
			int oldcnt = air.Count;
			foreach (XY where in gTmp)
			{
				// gTmp holds both the string's stones and its liberties; only the empty ones go
				// into air.
				if (this[where] == ST.No) air.Or(where);
			}
			return r;
		}

		public Group CalcAirPos(XY xy)
		{
			var g = new Group();
			CalcAir(xy, g);
			return g;
		}

		public int CalcAir(Strn s)
		{
			var air1 = new Group();
			return CalcAir(s, air1);
		}

		public int CalcAir(Strn s, Group air)
		{
			foreach (XY a in s)
			{
				for (int i = 0; i < 4; i++)
				{
					XY where = a.Dir(i);
					if (this[where] == ST.No) air.Or(where);
				}
			}
			// Returns air.Count, which includes any points the caller's group already held.
			return air.Count;
		}

		public Group CalcAirPos(Strn s)
		{
			var g = new Group();
			CalcAir(s, g);
			return g;
		}

		public bool IsNearByStone(XY xy, ST st)
		{
			foreach (var t in xy.Dir4)
				if (this[t] == st) { return true; }
			return false;
		}

		public bool IsNearBy被打吃的棋子(XY xy)
		{
			foreach (var t in xy.Dir4)
				if (this[t].IsStone && CalcAir(CreateStrn(t)) == 1) { return true; }
			return false;
		}

		public bool CanPlay吃子游戏_规则落子(XY xy, ST bw)
		{
			if (xy.IsPass) { return true; }									// 停一手
			if (!CanPlay(xy, bw)) { return false; }							// 特殊自杀
			// Beyond ordinary legality, a stone is allowed in the capture game only if it touches
			// an opponent stone or a string in atari.
			if (IsNearByStone(xy, bw.Opp)) { return true; }					// 有接触战
			if (IsNearBy被打吃的棋子(xy)) { return true; }					// 有被打吃的棋

			return false;
		}

		// ------ 吃子游戏 叫吃子(规则落子) ------------------
		public XY Hint吃子游戏_规则落子(ColorType thinkingStone)
		{
			var ls = new List<XY>();
			ST st = (ST)thinkingStone;
			ST oppSt = st.Opp;
			foreach (var t in this)
				if (CanPlay(t, (ST)thinkingStone))
				{
					// 有被打吃的棋
					if (IsNearBy被打吃的棋子(t)) { ls.Add(t); ls.Add(t); ls.Add(t); continue; }

					// 有接触战
					if (IsNearByStone(t, oppSt)) { ls.Add(t); }
				}
			// When no point qualifies, the hint is a pass.
			if (ls.Count == 0) { return XY.Pass; }
			return Gbl.Random1(ls);
		}

		public bool CanPlay(XY xy, ST bw)
		{
			return CanPlayEx(xy, bw) == null;
		}

		public string CanPlayEx(XY xy, ST bw)
		{
			// Rejects occupied points and the Ko point, then places the stone for a trial. A stone
			// with no liberty is still legal if an adjacent opponent string would then be dead.
			// The point is reset to No before every return after the trial placement.
			if (xy.IsPass) { return null; }									//停一手
			if (this[xy] != ST.No) { return "这个位置不能下子！"; }
			if (xy == Ko) { return "这是违反规则的下法！"; }				// Ko
			this[xy] = bw;
			if (IsDead(xy))
			{
				ST opp = bw.Opp;
				foreach (var t in xy.Dir4)
				{
					if (this[t] == opp)
					{
						if (IsDead(t))
						{
							this[xy] = ST.No;
							return null;
						}
					}
				}
				this[xy] = ST.No;
				return "这里不能走棋！";
			}
			this[xy] = ST.No;
			return null;
		}

		public Strn CreateStrn(XY xy)
		{
			var s = new Strn();
			s.St = this[xy];
			RecurCreateStrn(s, xy);
			return s;
		}

		public void CreateStrn(Strn s, XY xy)
		{
			s.St = this[xy];
			RecurCreateStrn(s, xy);
		}

		/// <summary>
		/// Flood-fills stones of s.St into s; the IndexOf check stops it from revisiting points.
		/// </summary>
		void RecurCreateStrn(Strn s, XY xy)
		{
			s.Add(xy);
			for (int i = 0; i < 4; i++)
			{
				XY aroundpos = xy.Dir(i);
				if (s.IndexOf(aroundpos) >= 0) { continue; }
				if (this[aroundpos] != s.St) { continue; }
				RecurCreateStrn(s, aroundpos);
			}
		}

		public IEnumerable<XY> StrnList(XY xy)
		{
			var s = new Strn();
			s.St = this[xy];
			Gbl.Assert(s.St != ST.空);
			// Points are produced lazily through nested iterators, in the order the fill reaches
			// them.
			return StrnListInternal(s, xy);
		}

		IEnumerable<XY> StrnListInternal(Strn s, XY xy)
		{
			s.Add(xy);
			yield return xy;
			foreach (var xy2 in xy.Dir4)
			{
				if (s.Contains(xy2) || this[xy2] != s.St) { continue; }
				foreach (var xy3 in StrnListInternal(s, xy2)) { yield return xy3; }
			}
		}

		public int DiagStone(XY xy, ST st)
		{
			int r = 0;
			// Checks directions 4 to 7, the four of AroundStone's eight that ByStone (0 to 3)
			// leaves out.
			for (int i = 4; i < 8; i++)
			{
				if (this[xy.Dir(i)] == st) r++;
			}
			return r;
		}

		public int ByStoneWall(XY xy, ST st)
		{
			var r = ByStone(xy, st);
			var xy2 = LineXY(xy);
			if (xy2.x > 1) return r;
			// The edge counts as stones: one extra on the edge line and two at a corner. (1,1)
			// folds to (1,1) and adds 2; (1,5) folds to (1,5) and adds 1.
			return xy2.y == 1 ? r + 2 : r + 1;
		}

		public int ByStone(XY xy, ST st)
		{
			int r = 0;
			for (int i = 0; i < 4; i++)
			{
				if (this[xy.Dir(i)] == st) r++;
			}
			return r;
		}

		public int AroundStone(XY xy, ST st)
		{
			int r = 0;
			for (int i = 0; i < 8; i++)
			{
				if (this[xy.Dir(i)] == st) r++;
			}
			return r;
		}

		/// <summary>
		/// 计算落子后剩下的气，不能落子时为0。
		/// </summary>
		public int GetEnterStoneLib(XY xy, ST st)
		{
			if (this[xy] != ST.No)
			{
				return 0;
			}
			if (!CanPlay(xy, st))
			{
				// KoStatus records whether the illegality came from the Ko point; on paths that do
				// not reach this or the later check, it keeps its earlier value.
				KoStatus = xy == Ko;
				return 0;
			}
			// The stone is played for a trial and undone before returning, so the board is
			// unchanged afterwards.
			var m = CreateMove(xy, st);
			var air = CalcAir(xy);
			if (air == 1)
			{
				// With a single liberty, KoStatus is true when the move captured exactly one stone
				// and CreateMove set that stone's point as Ko.
				KoStatus = (m.Prisoners != null && m.Prisoners.Count == 1 && Ko == m.Prisoners[0]);
			}
			UndoMove(m);
			return air;
		}

		public bool IsKoPos(XY xy, ColorType bw)
		{
			if (this[xy] != ST.空) return false;
			if (Ko == xy) return true;

			var opp = ((ST)bw).Opp;
			// A ko point must be bordered only by opponent stones or the edge (ST.边); any other
			// neighbour rules it out.
			bool r1 = xy.Dir4.Select(c => this[c]).Any(st => st != opp && st != ST.边);
			if (r1) return false;
			var m = CreateMove(xy, (ST)bw);
			var r = CalcAir(xy) == 1 && m.Prisoners != null && m.Prisoners.Count == 1 && Ko == m.Prisoners[0];
			UndoMove(m);
			return r;
		}

		/// <summary>
		/// 当前局面是否存在劫争
		/// </summary>
		public bool Is局面存在劫争
		{
			get
			{
				// Scans every inner point for both colours, making a trial move at each qualifying
				// point.
				return this.Any(xy => IsKoPos(xy, ColorType.黑) || IsKoPos(xy, ColorType.白));
			}
		}

		/// <summary>
		/// 水平左右对调
		/// </summary>
		public void SwapHorizental()
		{
			// Swaps column a with column Size1-a. On an odd size such as 19, a runs to 9 and the
			// middle column 10 stays in place.
			for (int a = 1; a <= Size / 2; a++)
				for (int b = 1; b <= Size; b++)
				{
					XY xy1 = new XY(a, b);
					XY xy2 = new XY(Size1 - a, b);
					ST st = this[xy1];
					this[xy1] = this[xy2];
					this[xy2] = st;
				}
		}

		/// <summary>
		/// 竖直上下对调
		/// </summary>
		public void SwapVertical()
		{
			for (int a = 1; a <= Size; a++)
				for (int b = 1; b <= Size / 2; b++)
				{
					XY xy1 = new XY(a, b);
					XY xy2 = new XY(a, Size1 - b);
					ST st = this[xy1];
					this[xy1] = this[xy2];
					this[xy2] = st;
				}
		}

		/// <summary>
		/// Shows the board as one string per row in the debugger.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.RootHidden)]
		private List<string> _Debug棋盘数据
		{
			get
			{
				List<string> dc = new List<string>();
				for (int b = 1; b <= Size; b++)
				{
					string s = null;
					for (int a = 1; a <= Size; a++)
					{
						ST st = this[a, b];
						if (st.IsBlack)
						{
							s += "✪";
						}
						else if (st.IsWhite)
						{
							s += "○";
						}
						else if (b == 1)
						{
							s += a == 1 ? " · " : a == Size ? " · " : " · ";
						}
						else if (b < Size)
						{
							s += a == 1 ? " · " : a == Size ? " · " : " · ";
						}
						else
						{
							s += a == 1 ? " · " : a == Size ? " · " : " · ";
						}
					}
					dc.Add(s);
				}
				return dc;
			}
		}
	}
}
