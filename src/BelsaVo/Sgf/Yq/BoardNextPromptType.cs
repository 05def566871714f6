namespace BelsaVo.Sgf.Yq
{
    /// <summary>
    /// 下棋提示
    /// </summary>
    public enum BoardNextPromptType
    {
        /// <summary>
        /// 不提示 is 0, so an unset field of this type holds it.
        /// </summary>
        不提示,
        使用箭头提示,
    }
}
