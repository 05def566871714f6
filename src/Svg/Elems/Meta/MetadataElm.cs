/*
 * Holds metadata content in the tree and adds nothing beyond MetaElm.
 */
namespace BelsaVo.Wf.Svg
{
    public class MetadataElm : MetaElm
    {
        public MetadataElm(Builder bb)
            : base(bb)
        {
        }
    }
}
