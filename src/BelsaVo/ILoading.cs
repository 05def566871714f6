namespace BelsaVo
{
    /// <summary>
    /// 加载中（查询中）的提示层
    /// </summary>
    public interface ILoading : IQueryingLayer { }
}
