/*
 * Exposes print settings stored as attributes of the print XML node. These cover the Fields child,
 * parsed margins, landscape orientation, font auto-fit (on by default), a line spacing factor
 * (default 1) and the number of columns hiding repeated values. HasSummary is true when any field
 * is marked Is合计.
 */
using System.Drawing.Printing;
using System.Linq;

namespace BelsaVo.Wf
{
    public class PrintElm : RootElm<PrintElm>
    {
        public PkElm Fields { get { return this["Fields"]; } }
        public Margins Margins { get { return Parser.ToMargins(Attr("Margins")); } }

        public bool Is横向 { get { return Bool("Is横向"); } }

        public bool 允许根据页宽自动调整正文字体 { get { return BoolDefTrue("允许根据页宽自动调整正文字体"); } }

        public float 行距因子 { get { return Float("行距因子", 1); } set { SetFloat("行距因子", value); } }

        /// <summary>
        /// 每个字段连续相同多少行，则后面几行的值不显示
        /// </summary>
        public int 隐藏相同值列数 { get { return Int("隐藏相同值列数"); } }

        public bool HasSummary
        {
            get { return Fields != null && Fields.Children.Any(f => f.Bool("Is合计")); }
        }
        public PrintElm(PkElm.Builder bb) : base(bb) { }
    }
}
