/*
 * Side colors with English and Chinese aliases; Both (3) equals Black | White as bits.
 */
namespace BelsaVo
{
    /// <summary>
    /// 棋子颜色（执子方）。黑=1，白=2，中象的红方与白同值（Opp = 3 - 值）。
    /// </summary>
    public enum ColorType
    {
        无 = 0, None = 0,
        黑 = 1, Black = 1,
        白 = 2, White = 2, 红 = 2,
        Both = 3
    }
}
