/*
 * Seven SqlState values in declared order; 已关闭 is zero and the default.
 */
namespace BelsaVo
{
    public enum SqlState
    {
        已关闭,
        已销毁,
        正在连接,
        就绪,
        正在初始化数据,
        正在装载数据,
        正在提交数据
    }
}
