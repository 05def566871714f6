namespace BelsaVo.Dortatix
{
    /// <summary>
    /// 编辑节点变更的操作记录
    /// </summary>
    public class InvaOpt
    {
        /// <summary>
        /// Node所有者
        /// </summary>
        public readonly SeqMng Mng;
        /// <summary>
        /// 是否修改
        /// </summary>
        public readonly bool IsModified;
        /// <summary>
        /// 替换之前的Node
        /// </summary>
        public readonly Node OldNode;
        /// <summary>
        /// 替换之后的Node
        /// </summary>
        public readonly Node NewNode;
        /// <summary>
        /// 是否转到了上一手
        /// </summary>
        public bool Is转到上一手 { get { return OldNode?.Prev == NewNode; } }
        /// <summary>
        /// 是否删除了末手
        /// </summary>
        public bool Is删除最后一手 { get { return OldNode != null && OldNode.Game == null && NewNode.Next == null; } }
        /// <summary>
        /// 编辑节点变更的操作记录
        /// </summary>
        /// <param name="mng"></param>
        /// <param name="isModified"></param>
        /// <param name="oldNode"></param>
        /// <param name="xinNode"></param>
        public InvaOpt(SeqMng mng, bool isModified, Node oldNode, Node xinNode)
        {
            // Both nodes are stored as given. Is转到上一手 tolerates a null OldNode, but Is删除最后一手 reads
            // NewNode.Next whenever OldNode is non-null and has no Game.
            Mng = mng;
            IsModified = isModified;
            OldNode = oldNode;
            NewNode = xinNode;
        }

        public override string ToString()
        {
            // A null node formats as empty text, so a record with no old node prints as
            // "Old=,New=...".
            return string.Format("Old={0},New={1}", OldNode, NewNode);
        }
    }
}
