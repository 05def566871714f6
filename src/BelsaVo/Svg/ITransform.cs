namespace BelsaVo.Svg
{
    /// <summary>
    /// 带 transform 属性的元素
    /// </summary>
    public interface ITransform { }
}
