namespace BelsaVo.Wf
{
    /// <summary>
    /// 拥有 RediMng 的控件
    /// </summary>
    public interface IRedi
    {
        /// <summary>
        /// Lets callers reach the control's RediMng without knowing its concrete type.
        /// </summary>
        RediMng Redi { get; }
    }
}
