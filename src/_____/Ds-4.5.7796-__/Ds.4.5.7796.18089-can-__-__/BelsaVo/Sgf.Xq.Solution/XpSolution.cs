/*
 * Picks one of three answer strategies from the game's TYPE and drives the answering session.
 * Create validates the game, gives every solution in the Next chain the UI and the owning
 * XpAnswerElm, then starts the first one. Each strategy reports through On做题完毕, which records the
 * result on the element and speaks feedback before calling back into the UI. Board, node and move
 * tree are all reached through Doc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BelsaVo.Sgf.Xq {
	public abstract class XpSolution : SolutionBase {
		public abstract void MoveGenerated( Move move );
		public static XpSolution Create( XpAnswerElm doc, ISgfSolutionUi ui ) {
			try {
				var p = Create方案Core( doc.Game );
				for( var tmp = p ; tmp != null ; tmp = (XpSolution)tmp.Next ) {
					tmp.UI = ui;
					tmp.Doc = doc;
				}
				p.On开始做题();
				return p;
			}
			catch( SgfException ex ) {
				ui.Speak( SpeakVerb.题目错误, ex.Message );
				return null;
			}
		}
		internal static XpSolution Create方案Core( Seq seq ) {
			// 走子题 and 死活题 need a prompt comment and continue to the move-tree checks after the
			// switch; every other case returns or throws inside it.
			switch( seq.TYPE ) {
				case "走子题":
				case "死活题":
					if( null == seq.Begin.Comment )
						throw new SgfException( "走子方案未指定题目要求！" );
					break;
				case "标记题":
					if( null == seq.Begin.Comment )
						throw new SgfException( "标记方案未指定题目要求！" );
					var mark = seq.Begin.Prop<SgfM>();
					if( mark == null )
						throw new SgfException( "标记方案未在棋盘上标注标记！" );
					mark.CheckValid();
					return new 标记方案();
				case "问答题":
					if( null == seq.Q )
						throw new SgfException( "问答题未指定题目内容！" );
					var vals = seq.Q.Vals[0].Split( new[] { '$' } );
					if( vals.Length != 2 )
						throw new SgfException( "问答题未指定答案！" );
					var ans = vals[1];
					var cnt = seq.Q.Vals.Count;
					if( ans.In( "Y", "N" ) ) {
						if( cnt > 1 )
							throw new SgfException( "判断题不应指定选择项！" );
						return new 问答题方案();
					}
					else if( ans.In( "A", "B", "C", "D" ) ) {
						// cnt includes the question value, so A or B needs two choices, C three
						// and D four; e.g. answer C with a question and two choices (cnt 3)
						// throws.
						if( cnt < 3 || ans == "C" && cnt < 4 || ans == "D" && cnt < 5 )
							throw new SgfException( "选择题未指定足够的选择项！" );
						return new 问答题方案();
					}
					throw new SgfException( "不可识别的问答题答案选项：" + vals[1] );
				default:
					throw new SgfException( "不可识别的解决方案：" + seq.TYPE );
			}
			if( !seq.Begin.HasNext )
				throw new SgfException( "走子方案未指定后续着手！" );
			// With automatic replies, at least one standard child of Begin must pass
			// IsCorrectMove.
			if( seq.AutoAnswer && seq.Begin.Nexts.Where( n => n.IsStd ).All( n => !走子方案.IsCorrectMove( n ) ) )
				throw new SgfException( "走子方案未指定正解着手！通常情况下，最后一手为红方时表示正解。" );
			return new 走子方案();
		}

		public XpAnswerElm Doc { get; private set; }
		public override SgfNode Node { get { return Doc.Node; } }
		protected SgfXp Game { get { return Doc.Game; } }
		protected SeqMngX Mng { get { return Doc.Mng; } }
		protected StoneBoard Board { get { return Doc.Board; } }
		protected bool CheckCanPlay( XY from, XY to ) {
			bool b = Board.CanPlay( from, to );
			if( !b )
				UI.Speak( SpeakVerb.走子非法, String.Format( "{0}-{1}", from, to ) );
			return b;
		}
		public bool 电脑自动应招 { get { return Game.AutoAnswer; } }
		/// <summary>
		/// With automatic replies, picks at random among correct children and falls back to any
		/// child when none is correct.
		/// </summary>
		public SgfNode 随机返回下一个应手() {
			if( !Node.HasNext )
				throw Gbl.Exception( "不存在下一个应手" );
			if( 电脑自动应招 ) {
				var lst = new List<SgfNode>();
				foreach( var nd in Node.Nexts )
					if( 走子方案.IsCorrectMove( nd ) )
						lst.Add( nd );
				if( lst.Count > 0 )
					return Gbl.Random1( lst );
			}
			return Gbl.Random1( Node.Nexts );
		}
		/// <summary>
		/// Success speaks the node comment (with its sound when present) only for 走子方案; failure
		/// speaks it only off the root and when no forbidden point is set. Each path calls
		/// UI.On做题完毕 after speech.
		/// </summary>
		public virtual void On做题完毕( bool success ) {
			Doc.Status = XpAnswerElm.State.答题结束;
			Doc.Set答题结果( success, this is 走子方案 );
			if( success ) {
				if( this is 走子方案 && Node.HasComment ) {
					if( Node.HasSnd )
						SpeakRk( Node.Snd, Node.Comment, () => UI.On做题完毕( success ) );
					else
						Speak( Node.Comment, () => UI.On做题完毕( success ) );
				}
				else
					UI.Speak( SpeakVerb.答题成功, null, () => UI.On做题完毕( success ) );
			}
			else {
				var forbid = Doc.答题错误时Forbid的位置;
				if( !Node.IsRoot && forbid.IsPass && ( Node.HasComment || Node.HasSnd ) ) {
					if( Node.HasSnd )
						SpeakRk( Node.Snd, Node.Comment, () => UI.On做题完毕( success ) );
					else
						Speak( Node.Comment, () => UI.On做题完毕( success ) );
				}
				else
					UI.Speak( SpeakVerb.答题失败, forbid.IsPass ? null : forbid.ToString(), () => UI.On做题完毕( success ) );
			}
		}
		/// <summary>
		/// The point is stored before On做题完毕 because it and Set答题结果 read it for the spoken text and
		/// the AnswerFlags entry.
		/// </summary>
		protected void On做题失败显示FORBID( XY xy ) {
			Doc.Marks.SetMark( "FORBID", xy );
			Doc.答题错误时Forbid的位置 = xy;
			On做题完毕( false );
		}
		/// <summary>
		/// 如果UI是 ISgfSolutionUiWithAnswer 则显示特定于问题类型的答案标记；否则显示箭头。
		/// </summary>
		protected void ShowAnswerArrow( XY combine ) {
			var ui = UI as ISgfSolutionUiWithAnswer;
			if( ui == null )
				Doc.Marks.SetMark( "AR", combine );
			else
				ui.ShowAnswerMark( combine, "AR" );
		}
		/// <summary>
		/// 如果UI是 ISgfSolutionUiWithAnswer 则显示特定于问题类型的答案标记；否则显示所有的标记。原有标记将被清除。
		/// </summary>
		protected void ShowAnswerMarks( IEnumerable<XY> list, string mark ) {
			var ui = UI as ISgfSolutionUiWithAnswer;
			if( ui == null ) {
				foreach( var xy in list ) {
					// A null mark clears the marks on these points instead of setting one.
					if( mark == null )
						Doc.Marks.RemoveXy( xy );
					else
						Doc.Marks.SetMark( mark, xy );
				}
			}
			else {
				foreach( var xy in list )
					ui.ShowAnswerMark( xy, mark );
			}
		}
		protected void DisplayAnswer_Callback() {
			Doc.Status = XpAnswerElm.State.答题结束;
		}

		public class 默认方案 : 走子方案 { }
		public class 走子方案 : XpSolution {
			/// <summary>
			/// A leaf is correct when played by FirstPlayer. A FirstPlayer move is correct only if
			/// every standard reply is, an opponent move if any standard follow-up is. E.g. R1
			/// answered by B1 (then a FirstPlayer leaf) and by leaf B2 fails, since B2 ends on the
			/// opponent. With no standard children, All gives true and Any false.
			/// </summary>
			public static bool IsCorrectMove( SgfNode node ) {
				Gbl.Assert( node.IsStd );
				if( !node.HasNext )
					return node.Std.Color == node.Game.FirstPlayer;
				var list = node.Nexts.Where( n => n.IsStd );
				if( node.Std.Color == node.Game.FirstPlayer )
					return list.All( IsCorrectMove );
				return list.Any( IsCorrectMove );
			}
			/// <summary>
			/// 枚举所有正解路径上的最后一手
			/// </summary>
			public static IEnumerable<SgfNode> Enum所有正解的最后一手( SgfNode parent ) {
				// Follows correct children depth-first and yields the leaf ending each correct
				// line.
				var nds = parent.Nexts.Where( IsCorrectMove );
				foreach( var nd in nds ) {
					if( !nd.HasNext ) {
						yield return nd;
						continue;
					}
					foreach( var nd2 in Enum所有正解的最后一手( nd ) ) {
						yield return nd2;
					}
				}
			}
			public override void On开始做题() {
				SpeakComment();
			}
			public override void Click( XY xy ) {
			}
			public override void MoveGenerated( Move move ) {
				// With automatic replies, moves are ignored when the root's next color is not
				// FirstPlayer.
				if( Game.Root.NextColor != Game.FirstPlayer && 电脑自动应招 )
					return;
				if( !CheckCanPlay( move.From, move.To ) )
					return;
				var nd = Node.Nexts.SingleOrDefault( n => n.IsStd && n.Std.From == move.From && n.Std.To == move.To );
				// A move not in the tree fails the problem and marks its target point.
				if( nd == null )
					On做题失败显示FORBID( move.To );
				else {
					Mng.GotoNext( nd );
					UI.Speak( SpeakVerb.StoneSound );
					if( Node.Next == null ) // 用户着手以后，已经到达终局，做题成功
						On做题完毕( true );
					else if( Node.Next.Xy.IsPass && Node.Next.Next == null ) {
						Mng.GotoNext( Node.Next );
						if( 电脑自动应招 || Node.Std.IsWhite ) // 只有最后1手被应招，而应招方为【超人计算机】或【对手】，则做题失败
							On做题完毕( false );
						else // 用户应手后已成胜局，则做题成功
							On做题完毕( true );
					}
					else {
						SpeakComment();
						if( 电脑自动应招 ) {  // 超人计算机自动应招
							UI.Status = State.正在思考应招;
							UI.On超人应招();
						}
					}
				}
			}
			/// <summary>
			/// [主动]显示正解
			/// </summary>
			public override void DisplayAnswer() {
				if( Game.ASnd != null ) {
					Gbl.Break( "播放课件" );
				}
				else if( Game.ASeq != null ) {
					Gbl.Break( "播放序列" );
				}
				else
					随机显示正解着法( () => {
						var str = Game.A ?? Node.Comment ?? "这是正确的着法。";
						Speak( str, DisplayAnswer_Callback );
					} );
			}
			/// <summary>
			/// Every 0.5 s advances one chosen child, recursing until no candidate remains, then
			/// runs callback.
			/// </summary>
			protected void 随机显示正解着法( Action callback ) {
				var next = 随机返回一个正解着手();
				if( next == null )
					Gbl.Call( callback );
				else
					Sleep( 0.5f, () => {
						Mng.GotoNext( next );
						随机显示正解着法( callback );
					} );
			}
			private SgfNode 随机返回一个正解着手() {
				var lst = new List<SgfNode>();
				foreach( var nd in Node.Nexts ) {
					// Without automatic replies every child is a candidate; with them only correct
					// ones.
					if( !电脑自动应招 || IsCorrectMove( nd ) )
						lst.Add( nd );
				}
				return Gbl.Random1( lst );
			}
		}
		public class 标记方案 : XpSolution {
			protected MarkManager MarkMng;
			public enum 标记点State { 都位于空位上, 空位和棋子上都有, 都位于棋子上 }
			public class MarkManager {
				XpSolution Problem; SgfNode Node;
				public 标记点State 标记状态; public List<XY> 错误位置, 正确位置; public string ObjMarkKey;

				StoneBoard Board { get { return Problem.Board; } }
				SgfXp Root { get { return (SgfXp)Node.Game; } }

				/// <summary>
				/// Game A text wins; otherwise the wording names pieces for 都位于棋子上 and locations
				/// otherwise, singular when 正确位置 has at most one entry.
				/// </summary>
				public string 答案文本 {
					get {
						if( Root.A != null )
							return Root.A;
						if( 标记状态 >= 标记点State.都位于棋子上 )
							return 正确位置.Count <= 1 ? "这个棋子是正解。" : "这些棋子是正解。";
						return 正确位置.Count <= 1 ? "这个位置是正解。" : "这些位置是正解。";
					}
				}

				public MarkManager( XpSolution problem, SgfNode node ) {
					Problem = problem;
					Node = node;
					创建正确位置和错误位置();
				}
				void 创建正确位置和错误位置() {
				}
				void 创建标记状态() {
					// Correct and wrong points together are all empty, mixed or all stones; an
					// empty set counts as all empty. The >= tests rely on this enum order.
					var tmpList = 正确位置.Union( 错误位置 ).ToArray();
					if( tmpList.All( xy => Board[xy].IsEmpty ) )
						标记状态 = 标记点State.都位于空位上;
					else if( !tmpList.All( xy => Board[xy].IsStone ) )
						标记状态 = 标记点State.空位和棋子上都有;
					else
						标记状态 = 标记点State.都位于棋子上;
				}
				public void OnClick( XY xy ) {
					// An already marked correct point is ignored, so repeat clicks cannot reach
					// the count early; success comes when marks under ObjMarkKey equal the number
					// of correct points.
					if( 正确位置.Contains( xy ) ) {
						if( Problem.Doc.Marks.Contains( ObjMarkKey, xy ) )
							return;
						if( 标记状态 >= 标记点State.都位于棋子上 ) {
							Problem.Doc.Marks.SetMark( ObjMarkKey, xy );
							Problem.UI.Speak( SpeakVerb.StoneSound );
							if( Problem.Doc.Marks.Count( j => j.Attr( "Key" ) == ObjMarkKey ) == 正确位置.Count )
								Problem.On做题完毕( true );
						}
						else {
							Problem.Doc.Marks.SetMark( ObjMarkKey, xy );
							Problem.UI.Speak( SpeakVerb.StoneSound );
							if( Problem.Doc.Marks.Count( j => j.Attr( "Key" ) == ObjMarkKey ) == 正确位置.Count )
								Problem.On做题完毕( true );
						}
					}
					else if( 错误位置.Contains( xy ) )
						Problem.On做题失败显示FORBID( xy );
					else {
						// Any other point gets a MOp hint if its kind is wrong; otherwise it fails
						// when no wrong points exist, else the user is told to click a marked
						// point.
						var str = Problem.Game.MOp提示文本( Board[xy] );
						if( str != null )
							Problem.Speak( str );
						else if( 错误位置.Count == 0 )
							Problem.On做题失败显示FORBID( xy );
						else
							Problem.Speak( 标记状态 >= 标记点State.都位于棋子上 ? "请点击标记的棋子。" : "请点击标记的位置！" );
					}
				}
			}
			/// <summary>
			/// Click uses MarkMng, so this must run first; Create calls it before returning.
			/// </summary>
			public override void On开始做题() {
				MarkMng = new MarkManager( this, Node );
				SpeakMark();
			}
			public override void Click( XY xy ) {
				MarkMng.OnClick( xy );
			}
			public override void MoveGenerated( Move move ) {
			}
			public override void DisplayAnswer() {
				MarkMng = new MarkManager( this, Node );
				ShowAnswerMarks( MarkMng.正确位置, MarkMng.ObjMarkKey );
				Speak( MarkMng.答案文本, DisplayAnswer_Callback );
			}
		}
		public class 问答题方案 : XpSolution {
			/// <summary>
			/// Game A text wins; Y and N have fixed sentences, and any other answer is named, e.g.
			/// "B" gives "正确的答案是B。".
			/// </summary>
			public static string Get答案文本( SgfXp root ) {
				if( root.A != null )
					return root.A;
				switch( root.Q答案 ) {
					case "Y": return "这题的答案是正确的。";
					case "N": return "这题的答案是错误的。";
					default: return "正确的答案是" + root.Q答案 + "。";
				}
			}
			public override void On开始做题() {
				SpeakQuestion();
				UI.ShowQuestion( Game );
			}
			public override void Click( XY xy ) {
			}
			public override void MoveGenerated( Move move ) {
			}
			public override void DisplayAnswer() {
				Speak( Get答案文本( Game ), DisplayAnswer_Callback );
			}
		}
	}
}
