/*
 * Board element that hosts one answer session. Each invalidation disposes the old XpSolution,
 * creates a new one and resets the state to 做题中. Clicks reach the solution only in that state, and
 * Set答题结果 writes the outcome into the game's AnswerFlags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BelsaVo.Svg.Xq;

namespace BelsaVo.Sgf.Xq {
	public class XpAnswerElm : BoardElm2 {
		public enum State { 做题中, 正在思考应招, 答题结束, 正在显示答案 }
		State status;
		public State Status {
			get { return status; }
			set {
				if( status != value ) StatusChanged.Call( status = value );
			}
		}
		public event Action<State> StatusChanged;
		public XpSolution Solution { get; private set; }
		public SgfXp Game {
			get { return (SgfXp)Node.Game; }
		}
		public XpAnswerElm( ISgfSolutionUi ui ) {
			this.UI = ui;
			ClickOnPoint += ( XY xy ) => {
				if( Status == State.做题中 && Solution != null )
					Solution.Click( xy );
			};
		}
		ISgfSolutionUi UI;
		public XY 答题错误时Forbid的位置;
		public override void OnInva( InvaOpt opt ) {
			base.OnInva( opt );
			if( Solution != null ) Solution.Dispose();
			// Create returns null for an invalid problem; the click handler then ignores clicks.
			Solution = XpSolution.Create( this, UI );
			答题错误时Forbid的位置 = XY.Pass;
			Status = State.做题中;
		}
		public void Run显示答案() {
			Page.Snd.Speaker.Stop();
			Status = State.正在显示答案;
			if( Game.ASnd != null ) {
				Gbl.Break( "播放课件" );
			}
			else if( Game.ASeq != null ) {
				Gbl.Break( "播放序列" );
			}
			else if( Solution != null )
				Solution.DisplayAnswer();
		}
		/// <summary>
		/// 从当前节点向根节点枚举路径上所有节点（含当前节点，不含根节点）
		/// </summary>
		static IEnumerable<SgfNode> NodeList( SgfNode node ) {
			for( var n = node ; !n.IsRoot ; n = n.Prev )
				yield return n;
		}
		public void Set答题结果( bool correct, bool is使用落子指示答案 ) {
			Status = State.答题结束;
			if( correct )
				Game.AnswerFlags = "A";
			else {
				// On failure the flag is "0:" followed by the move points from the first node
				// after the root to the current one, then the forbidden point, joined with ",";
				// e.g. moves a and b with forbid c give "0:a,b,c".
				Str sum = (string)null;
				if( is使用落子指示答案 && !Node.IsRoot ) {
					foreach( var tmp in NodeList( Node ).Reverse() )
						sum.Join( tmp.Xy.ToString(), "," );
				}
				if( !答题错误时Forbid的位置.IsPass )
					sum.Join( 答题错误时Forbid的位置.ToString(), "," );
				Game.AnswerFlags = "0:" + (string)sum;
			}
		}
    }
}
