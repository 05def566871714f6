namespace BelsaVo.Wf
{
    /// <summary>
    /// 不随窗体放大
    /// </summary>
    public interface INoEnlarge { }
}
