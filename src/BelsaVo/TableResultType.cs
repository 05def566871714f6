/*
 * Twelve TableResultType values; 未设置 is zero, the default when unset.
 */
namespace BelsaVo
{
    public enum TableResultType
    {
        未设置,
        左胜右负,
        左胜右弃,
        左胜右空,
        左负右胜,
        左弃右胜,
        左空右胜,
        和棋,
        左弃右弃,
        左弃右空,
        左空右弃,
        左负右负
    }
}
