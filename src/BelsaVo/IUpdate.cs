namespace BelsaVo
{
    /// <summary>
    /// 每帧更新
    /// </summary>
    public interface IUpdate
    {
        /// <summary>
        /// Called once per frame, with elapse being the time since the previous call.
        /// </summary>
        void OnUpdate(float elapse);
    }
}
