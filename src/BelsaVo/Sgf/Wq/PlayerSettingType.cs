/*
 * The nine values cover every pairing of player, computer and network.
 */
namespace BelsaVo.Sgf.Wq
{
    /// <summary>
    /// 对局双方的设置（黑方对白方）
    /// </summary>
    public enum PlayerSettingType
    {
        玩家对玩家,
        玩家对电脑,
        电脑对玩家,
        电脑对电脑,
        玩家对网络,
        网络对玩家,
        电脑对网络,
        网络对电脑,
        网络对网络
    }
}
