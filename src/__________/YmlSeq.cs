/*
 * Holds move sequences stored as properties of a node. VarList keeps variations, each a VarRoot
 * that heads a chain of nodes linked through Next, and converts between that structure and nested
 * Line text. NextSeq is itself the head of such a chain and takes its Game from the node that owns
 * it. VarList needs its Node set before Line is assigned, since each variation is started through
 * Node.AddVar.
 */
using System.Collections.Generic;

namespace BelsaVo.Dortatix
{
    /// <summary>
    /// 变招 实验
    /// </summary>
    public class VarList : List<VarRoot>, IProp, IMultilineText
    {
        public string Notes;

        #region IProp 成员
        public Node Node { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// 变招
        /// </summary>
        public Line Line
        {
            get
            {
                // An empty list is written as the key followed by ": null" and the notes, with no
                // children; otherwise each variation becomes a "-" line whose children are its
                // chain's node lines in Next order.
                var lin = (Line)(Count == 0 ? Key + ":" + " null" + Notes : Key + ":" + Notes);
                lin.Prop = this;

                if (Count == 0) return lin;

                foreach (var lst in this)
                {
                    var node = (Line)"-";
                    lin.Add(node);

                    for (var ln = lst as Node; ln != null; ln = ln.Next) node.Add(ln.Line);
                }
                return lin;
            }
            set
            {
                Key = value.Key;
                Notes = value.Notes;
                Clear();
                foreach (var l in value)
                {
                    Node node = null;
                    foreach (var lin in l)
                    {
                        // The first line of each "-" group starts a variation through Node.AddVar;
                        // every later line extends that chain with CreateNext.
                        if (node == null) node = Node.AddVar(lin);
                        else
                        {
                            node = node.CreateNext();
                            node.Line = lin;
                        }
                    }
                }
            }
        }
        #endregion

        public void CheckValid()
        {
            // Only each variation's head node is checked here, through its own CheckValid.
            foreach (Node node in this)
            {
                node.CheckValid();
            }
        }

        public override string ToString()
        {
            return string.Format("VarList({0})", Count);
        }

        string IMultilineText.MultilineText
        {
            get { return Line.YmlLines.JoinCR(); }
        }
    }

    /// <summary>
    /// 作谱逻辑性的下一手
    /// </summary>
    public class NextSeq : SeqRoot, IProp, IMultilineText
    {
        private Node node;
        public string Notes;

        #region IProp 成员
        public new Node Node
        {
            get { return node; }
            set
            {
                // The value must not be null, because its Game is read at once so that this
                // sequence shares the owner's game.
                node = value;
                Game = node.Game;
            }
        }

        public string Key { get; set; }

        /// <summary>
        /// NextSeq
        /// </summary>
        public Line Line
        {
            get
            {
                var lin = (Line)("NextSeq:" + Notes);
                lin.Prop = this;
                // Walks from this node along Next, so the whole chain that starts here is written
                // under the NextSeq header.
                for (var node = this as Node; node != null; node = node.Next)
                    lin.Add(node.Line);
                return lin;
            }
            set
            {
                Key = value.Key;
                Notes = value.Notes;

                Node nd = null;
                foreach (var lin in value)
                {
                    // The first child line fills this node itself, and each later one appends a
                    // new node after the previous one.
                    if (nd == null) nd = this;
                    else nd = nd.CreateNext();
                    nd.Line = lin;
                }
            }
        }
        void IProp.CheckValid()
        {
            // The first property of this node must be GM; an empty node, or one whose first key is
            // anything else, throws.
            if (((Node)this).Count == 0 || ((Node)this)[0].Key != "GM") throw new YmlException("NextSeq未定义GM属性！");
        }
        #endregion

        public override string ToString()
        {
            return string.Format("NextSeq: {0}", Type);
        }

        string IMultilineText.MultilineText
        {
            get { return Line.YmlLines.JoinCR(); }
        }
    }
}
