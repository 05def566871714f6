/*
 * Seven socket states in declared order, with 已关闭 as zero and the default.
 */
namespace BelsaVo
{
    public enum SocketState
    {
        已关闭,
        已销毁,
        正在连接,
        已连接,
        正在登录,
        已登录,
        正在请求数据
    }
}
