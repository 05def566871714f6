/*
 * Represents a board-game record or exercise: a Game is the root node of a chain of nodes built
 * from YAML-style lines, and several Games can be linked into a doubly linked set through
 * PrevGame/NextGame. The factory methods detect a GameType, create the matching subclass and then
 * assign Lines, whose setter does the parsing and may append further games to the set. Header
 * properties read single keys through Val, and the Is… checks test the first letter or the suffix
 * of GM. The swap methods rewrite every coordinate stored on the nodes so the board can be
 * mirrored or transposed in place.
 */
using Gen;
using BelsaVo;
using BelsaVo.Dortatix;
using BelsaVo.Dortatix.Wq;
using BelsaVo.Dortatix.Xq;
using BelsaVo.Dortatix.Yq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;


namespace BelsaVo.Dortatix
{
	[DebuggerDisplay("{ToString()}")]
	public class Game : SeqRoot, IMultilineText
	{
		/// <summary>
		/// Starting node for playback. The constructor sets it to the root, and 定位开始节点 moves it
		/// forward along Next according to AutoShow.
		/// </summary>
		public Node Begin;
		public WareElm Ware;

		#region 生成方法

		/// <summary>
		/// 输入Ware.Misc，返回Game
		/// </summary>
		/// <param name="ware"></param>
		/// <returns></returns>
		public static Game FromWare(WareElm ware)
		{
			// A content-set ware yields one game per "Ware" child, linked in document order.
			// Setting NextGame on a fresh game also fills its back link, so walking PrevGame
			// afterwards reaches the head, which is what gets returned.
			if (ware.Is内容集)
			{
				Game prev = null;
				foreach (PkElm pk in ware.Misc.OfPath("Ware"))
				{
					var g = FromPath(((Res8)pk.Attr("Rid")).FullPath);
					g.Ware = ware;
					if (prev != null)
						prev.NextGame = g;
					prev = g;
				}
				// Reached only when the set has no "Ware" child, because prev then never got
				// assigned.
				if (prev == null) throw new YmlException("不可识别的Ware数据！");
				while (prev.PrevGame != null)
					prev = prev.PrevGame;
				return prev;
			}
			else
			{
				// Single-content ware: its own Rid attribute names the file to load.
				var rid = (Res8)ware.Misc.Attr("Rid");
				var g = FromPath(rid.FullPath);
				g.Ware = ware;
				return g;
			}
		}

		public static Game FromPath(string path)
		{
			return FromLines(Line.FromMulti(File.ReadAllLines(path)));
		}

		public static Game FromLines(params string[] lines)
		{
			return FromLines(Line.FromMulti(lines));
		}


		//用递归的方式生成Game链
		public static Game FromLines(Line lines)
		{
			// Assigning Lines runs the parser, so separator lines in the input can extend this
			// game into a linked set.
			Game ret = CreateEmptyGame(lines.DetectGameType());

			ret.Lines = lines;

			return ret;

		}

		#endregion

		#region 类型转换

		/// <summary>
		/// 按GameType创建空Game
		/// </summary>
		/// <returns></returns>
		public static Game CreateEmptyGame(GameType type)
		{
			Game ret;

			// Order matters: the story check wins over the others, then 知识题, then 题目/局面, which are
			// dispatched on the first letter of the enum name. For example, a name starting with
			// 'X' gives GameXp. All remaining types are mapped one by one, with W棋谱 and W复盘
			// sharing GameWd.
			if (type.Is故事内容()) ret = new Game();
			else if (type.Is知识题()) ret = new GameVp();
			else if (type.Is题目() || type.Is局面())
			{
				switch (type.ToString()[0])
				{
					case 'W': ret = new GameWp(); break;
					case 'X': ret = new GameXp(); break;
					case 'Y': ret = new GameYp(); break;
					default: throw Gbl.Exception("未支持的类型：" + type.ToString());
				}
			}
			else switch (type)
				{
					case GameType.W棋谱:
					case GameType.W复盘: ret = new GameWd(); break;
					case GameType.W课件: ret = new GameWc(); break;
					case GameType.X课件: ret = new GameXc(); break;
					case GameType.Y棋谱: ret = new GameYd(); break;
					case GameType.Y课件: ret = new GameYc(); break;
					default: throw Gbl.Exception("未支持的类型：" + type.ToString());
				}

			return ret;
		}

		#endregion

		#region ROM

		/// <summary>
		/// 故事课件或题目课件
		/// </summary>
		public bool Is故事内容
		{
			// Uses the numeric value of Type modulo 100. For example, a value of 123 gives 23 ≥
			// 20, so true, while 115 gives 15, so false.
			get { return ((int)Type % 100) >= 20; }
		}

		/// <summary>
		/// 围棋内容
		/// </summary>
		public bool Is围棋内容
		{
			// Indexing GM means a missing or empty GM throws here rather than returning false; the
			// same holds for the other first-letter checks.
			get { return this.GM[0] == 'W'; }
		}

		/// <summary>
		/// 中国象棋内容
		/// </summary>
		public bool Is中象内容
		{
			get { return this.GM[0] == 'X'; }
		}

		/// <summary>
		/// 国际象棋内容
		/// </summary>
		public bool Is国象内容
		{
			get { return this.GM[0] == 'Y'; }
		}

		/// <summary>
		/// 非棋类内容
		/// </summary>
		public bool Is非棋类内容
		{
			get { return this.GM[0] == 'V'; }
		}

		/// <summary>
		/// 题目
		/// </summary>
		public bool Is题目
		{
			get { return this.GM.EndsWith("题"); }
		}

		/// <summary>
		/// 题目或局面
		/// </summary>
		public bool Is题目或局面
		{
			get { return this.Is题目 || this.Is局面; }
		}

		/// <summary>
		/// 课件
		/// </summary>
		public bool Is课件
		{
			get { return this.GM.EndsWith("课件"); }
		}

		/// <summary>
		/// 课件或复盘
		/// </summary>
		public bool Is课件或复盘
		{
			get { return this.Is课件 || this.Is复盘; }
		}

		/// <summary>
		/// 课件或故事
		/// </summary>
		public bool Is课件或故事
		{
			get { return this.Is课件 || this.Is故事内容; }
		}

		/// <summary>
		/// 对局
		/// </summary>
		public bool Is对局
		{
			get { return this.GM.EndsWith("对局"); }
		}

		/// <summary>
		/// 棋谱
		/// </summary>
		public bool Is棋谱
		{
			get { return this.GM.EndsWith("棋谱"); }
		}

		/// <summary>
		/// 棋谱
		/// </summary>
		public bool Is对局或棋谱
		{
			get { return this.GM.EndsWith("对局") || this.GM.EndsWith("棋谱"); }
		}

		/// <summary>
		/// 复盘
		/// </summary>
		public bool Is复盘
		{
			get { return this.GM.EndsWith("复盘"); }
		}

		/// <summary>
		/// 棋道
		/// </summary>
		public bool Is棋道
		{
			get { return this.GM.EndsWith("棋道"); }
		}

		/// <summary>
		/// 局面
		/// </summary>
		public bool Is局面
		{
			get { return this.GM.EndsWith("局面"); }
		}

		/// <summary>
		/// 儿歌
		/// </summary>
		public bool Is儿歌
		{
			get { return this.GM.EndsWith("儿歌"); }
		}

		/// <summary>
		/// 知识题
		/// </summary>
		public bool Is知识题
		{
			get { return this.GM.EndsWith("知识题"); }
		}

		/// <summary>
		/// Yml视频
		/// </summary>
		public bool Is视频
		{
			get { return this.GM.EndsWith("视频"); }
		}

		/// <summary>
		/// AutoPlay
		/// </summary>
		public string AP
		{
			get { return Val("AP"); }
		}

		/// <summary>
		/// 棋盘大小。围棋，中象，和国际象棋必选有棋盘大小。
		/// </summary>
		public string SZ
		{
			get { return Val("SZ"); }
		}

		public int Size
		{
			// When SZ is absent, the default depends on the game family: 19, 10 or 8, and any
			// other family throws. When SZ is present, int.Parse throws on non-numeric text.
			get { return SZ == null ? (this.Is围棋内容 ? 19 : this.Is中象内容 ? 10 : this.Is国象内容 ? 8 : throw new YmlException("无法解释Yml文本！")) : int.Parse(SZ); }
		}

		/// <summary>
		/// 对局来源。
		/// </summary>
		public string SO
		{
			get { return Val("SO"); }
		}

		/// <summary>
		/// 游戏名称
		/// </summary>
		public string GN
		{
			get { return Val("GN"); }
		}

		/// <summary>
		/// 简明后的GN
		/// </summary>
		public virtual string Title
		{
			get { return GN; }
		}

		public string 项目
		{
			get
			{
				switch (GM[0])
				{
					case 'W': return "围棋";
					case 'X': return "中象";
					case 'Y': return "国象";
					default: return "其他";
				}
			}
		}

		/// <summary>
		/// 返回主枝上的最后一个节点。
		/// </summary>
		public Node Last
		{
			get
			{
				// Follows Next only, so variations are ignored; a game with no moves returns
				// itself.
				Node p = this;

				while (p.HasNext) p = p.Next;

				return p;
			}
		}

		/// <summary>
		/// 当前课件Id。
		/// </summary>
		public string Jvg
		{
			get { return Val("Jvg"); }
		}

		/// <summary>
		/// 题目开始节点
		/// </summary>
		public string AutoShow
		{
			get { return Val("AutoShow"); }
		}

		/// <summary>
		/// AA
		/// </summary>
		public bool AutoAnswer
		{
			// True unless the value is exactly "F", so a missing key also counts as true.
			get { return Val("AutoAnswer") != "F"; }
		}

		/// <summary>
		/// 成语故事信息
		/// </summary>
		public Idiom Idiom
		{
			get { return GetProp<Idiom>(); }
		}

		public int TotalDuration
		{
			get
			{
				int sum = 0;
				// Covers only this game's main branch; neither variations nor other games in the
				// set are included.
				for (Node p = this; p != null; p = p.Next)
					sum += p.Duration;
				return sum;
			}
		}

		#region GameSet
		/// <summary>
		/// 输出GameSet
		/// </summary>
		public Game FirstGame
		{
			get { return PrevGame == null ? this : PrevGame.FirstGame; }
		}

		Game prevGame, nextGame;
		/// <summary>
		/// Links value in front of this: the old predecessor's forward link is pointed at value,
		/// then value.NextGame = this lets the NextGame setter write the remaining back link.
		/// </summary>
		public Game PrevGame
		{
			get { return prevGame; }
			set
			{
				if (prevGame != null)
					prevGame.nextGame = value;
				else
					value.prevGame = null;

				prevGame = value;
				if (value != null)
					value.NextGame = this;
			}
		}

		/// <summary>
		/// Redirects the old successor's back link to value, then links this and value in both
		/// directions.
		/// </summary>
		public Game NextGame
		{
			get { return nextGame; }
			set
			{
				if (nextGame != null)
					nextGame.prevGame = value;

				nextGame = value;
				if (value != null)
					value.prevGame = this;
			}
		}

		/// <summary>
		/// 从零开始的游戏序号
		/// </summary>
		public int Index
		{
			// Counts predecessors recursively, so the head is 0 and each call costs one step per
			// earlier game.
			get { return PrevGame == null ? 0 : PrevGame.Index + 1; ; }
		}

		/// <summary>
		/// 游戏总套数
		/// </summary>
		public int GameCount { get { return AllGames.Count(); } }

		/// <summary>
		/// Rewinds to the head first, so every member of the set enumerates the same sequence;
		/// GameCount walks the whole chain each time.
		/// </summary>
		public IEnumerable<Game> AllGames
		{
			get
			{
				Game g = this;
				while (g.PrevGame != null)
					g = g.PrevGame;
				while (g != null)
				{
					yield return g;
					g = g.NextGame;
				}
			}
		}

		/// <summary>
		/// 互换当前左边兄弟节点与当前节点
		/// 双链表
		/// </summary>
		public void SwapWithPrevSibling()
		{
			// Trace with P<->A<->B<->C, called on B. A.PrevGame = B points P at B and, through
			// B.NextGame = A, points C back at A. The two direct writes then fix B's back link to
			// P and A's forward link to C, giving P<->B<->A<->C. With no P, B's back link ends up
			// null.
			Debug.Assert(PrevGame != null);

			var topga = PrevGame;
			Game gb = NextGame;			//可以为null
			Game gp = topga.PrevGame;	//可以为null

			PrevGame.PrevGame = this;
			prevGame = gp;
			topga.nextGame = gb;
		}

		/// <summary>
		/// 互换当前右边兄弟节点与当前节点
		/// </summary>
		public void SwapWithNextSibling()
		{
			Debug.Assert(NextGame != null);

			NextGame.SwapWithPrevSibling();
		}

		/// <summary>
		/// 从链中的移除当前节点
		/// </summary>
		/// <returns>某个剩余节点</returns>
		public Game RemoveMe()
		{
			// Example A<->B<->C removing B: A.NextGame = C repoints C back to A, and A is
			// returned. Without a predecessor, the successor is detached and returned instead. A
			// game that is alone in its set throws, because nothing would remain to return.
			Game ret;
			if (this.PrevGame != null)
			{
				ret = PrevGame;
				this.PrevGame.NextGame = this.NextGame;
			}
			else if (this.NextGame != null)
			{
				ret = NextGame;
				this.NextGame.PrevGame = this.PrevGame;
			}
			else
			{
				throw Gbl.Exception(null);
			}
			this.prevGame = null;
			this.nextGame = null;

			return ret;
		}

		#endregion

		/// <summary>
		/// 控制单题播放结束后，续播什么？
		/// </summary>
		public NextSeq NextSeq
		{
			get { return GetProp<NextSeq>(); }
		}

		#endregion

		#region MMI

		#region ctor
		public Game()
		{
			// A new game starts playback at its own root node.
			Begin = this;
		}
		#endregion

		/// <summary>
		/// 返回主枝上的节点，不包括变化图
		/// </summary>
		public IEnumerable<Node> MainNodes
		{
			get
			{
				for (Node n = this; n != null; n = n.Next)
					yield return n;
			}
		}

		/// <summary>
		/// 主枝上和变化图上的所有节点。节点有重叠。
		/// </summary>
		public IEnumerable<Node> AllNodes
		{
			get
			{
				// Each main node is followed by every node of its variations, so variation nodes
				// appear right after the node they branch from.
				for (Node n = this; n != null; n = n.Next)
				{
					yield return n;

					if (n.VarList != null)
						foreach (var n2 in n.VarList.SelectMany(v => v.Enum当前和后续节点))
							yield return n2;
				}
			}
		}

		#region 播放相关

		public int GetAllGameDuration()
		{
			int sum = 0;
			for (Node n = this; n != null; n = n.Next)
				sum += n.Duration;

			return sum;
		}

		/// <summary>
		/// 棋类的先手
		/// </summary>
		public ColorType FirstPlayer
		{
			get
			{
				switch (this.项目)
				{
					case "围棋":
						// A handicap above 1 makes white move first; otherwise the PL key decides,
						// where "W" or "w" means white and anything else, including a missing key,
						// means black.
						if (Parser.ToInt(this.Val("HA"), 0) > 1)
							return ColorType.白;
						break;
					case "中象":
						return XqFen.Is黑先((string)this.Fen) ? ColorType.黑 : ColorType.白;
					case "国象":
						return YqFen.Is黑先((string)this.Fen) ? ColorType.黑 : ColorType.白;
					default:
						throw Gbl.Exception(null);
				}
				return this.Val("PL").In("W", "w") ? ColorType.白 : ColorType.黑;
			}
		}

		public void 定位开始节点()
		{
			// A missing TYPE makes the ?. expression null, and null == false is false, so only a
			// TYPE present without the 题 suffix returns early.
			if (this.Val("TYPE")?.EndsWith("题") == false)
				return;

			var asp = this.Val(nameof(AutoShow));
			if (asp == null) return;

			// "最后" moves Begin to the last main node. Otherwise Begin advances by the numeric
			// value, stopping at the end of the branch. Advancing starts from the current Begin,
			// so repeated calls move further.
			if (asp == "最后")
				while (true)
				{
					var nextCur = Begin.Next;
					if (nextCur == null)
						break;
					Begin = nextCur;
				}
			else
				for (int i = 0; i < Parser.ToInt(asp, 0); i++)
				{
					if (Begin.Next == null) break;
					Begin = Begin.Next;
				}
		}

		#endregion

		#region 互换编辑

		/// <summary>
		/// Mirrors y within 1..Size: for example, on a 19 board y=3 becomes 19+1-3 = 17.
		/// SwapHorizental does the same for x, and SwapXy transposes.
		/// </summary>
		public XY SwapVertical(XY c) => new XY(c.x, Size + 1 - c.y);

		public XY SwapHorizental(XY c) => new XY(Size + 1 - c.x, c.y);

		public XY SwapXy(XY c) => new XY(c.y, c.x);

		public void SwapVertical() => SwapCore(this.SwapVertical);
		public void SwapHorizental() => SwapCore(this.SwapHorizental);
		public void SwapXY() => SwapCore(SwapXy);

		/// <summary>
		/// Visits main and variation nodes and rewrites every coordinate store: the move itself,
		/// setup stones, label keys, marks and from-to marks. Textual values are rebuilt as
		/// comma-joined coordinates.
		/// </summary>
		void SwapCore(Func<XY, XY> a)
		{
			foreach (Node n in this.AllNodes)
			{
				if (n.GetStd() is WqStd wq)
					SwapCore(a, wq);
				foreach (WqSetup set in n.OfType<WqSetup>())
					SwapCoreA(a, set);

				MarkLB lb = n.GetProp<MarkLB>();
				if (lb != null)
					SwapCoreA(a, lb);

				foreach (Mark mark in n.OfType<Mark>())
					SwapCoreA(a, mark);

				foreach (MarkFromTo mft in n.OfType<MarkFromTo>())
					mft.Val = mft.Coors.Select(c => a(c).ToString()).Join(null, ",");
			}
		}

		/// <summary>
		/// Pass moves hold no point and are left alone; the ko point is mapped only when it is not
		/// a pass, and captured stones are rebuilt into a new Group that keeps St.
		/// </summary>
		static void SwapCore(Func<XY, XY> a, WqStd wq)
		{
			if (wq.Xy.IsPass)
				return;
			wq.Xy = a(wq.Xy);
			if (wq.Move == null)
				return;

			wq.Move.Xy = a(wq.Move.Xy);

			if (!wq.Move.Ko.IsPass)
				wq.Move.Ko = a(wq.Move.Ko);
			if( wq.Move.HasPrisoner)
				wq.Move.Prisoners = Swap(wq.Move.Prisoners, a);
		}

		static Group Swap(Group org, Func<XY, XY> a)
		{
			var ret = new Group { St = org.St };
			foreach (XY c in org)
				ret.Add(a(c));
			return ret;
		}


		static void SwapCoreA(Func<XY, XY> a,WqSetup setup)
		{
			// HA setups are skipped because their value is a handicap count, read as a number in
			// FirstPlayer, not a coordinate list.
			if (setup.Key == "HA")
				return;
			setup.Val = setup.Coors.Select(c => a(c).ToString()).Join(null, ",");
		}

		static void SwapCoreA(Func<XY, XY> a, MarkLB lb)
		{
			// Label keys are coordinate strings, so each one is parsed, mapped and written back
			// while its label text stays the same.
			foreach (KeyData kd in lb)
				kd.Key = a(XY.Parse(kd.Key)).ToString();
		}

		static void SwapCoreA(Func<XY, XY> a, Mark mark)
		{
			mark.Val = mark.Coors.Select(c => a(c).ToString()).Join(null, ",");
		}

		#endregion

		/// <summary>
		/// Returns null when validation passes, otherwise the message of the first YmlException;
		/// other exception types still propagate. The root uses its own check, and the rest of the
		/// main branch is checked node by node.
		/// </summary>
		public string TryCheckValid()
		{
			string ret = null;

			try
			{
				this.CheckValid();

				//棋类，除了后续棋谱，不带Board属性
				foreach (Node n in this.MainNodes.Skip(1))
					n.CheckValid();
			}
			catch (YmlException exp)
			{
				ret = exp.Message;
			}

			return ret;
		}
		#endregion

		#region Lines

		/// <summary>
		/// 获取/设置
		/// </summary>
		public Line Lines
		{
			// Rebuilds text from this game's main-branch nodes only.
			get { return Line.FromMulti(MainNodes.Select(n => n.Line)); }
			set
			{
				// Clears the root and detaches any following nodes before parsing, so assigning
				// twice replaces the content instead of appending to it.
				Clear();
				if (this.HasNext)
				{
					Next.Prev = null;
					Next = null;
				}

				aLines(this, 0, value);
			}
		}

		/// <summary>
		/// 用递归的方式生成Game链
		/// </summary>
		static void aLines(Game that, int ptr, Line lines)
		{
			// Each list item becomes one node: the first fills that itself, later ones are created
			// with CreateNext, and every child line becomes a property. A separator line starts a
			// new game typed from the line after it and parsing continues recursively there. Any
			// other line throws.
			int iPos;
			Node p2 = null;

			for (iPos = ptr; iPos < lines.Count; iPos++)
			{
				Line cs = lines[iPos];

				if (cs.Is文件分隔行)
				{
					// A game that already has a successor cannot receive another one from the
					// text.
					if (that.NextGame != null) throw new YmlException("无法解释Yml文本！");
					that.NextGame = CreateEmptyGame(lines[iPos + 1].DetectGameType());
					aLines(that.NextGame, iPos + 1, lines);
					return;
				}

				if (!cs.Is列表项) throw new YmlException("yml内容格式错误！");
				else
				{
					p2 = p2 == null? that : p2.CreateNext();
					foreach (Line l in cs)
						p2.CreateProp(l, true);
				}
			}
		}

		public string GameText
		{
			get { return Lines.YmlLines.JoinCR(); }
		}

		string ADebugGameText
		{
			get { return GameText; }
		}

		List<Node> ADebug所有节点 => this.Enum当前和后续节点.ToList();

		public override string ToString()
		{
			// A single game prints as Title(GM,手数:n), where n excludes the root. In a set, the
			// text is prefixed with Index/GameCount, such as 1/3 for the second of three.
			return (GameCount == 1 ? null : $"{Index}/{GameCount}") + $"{Title}({GM},手数:{MainNodes.Count() - 1})";
		}
		#endregion

		#region IMultilineText
		string IMultilineText.MultilineText
		{
			get { return Lines.YmlLines.JoinCR(); }
		}
		#endregion
	}

	/// <summary>
	/// Base for exercise games, which carry answer flags and a requirement text.
	/// </summary>
	public abstract class GameP : Game
	{
		public string AnswerFlags { get; set; }

		/// <summary>
		///返回题目的要求
		/// </summary>
		public string 题目要求 { get{ return this.Begin.Comment; } }

		/// <summary>
		/// Without GN, the title falls back to GM minus its family letter, so "W知识题" gives "知识题".
		/// </summary>
		public override string Title { get { return base.Title??GM.Substring(1); } }
	}

	public class GameVp : GameP
	{
		#region CTOR

		/// <summary>
		/// Each default builds a one-node knowledge exercise for one family letter by parsing two
		/// header lines through the Lines setter.
		/// </summary>
		public static Game DefaultYmlV
		{
			get
			{
				Game gt = new GameVp();
				gt.Lines = Line.FromMulti(
					"- GM: V知识题",
					"  AP: BelsaVoV7");
				return gt;
			}
		}

		public static Game DefaultYmlW
		{
			get
			{
				Game gt = new GameVp();
				gt.Lines = Line.FromMulti(
					"- GM: W知识题",
					"  AP: BelsaVoV7");
				return gt;
			}
		}


		public static Game DefaultYmlX
		{
			get
			{
				Game gt = new GameVp();
				gt.Lines = Line.FromMulti(
					"- GM: X知识题",
					"  AP: BelsaVoV7");
				return gt;
			}
		}

		public static Game DefaultYmlY
		{
			get
			{
				Game gt = new GameVp();
				gt.Lines = Line.FromMulti(
					"- GM: Y知识题",
					"  AP: BelsaVoV7");
				return gt;
			}
		}

		#endregion
	}


	/// <summary>
	/// Record games expose their header keys, such as event, round, players, ranks and times, as
	/// plain Val lookups.
	/// </summary>
	public class GameD : Game
	{
		public string EV
		{
			get { return Val("EV"); }
		}

		public string RO
		{
			get { return Val("RO"); }
		}

		public string EventAndRound
		{
			// Null when EV is missing; otherwise EV, followed by RO in parentheses when a round is
			// present.
			get { return EV == null ? null : $"{EV}" + (RO == null ? "" : $"({RO})"); }
		}

		public string PB
		{
			get { return Val("PB"); }
		}


		public string BR
		{
			get { return Val("BR"); }
		}

		public string BlackNameAndRank
		{
			get
			{
				// Combines the player name with the rank through Str.JoinBracket; WhiteNameAndRank
				// does the same with PW and WR.
				Str ss = (Str)PB;
				ss.JoinBracket(BR);
				return (string)ss;
			}
		}

		public string PW
		{
			get { return Val("PW"); }
		}


		public string WR
		{
			get { return Val("WR"); }
		}

		public string WhiteNameAndRank
		{
			get
			{
				Str ss = (Str)PW;
				ss.JoinBracket(WR);
				return (string)ss;
			}
		}

		public string BT
		{
			get { return Val("BT"); }
		}

		public string WT
		{
			get { return Val("WT"); }
		}

		public string PC
		{
			get { return Val("PC"); }
		}


		public string DT
		{
			get { return Val("DT"); }
		}


		public string TM
		{
			get { return Val("TM"); }
		}

		public string AN
		{
			get { return Val("AN"); }
		}

		public string GC
		{
			get { return Val("GC"); }
		}

		public string RC
		{
			get { return Val("RC"); }
		}
	}
}
