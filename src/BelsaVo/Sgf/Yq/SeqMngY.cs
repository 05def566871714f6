/*
 * Keeps a chess board in step with the current Sgf node. A new game triggers a replay that stores
 * PGN text on every move, and invalidation rebuilds the board from the root. CreateNext plays a
 * move itself and sets internalSet, so RaiseNext does not play it a second time.
 */
using System.Linq;

namespace BelsaVo.Sgf.Yq
{
    /// <summary>
    /// 国际象棋的序列管理器（SeqMng.Create 为国象内容创建它），与中象的 SeqMngX 相同：棋盘随节点走子，
    /// 新着法须合乎规则，并记下 PGN 文本。局面总是从根节点重摆，以保留王车易位与吃过路兵的状态。
    /// </summary>
    public class SeqMngY : SeqMng
    {
        public StoneBoard Board;
        /// <summary>
        /// True only while CreateNext raises its event, marking the board as already updated.
        /// </summary>
        bool internalSet = false;

        public override void SetSeq(Seq seq)
        {
            // Node is null before the first sequence, so a first sequence with a game counts as a
            // new game.
            if (seq.Game != Node?.Game)
                foreach (var node in seq.AllNodes.Where(n => n.IsStd))     //所有着法记下 PGN 文本
                    PlayTo(node.Prev).PlayStandard创建方式(node.Std);
            base.SetSeq(seq);
        }

        /// <summary>摆出 node 的局面</summary>
        StoneBoard PlayTo(SgfNode node)
        {
            Board = new StoneBoard(node.Game.Root.Fen);
            node.EnumFromRoot.ForEach(Board.PlayNode);
            return Board;
        }

        protected override void RaiseInva(InvaOpt opt)
        {
            PlayTo(opt.NewNode);
            base.RaiseInva(opt);
        }

        public override SgfNode CreateNext(string sgf, ISeqMng sender不接收事件 = null)
        {
            SgfNode node = new SgfNode(Node, sgf);
            if (node.IsStd)
            {
                var std = node.Std;
                if (!Board.CanPlay(std.From, std.To))
                {
                    // The illegal node is deleted before the exception leaves.
                    node.Delete();
                    throw new SgfException("非法着手：" + sgf);
                }
                Board.PlayStandard创建方式(std);
            }
            else if (node.Fen != null)
                Board.SetFen(node.Fen);
            internalSet = true;
            // The sender is excluded only for this one RaiseNext call.
            Sender不接收事件 = sender不接收事件;
            Node = node;
            RaiseNext(true);
            Sender不接收事件 = null;
            internalSet = false;
            return node;
        }

        protected override void RaiseNext(bool isModified)
        {
            if (!internalSet) Board.PlayNode(Node);
            base.RaiseNext(isModified);
        }
    }
}
