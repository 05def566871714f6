/*
 * Keeps the current node of an SGF game and tells a list of ISeqMng receivers whenever it changes.
 * A jump to any node goes through RaiseInva, which calls OnInva on each receiver and then the Inva
 * event with an InvaOpt holding the old and new node; a single step forward goes through
 * RaiseNext, which calls OnNext and then the Next event. Sender不接收事件 is set only for the length of
 * one such call so the receiver that caused the change is skipped, then cleared. Create picks a
 * subclass by the game's kind, and SeqMngV adds new nodes as children of the current node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using BelsaVo.Wf;
using BelsaVo.Sgf.Wq;
using BelsaVo.Sgf.Xq;
using BelsaVo.Sgf.Yq;

namespace BelsaVo.Sgf
{
    /// <summary>局面变换时传递的参数</summary>
    public class InvaOpt
    {
        /// <summary>返回发出变换的序列管理器</summary>
        public SeqMng Mng { get; private set; }

        /// <summary>返回变换前的节点</summary>
        public SgfNode OldNode { get; private set; }

        /// <summary>返回新节点，当前手数的节点</summary>
        public SgfNode NewNode;

        /// <summary>判断是否转到上一手</summary>
        public bool Is转到上一手 { get { return OldNode?.Prev == NewNode; } }

        /// <summary>判断是否删除了最后一手</summary>
        public bool Is删除最后一手 { get { return OldNode != null && OldNode.Seq == null && NewNode.Next == null; } }

        /// <summary>判断转到下一个序列，NewNode必然是上一个序列的Next</summary>
        public bool Is转到下一个序列 { get { return OldNode?.Seq?.Next == NewNode.Seq; } }

        /// <summary>判断转到第一个序列，自身序列为游戏序列，且当前节点显示到新序列的首手</summary>
        public bool Is转到第一个序列 { get { return OldNode?.Seq != NewNode.Seq && NewNode.Seq.IsGame && NewNode == NewNode.Seq.Begin; } }

        /// <summary>
        /// NewNode is a public field filled by an object initializer after construction, so the
        /// flags are only meaningful once it is set.
        /// </summary>
        public InvaOpt(SeqMng mng, SgfNode oldNode)
        {
            Mng = mng;
            OldNode = oldNode;
        }

        public override string ToString() { return string.Format("Old={0},New={1}", OldNode, NewNode); }
    }

    /// <summary>序列管理器</summary>
    /// <remarks>所有的ISeqMng都通过SeqMng来共享内存数据。
    /// SeqManager核心的操作只有两个，一是转到任意节点DoInva(node)，二是下一个节点GotoNext(next)。
    /// 访问Node来获得当前节点，访问Seq来获得Node所属的序列，访问Game来获得所属的游戏。</remarks>
    [DebuggerDisplay("{ToString()}")]
    public abstract class SeqMng : List<ISeqMng>
    {
        #region 当前棋局

        /// <summary>当前节点</summary>
        public SgfNode Node { get; protected set; }

        /// <summary>返回当前节点所属的序列，它可能是“游戏序列 WqMethod”，也可能是“变化图WqVariation”</summary>
        public Seq Seq { get { return Node.Seq; } }

        /// <summary>返回当前节点所属的游戏序列</summary>
        public SgfGame Game { get { return Node.Game; } }

        /// <summary>
        /// 创建一个序列管理器。
        /// 根据游戏的项目创建对应的序列管理器。
        /// </summary>
        public static SeqMng Create(SgfGame game)
        {
            // Tested in this order; a game matching none of the three kinds gets the plain
            // SeqMngV.
            if (game.Is围棋内容) return new SeqMngW();
            else if (game.Is中象内容) return new SeqMngX();
            else if (game.Is国象内容) return new SeqMngY();
            else return new SeqMngV();
        }
        #endregion

        #region 局面变换

        /// <summary>当前棋局视图发生的变化时触发的事件</summary>
        public event Action<InvaOpt> Inva;

        /// <summary>转到下一节点时触发的事件</summary>
        public event Action<SgfNode> Next;

        #endregion

        #region 操作方法

        private bool isModified;

        /// <summary>判断是否有修改</summary>
        public bool IsModified { get { return isModified; } set { if (isModified != value) { isModified = value; ModifyChanged?.Invoke(isModified); } } }
        /// <summary>
        /// Raised only when IsModified actually changes, with the new value.
        /// </summary>
        public event Action<bool> ModifyChanged;

        public void Add(ISeqMng act)
        {
            // This hides List.Add, so an add made through a List<ISeqMng> reference skips the
            // set-up below.
            Gbl.Assert(act != null);

            base.Add(act);

            // A receiver added once a node exists is brought up to date at once, with OnInit and
            // then OnInva with OldNode null; one added earlier waits for SetSeq.
            if (Node != null)
            {
                act.OnInit(this);
                act.OnInva(new InvaOpt(this, null) { NewNode = Node });
            }
        }

        /// <summary>改变【棋局】</summary>
        public virtual void SetSeq(Seq seq)
        {
            // seq.Begin must already be placed by 定位开始节点, because RaiseInva asserts the new node
            // is not null.
            var opt = new InvaOpt(this, Node) { NewNode = seq.Begin };

            //换了个完全不同的棋局
            var hasCall = Node?.Game != seq.Game;
            // Set before RaiseInit so that OnInit on each receiver already sees the new node.
            Node = opt.NewNode;
            if (hasCall)
                RaiseInit();
            RaiseInva(opt);
        }

        protected virtual void RaiseInit()
        {
            foreach (var rec in this) rec.OnInit(this);      //通知子类改变初始化，传入本对象
        }

        /// <summary>
        /// 重新设置【节点】。
        /// 子类实现时，应先设置Node再调用Raise*方法。
        /// 这样子类事件的侦听方法中可以正确使用Seq.Node。
        /// </summary>
        protected virtual void RaiseInva(InvaOpt opt)
        {
            Gbl.Assert(opt.NewNode != null);
            // Node is set before any receiver runs, so handlers that read Mng.Node see the new
            // node.
            Node = opt.NewNode;
            foreach (var rec in this)
                if (!object.ReferenceEquals(rec, Sender不接收事件))
                    rec.OnInva(opt);                                                   //通知子类 局面变换，传入所有必要的信息
            // External listeners run after all receivers have handled the change.
            Inva?.Invoke(opt);
        }

        /// <summary>通知所有接收者转到了下一个节点</summary>
        protected virtual void RaiseNext(bool isModified)
        {
            // Only ever sets the flag; passing false never clears it.
            if (isModified) IsModified = true;
            foreach (var rec in this)
                if (rec != Sender不接收事件)
                    rec.OnNext(Node);

            Next?.Invoke(Node);
        }
        #endregion

        #region 程序最基础操作方法
        /// <summary>手动设置【节点】。</summary>
        public void DoInva(SgfNode newNode, ISeqMng sender不接收事件 = null)
        {
            this.Sender不接收事件 = sender不接收事件;
            RaiseInva(new InvaOpt(this, Node) { NewNode = newNode });
            this.Sender不接收事件 = null;
        }

        /// <summary>智能导航到【节点】。</summary>
        public void Goto(SgfNode node)
        {
            // Does nothing when the target is already the current node, so no event fires.
            if (Node == node) return;

            // EnumFromRoot is the path from the root to the target; SkipWhile drops it up to the
            // current node, so the rest starts with Node only when Node lies on that path.
            var nodes = node.EnumFromRoot.SkipWhile(n => n != Node);
            // Example: current node at depth 3 and target at depth 7 on its branch gives 5 nodes,
            // so 4 GotoNext steps replay the moves; a node off the path, or a path of 10 or more,
            // falls back to one DoInva jump.
            if (nodes.FirstOrDefault() == Node && nodes.Count() < 10)
            {
                foreach (var nd in nodes.Skip(1))          //连续调用GotoNext
                    GotoNext(nd);
            }
            else
                DoInva(node);
        }

        /// <summary>GotoNext播放控制</summary>
        public virtual void GotoNext(SgfNode next = null, ISeqMng sender不接收事件 = null)
        {
            if (next == null) next = Node.Next;
            // A null next means Node.Next; a node that is not a child of the current one throws.
            if (!Node.Nexts.Contains(next)) throw Gbl.Exception();        //没有这个Next，很可能逻辑不对或创建了不该存在的【变化图】

            this.Sender不接收事件 = sender不接收事件;
            Node = next;
            RaiseNext(false);
            this.Sender不接收事件 = null;
        }

        /// <summary>鼠标滚动而做的上／下节点游走</summary>
        public virtual void DoMouseWheel(int delta)
        {
            // Integer division drops partial multiples of 120: 119 does nothing, -240 steps
            // forward twice and 360 steps back three times.
            delta /= 120;

            if (delta == 0) return;

            if (delta < 0)
            {
                // Forward steps stop early at the last node.
                while (Node.HasNext && delta < 0)
                {
                    GotoNext(null);
                    delta++;
                }
            }
            else if (Node.Prev != null)
            {
                var node = Node.Prev;

                while (true)
                {
                    // The first Prev is already taken, so delta 3 moves node back twice more
                    // before DoInva; reaching the first node ends the walk sooner.
                    if (--delta == 0 || node.Prev == null)
                    {
                        DoInva(node);
                        break;
                    }
                    else
                        node = node.Prev;
                }
            }
        }
        #endregion

        #region 操作棋局/棋子/节点(核心)

        /// <summary>新建节点</summary>
        public abstract SgfNode CreateNext(string sgf, ISeqMng sender不接收事件 = null);

        /// <summary>添加或去除当前节点的某个标记符</summary>
        public void DoClick_Mark(string key, XY xy)
        {
            // Toggling at xy: a non-RM mark here is removed, dropping its property when empty; an
            // RM here is removed and the key added unless the inherited mark is the same key; with
            // nothing here, the key is added if none is inherited, otherwise RM cancels the
            // inherited mark.
            SgfMark currMark;
            var mark = Get之前的标记(Node, xy, out currMark);
            if (currMark != null)
            {
                currMark.Remove(xy);
                if (currMark.Vals.Count == 0) Node.Remove(currMark);
                if (currMark.Key == "RM" && mark != key) Node.AddProp(key, xy);
            }
            else if (mark == null) Node.AddProp(key, xy);
            else Node.AddProp("RM", xy);
            // DoInva on the same node makes every receiver redraw the changed marks.
            IsModified = true;
            DoInva(Node);
        }

        public void DoClick_LB(XY xy, string label)
        {
            SgfMark currMark;
            var mark = Get之前的标记(Node, xy, out currMark);
            if (currMark != null)
            {
                currMark.Remove(xy);
                if (currMark.Vals.Count == 0) Node.Remove(currMark);
                // Unlike DoClick_Mark, removing an RM here always adds the label, whatever was
                // inherited.
                if (currMark.Key == "RM") Node.AddProp("LB", xy + ":" + label);
            }
            else if (mark == null) Node.AddProp("LB", xy + ":" + label);
            else Node.AddProp("RM", xy);
            IsModified = true;
            DoInva(Node);
        }

        /// <summary>由点击设置标记的方法使用：返回点击的位置上是否有之前的标记（RM,TR,SL,LB）</summary>
        /// <remarks>找xy上之前的标记。如果node4有一个标记，则node5中也隐含该标记（除非node5中对xy有标记）。
        /// 函数参数中，在node5中对xy的标记结果放到currMark中，在node4及之前的标记放到返回值中</remarks>
        protected static string Get之前的标记(SgfNode node, XY xy, out SgfMark currMark)
        {
            // SingleOrDefault throws if two marks on this node cover xy.
            currMark = node.OfType<SgfMark>().SingleOrDefault(m => m.Contains(xy));
            // An RM on this node does not count as an earlier mark, so the search goes on to
            // earlier nodes.
            if (currMark != null && currMark.Key != "RM") return currMark.Key;

            while (true)
            {
                // Looks back only while each node keeps earlier marks; the first earlier node
                // marking xy decides, and an RM there means no mark.
                if (!node.IsKeepMark) return null;
                node = node.Prev;
                if (node == null) return null;
                var currMark2 = node.OfType<SgfMark>().SingleOrDefault(m => m.Contains(xy));
                if (currMark2 != null) return currMark2.Key == "RM" ? null : currMark2.Key;
            }
        }
        #endregion

        public override string ToString() { return string.Format("当前Node:{0}", Node); }

        /// <summary>
        /// Holds the receiver to skip only during a single Raise call; null means all receivers are
        /// told.
        /// </summary>
        protected ISeqMng Sender不接收事件 = null;
    }

    /// <summary>序列管理器</summary>
    /// <remarks>最基本的序列管理器，作为孩子功能的菜单、演示动画等基础</remarks>
    public class SeqMngV : SeqMng
    {
        public override SgfNode CreateNext(string sgf, ISeqMng sender不接收事件 = null)
        {
            // The new node is a child of the current one; RaiseNext(true) also sets IsModified.
            var rec = new SgfNode(Node, sgf);
            this.Sender不接收事件 = sender不接收事件;
            Node = rec;
            RaiseNext(true);
            this.Sender不接收事件 = null;
            return rec;
        }
    }
}
