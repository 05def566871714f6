namespace BelsaVo
{
    /// <summary>
    /// 元素列表
    /// </summary>
    public interface IElmList { }
}
