/*
 * Keeps a StoneBoard in step with the current node of the move tree and checks new moves against
 * it. SetSeq rebuilds the board when the game changes, RaiseInva replays root to node, and
 * CreateNext validates a move before raising the next-node event.
 */
namespace BelsaVo.Sgf.Xq {
	public class SeqMngX : SeqMng {
		public StoneBoard Board;
		public override void SetSeq( Seq seq ) {
			Gbl.Assert( seq != Node?.Seq );
			if( seq.Game != Node?.Game ) {
				Board = new StoneBoard( seq.Root.Fen );
				Init所有标准着手经典读法( Board, seq.Root );
			}
			base.SetSeq( seq );
		}
		protected override void RaiseInva( InvaOpt opt ) {
			Node = opt.NewNode;
			Board.SetFen( Game.Root.Fen );
			Node.EnumFromRoot.ForEach( Board.PlayNode创建方式 );
			base.RaiseInva( opt );
		}
		private static void Init所有标准着手经典读法( StoneBoard Board, SgfNode node ) {
			Board.PlayNode创建方式( node );
			if( node.Nexts.Count == 0 )
				return;
			// Snapshot the position after this node so each sibling starts from it; without the
			// reset in the loop, a second child would be played on top of the first child's line.
			var fen = Board.Create第一段文字();
			foreach( var nd in node.Nexts ) {
				Init所有标准着手经典读法( Board, nd );
				Board.SetFen( fen );
			}
		}

		public override SgfNode CreateNext( string sgf, ISeqMng sender不接收事件 = null ) {
			SgfNode node = new SgfNode( Node, sgf );
			if( node.IsStd ) {
				var std = node.Std;
				if( !Board.CanPlay( std.From, std.To ) ) {
					node.Delete();
					throw new SgfException( "非法着手：" + sgf );
				}
				Move mv = Board.CreateMove( std.From, std.To );
				std.经典读法 = mv.经典读法;
			}
			else if( node.IsSetup) {
				var fen = node.Prop<SgfFen>();
				Board.SetFen( fen );
			}
			// internalSet makes the RaiseNext override skip Board.PlayNode for the node built
			// here.
			internalSet = true;
			Sender不接收事件 = sender不接收事件;
			Node = node;
			RaiseNext( true );
			Sender不接收事件 = null;
			internalSet = false;
			return node;
		}
		protected override void RaiseNext( bool isModified ) {
			if( !internalSet ) Board.PlayNode( Node );
			base.RaiseNext( isModified );
		}
		bool internalSet = false;
	}
}
