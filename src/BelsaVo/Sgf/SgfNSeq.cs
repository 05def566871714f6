/*
 * Represents a solution-order property whose content is a Seq rather than text; it can only be
 * built through this constructor, since SgfProp.Create rejects NSEQ and both setters throw.
 */
namespace BelsaVo.Sgf {
    /// <summary>包含解法顺序</summary>
    public class SgfNSeq : SgfProp, IParaProp {
        public Seq Seq { get; private set; }

        /// <summary>
        /// 构造当前 Sgf 属性
        /// </summary>
        public SgfNSeq(SgfNode node, Seq seq) {
            // Node is set before the Seq default because new Seq reads Node.Game.
            Node = node;

            Key = "NSEQ";

            Node.Add(this);

            Seq = seq ?? new Seq(Node.Game);
        }

        // 结果应当用参数化格式存储
        public void AdjustByPara(SgfParas paras) { } // Seq 已由 SgfParser.CreateNSeq 按参数读入，Val 不存参数名
        public string GetSgfText(SgfParas paras) {
            // Reserves a key with a placeholder, then overwrites that entry with the sequence's
            // SGF, so only the key appears inline.
            var nuId = paras.AddSgf("Temp");
            paras[nuId] = SgfMaker.FromSeq(Seq, paras);
            return "NSEQ[" + nuId + "]";
        }

        public override string Val {
            get { return base.Val; }
            protected internal set { throw Gbl.Exception(); }
        }
        public override string SgfText {
            get { return "NSEQ[$?]"; }
            set { throw Gbl.Exception(); }
        }
    }// class SgfNSeq
}
