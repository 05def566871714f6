/*
 * Exposes the typed ElmBase element held by the implementing object.
 */
namespace BelsaVo
{
    /// <summary>
    /// 元素接口
    /// </summary>
    public interface IElm<TElm> where TElm : ElmBase<TElm>, new()
    {
        TElm Elm { get; }
    }
}
