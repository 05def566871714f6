namespace BelsaVo
{
    /// <summary>
    /// 会说话的角色
    /// </summary>
    public interface ICharactor
    {
        /// <summary>
        /// Speak starts the character talking and Stop is the call that ends it.
        /// </summary>
        void Speak();
        void Stop();
    }
}
