/*
 * Keeps a StoneBoard in step with the current node of a go game sequence and builds new nodes on
 * it. SetSeq rebuilds the board when the game changes and walks every branch once with
 * Init所有标准着手Prisoners. RaiseInva and RaiseNext replay or advance the board as Node changes.
 * CreateNext and CreateStd其他位置 check a move's legality on the board before keeping the node, and
 * the DoClick methods edit setup stones and marks on Node and then call DoInva. CreateStd其他位置 may
 * play at another position but puts the board back to Node's position before it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace BelsaVo.Sgf.Wq
{
    public class SeqMngW : SeqMng
    {
        /// <summary>
        /// Position for Node. Callers read it, and the overrides below keep it in step.
        /// </summary>
        public StoneBoard Board;
        /// <summary>
        /// Set only while CreateNext raises its event, so RaiseNext does not play a node whose
        /// stones CreateNext has already put on the board.
        /// </summary>
        private bool internalSet = false;

        public override void SetSeq(Seq seq)
        {
            SgfGame game = seq.Game;

            // Node is null before the first sequence, so the ?. makes that case a new game too. A
            // fresh board sized to the game is made and all its branches are walked once.
            if (game != Node?.Game)
            {
                Board = new StoneBoard(game.Size);
                Init所有标准着手Prisoners(Board, seq);
            }

            base.SetSeq(seq);
        }

        protected override void RaiseInva(InvaOpt opt)
        {
            Node = opt.NewNode;

            // When moving on to the next sequence the board is not reset, so the replay from root
            // goes on from what the board already holds.
            if (!opt.Is转到下一个序列)
                Board.InitBoard(Game.Size);

            // Replays every node from root to the new Node, so the board shows that position
            // before the event is raised.
            Node.EnumFromRoot.ForEach(Board.PlayNode);
            base.RaiseInva(opt);
        }

        private void Init所有标准着手Prisoners(StoneBoard Board, Seq seq)
        {
            // The holder is passed by ref through the recursion so every level plays on the same
            // board.
            BoardHolder wz;
            wz.Board = Board;
            Init所有标准着手Prisoners(seq.Root, ref wz);

            // The next sequence is walked on the same board, which the walk above leaves at the
            // position after this sequence's root node.
            if (seq.Next != null)
                Init所有标准着手Prisoners(wz.Board, seq.Next);
        }

        /// <summary>
        /// Depth-first walk. It plays node, takes a snapshot, and after each child's subtree copies
        /// the snapshot back so every sibling starts from this node's position. A leaf returns
        /// right after being played.
        /// </summary>
        static void Init所有标准着手Prisoners(SgfNode node, ref BoardHolder wz)
        {
            wz.Board.PlayNode创建方式(node);

            if (node.Nexts.Count == 0)
                return;

            StoneBoard b = new StoneBoard(wz.Board);

            foreach (SgfNode p in node.Nexts)
            {
                Init所有标准着手Prisoners(p, ref wz);
                b.CopyTo(wz.Board);
            }
        }

        public SgfNode CreateStd其他位置(SgfNode parent, XY xy)
        {
            // Board follows Node, so for any other parent it is first rebuilt from the root to
            // parent's position.
            if (parent != Node)
            {
                Board.InitBoard(Game.Size);
                parent.EnumFromRoot.ForEach(Board.PlayNode);
            }

            // The side to move at parent picks B or W; black at xy gives ";B[" plus xy plus "]".
            // The illegal case deletes this node before throwing.
            SgfNode result = new SgfNode(parent, parent.NextColor == ColorType.黑 ?
                string.Format(";B[{0}]", xy)
                : string.Format(";W[{0}]", xy));

            if (!Board.CanPlay(result.Std.Xy, (ST)result.Std.Color))
            {
                result.Delete();

                // Before throwing, the board is put back to Node's position, so the caller sees no
                // change.
                if (parent != Node)
                {
                    Board.InitBoard(Game.Size);
                    Node.EnumFromRoot.ForEach(Board.PlayNode);
                }

                throw new SgfException("非法着手：" + xy.ToString());
            }

            // The move is played with PlayStandard创建方式 on the parent's position, then the board
            // goes back to Node: by a full replay when parent differs, or by undoing this one move
            // when parent is Node. Node is not moved and no event is raised.
            Board.PlayStandard创建方式(result.Std);

            if (parent != Node)
            {
                Board.InitBoard(Game.Size);
                Node.EnumFromRoot.ForEach(Board.PlayNode);
            }
            else
            {
                Board.UndoMove(new Move(result.Std));
            }

            return result;
        }

        /// <summary>
        /// Same as CreateNext with a plain move for the side to move at Node.
        /// </summary>
        public SgfNode CreateNextStd(XY xy)
        {
            return CreateNext(Node.NextColor == ColorType.黑 ?
                string.Format(";B[{0}]", xy)
                : string.Format(";W[{0}]", xy));
        }

        /// <summary>
        /// Parses sgf as a child of Node and updates the board before making it Node. An illegal
        /// move deletes the node and throws, leaving Node and the board unchanged.
        /// </summary>
        public override SgfNode CreateNext(string sgf, ISeqMng sender不接收事件 = null)
        {
            SgfNode node = new SgfNode(Node, sgf);

            if (node.IsStd)
            {
                SgfStd std = node.Std;

                if (!Board.CanPlay(std.Xy, (ST)std.Color))
                {
                    node.Delete();
                    throw new SgfException("非法着手：" + std.Xy.ToString());
                }

                Board.PlayStandard创建方式(std);
            }
            else if (node.IsSetup)
            {
                // Setup nodes are applied directly. HA puts black stones on the handicap points
                // Ex.EnumHandicaps gives for the board size; any other setup key writes its St to
                // each listed coordinate.
                foreach (WqSetup setup in node.OfType<WqSetup>())
                {
                    if (setup.Key == "HA")
                    {
                        foreach (XY xy in Ex.EnumHandicaps(Game.Size, setup))
                            Board[xy] = ST.黑;
                    }
                    else
                    {
                        foreach (XY xy in setup.Coors)
                            Board[xy] = setup.St;
                    }
                }
            }

            // The flag and the sender stay set only around RaiseNext. The board already holds the
            // node, so the override must not play it again.
            internalSet = true;
            Sender不接收事件 = sender不接收事件;
            Node = node;
            RaiseNext(true);
            Sender不接收事件 = null;
            internalSet = false;

            return node;
        }

        protected override void RaiseNext(bool isModified)
        {
            // Outside CreateNext, moving to the next node plays that node here first.
            if (!internalSet)
                Board.PlayNode(Node);

            base.RaiseNext(isModified);
        }

        /// <summary>
        /// Toggles a setup stone at xy. After a move node, a new setup child is added. On a setup
        /// node, the node's own AB/AW/AE values are edited in place and DoInva is called on it.
        /// </summary>
        public void DoClick_Setup(XY xy, ST st)
        {
            ST toFlip = Board[xy];

            if (Node.IsStd)
            {
                if (toFlip.IsStone)
                {
                    CreateNext(string.Format(";AE[{0}]", xy));
                }
                else
                {
                    string key = st.IsWhite ? "AW" : "AB";
                    CreateNext(string.Format(";{0}[{1}]", key, xy));
                }
            }
            else
            {
                // SingleOrDefault: at most one setup property of the node may contain xy.
                WqSetup setup = Node.OfType<WqSetup>().SingleOrDefault(s => s.Contains(xy));

                if (toFlip.IsStone) // 棋盘上现在是有子的
                {
                    if (setup == null) // 之前没有为编辑而下，则增加一个同类型的标记
                    {
                        Node.AddProp("AE", xy);
                    }
                    else // 之前有为编辑而下，则删除之
                    {
                        // A stone on the board at xy cannot come from an AE entry here, so that
                        // case throws.
                        if (setup.Key == "AE") throw Gbl.Exception();
                        setup.Vals.Remove(xy.ToString());
                        if (setup.Vals.Count == 0) Node.Remove(setup);
                    }
                }
                else // 棋盘是空的
                {
                    if (setup != null) // 之前有为编辑而下，则删除之
                    {
                        if (setup.Key != "AE") throw Gbl.Exception();
                        setup.Vals.Remove(xy.ToString());
                        if (setup.Vals.Count == 0) Node.Remove(setup);
                    }

                    // The stone is added only when the parent position did not already have st at
                    // xy, so no redundant AB or AW is written.
                    if (Get之前的棋子(Node, xy) != st)
                        Node.AddProp(st.IsWhite ? "AW" : "AB", xy);
                }

                IsModified = true;
                DoInva(Node);
            }
        }

        /// <summary>
        /// Rebuilds the position before node on a fresh board by replaying from root to node.Prev.
        /// The root has no previous position and counts as empty.
        /// </summary>
        private static ST Get之前的棋子(SgfNode node, XY xy)
        {
            if (node.Prev == null) return ST.空;

            StoneBoard board = new StoneBoard(node.Game.Size);
            node.Prev.EnumFromRoot.ForEach(board.PlayNode创建方式);
            return board[xy];
        }

        /// <summary>
        /// Toggles mark key on every point Board.CreateStrn returns for xy0, editing only Node's
        /// own marks. Whether xy0 reports a non-RM mark decides the direction for all points:
        /// remove when it does, add when it does not.
        /// </summary>
        public void DoClick_Mark整个棋串(string key, XY xy0)
        {
            Strn strn = Board.CreateStrn(xy0);

            SgfMark s;
            bool 之前有标记 = Get之前的标记(Node, xy0, out s) != null && s?.Key != "RM";

            foreach (XY xy in strn)
            {
                // backup is what Get之前的标记 reports for xy. curMark is removed from Node below, so
                // it is a property of Node.
                string backup = Get之前的标记(Node, xy, out SgfMark curMark);

                // Removing: a non-RM mark is dropped from Node, points already under RM are left,
                // and a point with no Node mark gets RM when backup is set.
                if (之前有标记)
                {
                    if (curMark != null)
                    {
                        if (curMark.Key == "RM")
                        {
                            continue;
                        }
                        else
                        {
                            curMark.Remove(xy);
                            if (curMark.Vals.Count == 0) Node.Remove(curMark);
                        }
                    }
                    else
                    {
                        if (backup != null) Node.AddProp("RM", xy);
                    }
                }
                else
                {
                    // Adding: non-RM marks stay. An RM entry is dropped and key is added unless
                    // backup already equals key. A point with nothing gets key only when backup is
                    // null.
                    if (curMark != null)
                    {
                        if (curMark.Key != "RM")
                        {
                            continue;
                        }
                        else
                        {
                            curMark.Remove(xy);
                            if (curMark.Vals.Count == 0) Node.Remove(curMark);

                            if (backup != key) Node.AddProp(key, xy);
                        }
                    }
                    else
                    {
                        if (backup == null) Node.AddProp(key, xy);
                    }
                }
            }

            IsModified = true;
            DoInva(Node);
        }

        [StructLayout(LayoutKind.Auto)]
        private struct BoardHolder
        {
            public StoneBoard Board;
        }
    }
}
