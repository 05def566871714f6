/*
 * Maps the child elements of a Csx root to typed element classes by name and exposes the Pf and Jk
 * attributes, the Layout child and named Sb children. Grid, Print and Excel all share PrintElm.
 */
namespace BelsaVo.Wf
{
    public class CsxElm : RootElm<CsxElm>
    {
        /// <summary>
        /// Children named Sb, Ts or Qr get their own element classes; Grid, Print and Excel all
        /// become PrintElm, and any other name falls back to the base builder.
        /// </summary>
        protected override PkElm BuildSub(SubBuilder bb)
        {
            switch (bb.Name)
            {
                case "Sb": return new SbElm(bb);
                case "Ts": return new TsElm(bb);
                case "Qr": return new QrElm(bb);
                case "Grid":
                case "Print":
                case "Excel": return new PrintElm(bb);
                default: return base.BuildSub(bb);
            }
        }

        public CsxElm(Builder bb) : base(bb) { }
        public string Pf => Attr("Pf");
        public string Jk => Attr("Jk");
        public LayoutElm Layout => ByType<LayoutElm>();
        /// <summary>
        /// Finds the SbElm child whose name matches; with several matches or none, the result is
        /// whatever ByName returns.
        /// </summary>
        public SbElm GetSb(string name) => ByName<SbElm>(name);
    }
}
