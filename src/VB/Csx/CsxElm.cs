using System;

namespace BelsaVo
{
    /// <summary>
    /// <para> 存储 Csx 纯代码画面或 Csb 由标记控件组成的区域画面的数据结构。</para>
    /// <para> 
    /// <para> Csx 文件内容如下所示：</para>
    /// <para> rec:obj1</para>
    /// <para> type = Double.Text</para>
    /// <para> save = pic1.jpg</para>
    /// <para>  </para>
    /// <para> obj2</para>
    /// <para> type = Pv</para>
    /// <para> name = 冲头位置</para>
    /// <para> angle = 90</para>
    /// <para> ng = 2.3</para>
    /// <para> devaite = 4.2</para>
    /// <para>  </para>
    /// <para> set:1</para>
    /// <para> control = TestingWith170127</para>
    /// </para>
    /// </summary>
    public class CsxElm : RootElm<CsxElm>
    {
        protected override PkElm BuildSub(string name)
        {
            // Unknown names fall through to the base builder.
            switch (name)
            {
                case "Layout": return new LayoutElm();
                case "Sb": return new SbElm();
                case "Msg": return new MsgElm();
                // The three names share one element type.
                case "Grid": case "Print": case "Excel": return new PrintElm();
                // "Qr" nests a whole CsxElm as a child.
                case "Qr": return new CsxElm();
            }
            return base.BuildSub(name);
        }


        /// <summary>自由区域的 Layout 信息。</summary>
        public LayoutElm Layout { get { return this.ByType<LayoutElm>(); } }

        /// <summary>指定元素名称的色标集。</summary>
        public SbElm GetSb(string name) { return this.ByName<SbElm>(name); }
    }
}
