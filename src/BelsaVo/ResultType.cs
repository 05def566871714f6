/*
 * Lists game results: unset, wins, midgame wins, timeouts, draw, forfeits and disconnections for
 * either side.
 */
namespace BelsaVo
{
    /// <summary>
    /// 用于判定棋的结果
    /// </summary>
    public enum ResultType
    {
        未设置,
        黑胜,
        黑中盘胜,
        白超时黑胜,
        白胜,
        白中盘胜,
        黑超时白胜,
        和棋,
        双方弃权,
        双方断线,
        黑断线白放弃,
        白断线黑放弃,
        白断线黑胜,
        黑断线白胜,
        黑弃权白胜,
        白弃权黑胜
    }
}
