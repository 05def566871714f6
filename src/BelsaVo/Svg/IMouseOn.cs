namespace BelsaVo.Svg
{
    /// <summary>
    /// 鼠标可进入（光标查找目标时命中）
    /// </summary>
    public interface IMouseOn { }
}
