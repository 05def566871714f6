/*
 * Keeps a StoneBoard in step with the current node of a Go game tree while that tree is edited.
 * SetGame builds the board by walking every branch, RaiseInva rebuilds it by replaying the path
 * from the root, and CreateNext checks each new move against the board before RaiseNext makes it
 * current and plays it. The mouse handlers rewrite setup and mark properties on the current node
 * and then call DoInva so the board is rebuilt. Methods that look at another node replay that
 * node's path and then restore the board for the current node.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Dortatix.Wq
{
    /// <summary>
    /// 棋谱管理器（围棋）
    /// </summary>
    public class SeqMngW : SeqMng
    {
        public StoneBoard Board
        {
            get;
            protected set;
        }

        public override void SetGame( Game game )
        {
            Board = new StoneBoard( game.Size );
            // Replays every branch, leaving the board as it stands after the root node.
            生成Board( Board, game );
            base.SetGame( game );
        }

        protected override void RaiseInva( InvaOpt opt )
        {
            Node = opt.NewNode;
            // Rebuilds from an empty board by replaying every node from the root to the new
            // current node.
            Board.InitBoard( Game.Size );
            Node.EnumFromRoot.ForEach( Board.PlayNode );
            base.RaiseInva( opt );
        }

        #region 键盘操作的三个接口
        public Node CreateStd其他位置( Node parent, XY xy )
        {
            #region PlayNode
            // When parent is not the current node, the board is rebuilt for parent so the legality
            // check sees the right position; each exit restores the board for the current node.
            if( parent != Node )
            {
                Board.InitBoard( Game.Size );
                parent.EnumFromRoot.ForEach( Board.PlayNode );
            }
            if( !Board.CanPlay( xy, (ST)parent.NextColor ) )
            {
                // Restores the current node's position before throwing; when parent is the current
                // node, nothing has been played yet.
                if( parent != Node )
                {
                    Board.InitBoard( Game.Size );
                    Node.EnumFromRoot.ForEach( Board.PlayNode );
                }
                throw new YmlException( $"非法着手：{xy}" );
            }
            var node = parent.CreateNext( parent.NextColor == ColorType.黑 ? $"B: {xy}" : $"W: {xy}" );
            var wstd = node.Std( );
            Board.PlayStd( wstd );
            #endregion
            if( parent != Node )
            {
                Board.InitBoard( Game.Size );
                Node.EnumFromRoot.ForEach( Board.PlayNode );
            }
            else// 为了效率
            {
                // When parent is the current node, the one played move is taken back instead of
                // replaying the whole path, so the board again matches the current node.
                Board.UndoMove( new Move( wstd.Xy, (ST)wstd.Color ) );
            }
            return node;
        }

        public Node CreateNextStd( XY xy ) => CreateNext( Node.NextColor == ColorType.黑 ? $"B: {xy}" : $"W: {xy}" );

        public override Node CreateNext( string yml, ISeqMng sender不接收事件 = null )
        {
            // Appends the move as the next node when there is none, otherwise as a variation of
            // the existing next node.
            var node = Node.Next == null ? Node.CreateNext( yml ) : Node.Next.AddVar( (Line)yml );
            var wstd = node.GetStd( ) as WqStd;
            if( wstd != null )
            {
                // An illegal move deletes the node just made and throws, so the tree and the
                // current node stay as they were.
                if( !Board.CanPlay( wstd.Xy, (ST)wstd.Color ) )
                {
                    node.Delete( );
                    throw new YmlException( $"非法着手：{wstd.Xy}" );
                }
            }
            try
            {
                // Sender不接收事件 is set only while RaiseNext runs and is cleared in finally even if
                // it throws.
                Sender不接收事件 = sender不接收事件;
                Node = node;
                RaiseNext( true );
                return node;
            }
            finally
            {
                Sender不接收事件 = null;
            }
        }

        protected override void RaiseNext( bool? isModified = null )
        {
            // Plays the node before the base raises its event, so handlers see the updated board.
            Board.PlayNode( Node );
            base.RaiseNext( isModified );
        }
        #endregion

        #region 鼠标操作的处理
        public void DoClick_Setup( XY xy, ST st )
        {
            var onStone = Board[xy];
            // On a move node the click creates a new child node: AE if the point holds a stone,
            // otherwise AB or AW by st.
            if( Node.IsStd )
            {
                if( onStone.IsStone )
                {
                    CreateNext( $"AE: {xy}" );
                }
                else
                {
                    CreateNext( st.IsWhite ? $"AW: {xy}" : $"AB: {xy}" );
                }
            }
            else
            {
                // On a setup node, finds the one setup property already listing xy;
                // SingleOrDefault throws if more than one does.
                var setup = Node.OfType<WqSetup>( ).SingleOrDefault( s => s.Coors.Contains( xy ) );
                if( onStone.IsStone )
                { // 清理
                    // Clearing a stone: with no property listing xy, AE is added; otherwise xy is
                    // taken out of that AB or AW list, and the property is removed when the result
                    // is null.
                    if( setup == null )
                    {// 添加
                        Node.AddProp( "AE", xy );
                    }
                    else
                    {
                        if( setup.Key == "AE" ) throw Gbl.Exception( );
                        setup.Val = setup.Coors.Where( c => c != xy ).Join( null, "," );
                        if( setup.Val == null )
                            Node.Remove( setup );
                    }
                }
                else
                { // 添加
                    if( setup != null )
                    { // 清理
                        // Placing a stone first takes xy out of an AE list, then adds AB or AW
                        // only if the previous node's position did not already hold that color
                        // there.
                        if( setup.Key != "AE" ) throw Gbl.Exception( );
                        setup.Val = setup.Coors.Where( c => c != xy ).Join( null, "," );
                        if( setup.Val == null )
                            Node.Remove( setup );
                    }
                    if( Get之前的棋子( Node, xy ) != st )
                        Node.AddProp( st.IsWhite ? "AW" : "AB", xy );
                }
                // Rebuilds the board after the node was edited in place.
                DoInva( Node, true );
            }
        }

        private static ST Get之前的棋子( Node node, XY xy )
        {
            // A root node has no earlier position and gets an empty point; otherwise the path to
            // the previous node is replayed on a fresh board.
            if( node.Prev == null )
                return ST.空;

            var grip = new StoneBoard( node.Game.Size );
            node.Prev.EnumFromRoot.ForEach( grip.PlayNode );
            return grip[xy];
        }

        public void DoClick_Mark整个棋串( string key, XY xy0 )
        {
            // points is the whole string containing xy0, and markOld is the one mark on the
            // current node covering xy0; that same mark decides the action for every point.
            var points = Board.CreateStrn( xy0 );
            var markOld = Node.OfType<IMark>( ).SingleOrDefault( m => m.Contains( xy0 ) );

            // True when Get之前的标记 reports a mark at xy0 and markOld is not RM; marks are then taken
            // off the string, otherwise key is put on it.
            var mark是加上什么样的图文 = Get之前的标记( Node, xy0 ) != null && markOld?.Key != "RM";

            foreach( var xy in points )
            {
                var markText原来的文本 = Get之前的标记( Node, xy );

                if( mark是加上什么样的图文 )
                {
                    if( markOld != null )
                    {
                        if( markOld.Key == "RM" )
                            continue;

                        // A label mark is trimmed by parsing each label's key as a point and is
                        // dropped when empty; a plain Mark loses xy; any other kind throws.
                        var txts = markOld as MarkLB;
                        if( txts != null )
                        {
                            txts.RemoveAll( k => XY.Parse( k.Key ) == xy );
                            if( txts.Count == 0 )
                                Node.Remove( txts );
                        }
                        else
                        {
                            var marks = markOld as Mark;
                            if( marks != null )
                            {
                                marks.Remove( xy );
                            }
                            else
                                throw new YmlException( "无法解释Yml文本！" );
                        }
                    }
                    else
                    {
                        // With no mark on this node, RM is added only where Get之前的标记 reports one.
                        if( Get之前的标记( Node, xy ) != null )
                            Node.AddProp( "RM", xy );
                    }
                }
                else
                {
                    // An existing RM is lifted from xy and key is added unless Get之前的标记 already
                    // gives key; a non-RM mark on this node is left alone.
                    if( markOld != null )
                    {
                        if( markOld.Key != "RM" )
                            continue;

                        var txts = markOld as MarkLB;
                        if( txts != null )
                        {
                            txts.RemoveAll( k => XY.Parse( k.Key ) == xy );
                            if( txts.Count == 0 )
                                Node.Remove( txts );
                        }
                        else
                        {
                            var marks = markOld as Mark;
                            if( marks != null )
                            {
                                marks.Remove( xy );
                            }
                            else
                                throw new YmlException( "无法解释Yml文本！" );
                        }

                        if( Get之前的标记( Node, xy ) != key )
                            Node.AddProp( key, xy );
                    }
                    else
                    {
                        // With no mark here, key is added only where Get之前的标记 reports none.
                        if( Get之前的标记( Node, xy ) == null )
                            Node.AddProp( key, xy );
                    }
                }
            }

            DoInva( Node, true );
        }
        #endregion

        #region private
        private struct BoardHolder
        {
            public StoneBoard Board;
        }

        internal static void 生成Board( StoneBoard Board, Game ss )
        {
            BoardHolder a;
            a.Board = Board;
            // Walks the tree depth first through a ref BoardHolder that holds the shared board.
            Func( ss, ref a );
        }

        private static void Func( Node node, ref BoardHolder a )
        {

            a.Board.PlayNode( node );
            if( node.Next == null )
            { return; }
            // b snapshots the position after node and is copied back after each child branch, so
            // sibling branches start from the same position and the caller's board ends as it was
            // after node.
            var b = new StoneBoard( a.Board );
            foreach( var c in node.Nexts )
            {
                Func( c, ref a );
                b.CopyTo( a.Board );
            }
            return;
        }
        #endregion
    }
}
