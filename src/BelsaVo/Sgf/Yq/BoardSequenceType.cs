/*
 * Three display choices; 使用边框指示 is zero and therefore the default.
 */
namespace BelsaVo.Sgf.Yq
{
    /// <summary>
    /// 棋子顺序显示方式
    /// </summary>
    public enum BoardSequenceType
    {
        使用边框指示,
        使用箭头指示,
        仅指示当前选择棋子,
    }
}
