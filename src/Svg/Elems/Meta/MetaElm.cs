/*
 * Common base, deriving from JvgElm rather than VisElm, for animations, mouse handlers and
 * metadata.
 */
namespace BelsaVo.Wf.Svg
{
    /// <summary>
    /// 关数据元素
    /// </summary>
    public abstract class MetaElm : JvgElm
    {
        public MetaElm(Builder bb)
            : base(bb)
        {
        }
    }
}
