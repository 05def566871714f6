/*
 * Six move outcomes; 正常 is zero, the default for unset values.
 */
namespace BelsaVo.Sgf.Xq
{
    public enum MoveType
    {
        正常,
        六十步和棋,
        子力和棋,
        将军,
        无法走子获胜,
        将军获胜
    }
}
