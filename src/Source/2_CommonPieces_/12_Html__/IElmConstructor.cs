/*
 * Declares building from an element, untyped or typed; the typed form also exposes the built
 * element through IElm.
 */
namespace BelsaVo
{
    public interface IElmConstructor
    {
        void Construct(ElmBase elm);
    }

  
    /// <summary>
    /// 配置元素构建器
    /// </summary>
    public interface IElmConstructor<TElm> : IElm<TElm>
        where TElm : ElmBase<TElm>, new()
    {
        /// <summary>
        /// 构建配置接口元素。
        /// </summary>
        void Construct(TElm elm);
    }
}
