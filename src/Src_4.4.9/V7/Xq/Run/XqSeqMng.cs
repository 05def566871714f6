/*
 * Keeps a StoneBoard in step with the current node of a move tree, so that moves can be checked
 * and replayed. SetGame rebuilds the board and walks the whole tree when the game changes.
 * RaiseInva replays moves from the game's Fen to a newly chosen node. CreateNextA adds a move as
 * the next node or as a variation, and rejects it when Board.CanPlay refuses it. Board must hold
 * the position of Node before CreateNextA runs, because the legality test reads it.
 */
using System;
using System.Threading.Tasks;
using Banding.TeachUnit.Yml;

namespace BelsaVo.Dortatix.Xq
{
    public class SeqMngX : SeqMng
    {
        public StoneBoard Board;

        public override void SetGame(Game game)
        {
            // The board is rebuilt only when the game differs from the current node's game, or
            // when there is no current node yet.
            if (game != (Node == null ? null : Node.Game))
            {
                Board = new StoneBoard((string)null);
                // The game is passed on as the root node of the walk.
                CallX(game);
            }
            base.SetGame(game);
        }
        /// <summary>
        /// 以 opt.NewNode 为当前节点，从棋局初始局面开始沿根节点重新走到该节点。
        /// </summary>
        /// <param name="opt"></param>
        protected override void RaiseInva(InvaOpt opt)
        {
            Node = opt.NewNode;
            // The board restarts from the game's Fen and then replays every node from the root, so
            // it matches Node before the base call runs.
            Board.SetFen((string)Game.Fen);
            Node.EnumFromRoot.ForEach(Board.PlayNode创建方式);
            base.RaiseInva(opt);
        }

        public async override Task<Node> CreateNextA(string yml, ISeqMng sender不接收事件)
        {
            Node nextNode;
            // With no next node, the move becomes the main continuation; otherwise it is added as
            // a variation of the existing next node.
            if (Node.Next == null)
                nextNode = Node.CreateNext(yml);
            else
                nextNode = Node.Next.AddVar(yml);
            // 以下检查走法是否符合规则，不符合则抛出异常
            XqStd m = nextNode.GetProp<XqStd>();
            // A node without an XqStd property is accepted without a legality check.
            if (m != null)
            {
                if (!Board.CanPlay(m.From, m.To))
                {
                    // The node just added is removed again before the exception, so a rejected
                    // move is not left in the tree.
                    nextNode.Delete();
                    throw new YmlException("非法着手：" + yml);
                }
            }
            try
            {
                // Sender不接收事件 is set only while RaiseNextA runs, and the finally block clears it
                // even if that call throws.
                Sender不接收事件 = sender不接收事件;
                Node = nextNode;
                await RaiseNextA(true);
                return nextNode;
            }
            finally
            {
                Sender不接收事件 = null;
            }
        }
        protected async override Task RaiseNextA(bool? isModified)
        {
            // Playing the node onto Board here keeps the board matching the new Node before the
            // base call.
            Board.PlayNode创建方式(Node);
            await base.RaiseNextA(isModified);
        }


        /// <summary>
        /// Depth-first walk over the whole tree. The placement saved after playing a node restores
        /// the board before each sibling branch, so every branch starts from its parent's position.
        /// </summary>
        private void CallX(Node node)
        {
            Board.PlayNode创建方式(node);
            if (node.Next == null) return;
            var boardFen = Board.CreateFen第一段文字();
            foreach (var next in node.Nexts)
            {
                CallX(next);
                Board.SetFen(boardFen);
            }
        }
    }
}
