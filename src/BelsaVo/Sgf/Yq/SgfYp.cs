namespace BelsaVo.Sgf.Yq
{
    /// <summary>国际象棋的题目、局面序列。</summary>
    public class SgfYp : SgfGameP
    {
    }

    /// <summary>国际象棋的课件序列。</summary>
    public class SgfYc : SgfGame
    {
    }
}
