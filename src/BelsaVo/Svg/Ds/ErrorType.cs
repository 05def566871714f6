/*
 * Four error types named L, M, Q and H; L is zero and the default.
 */
namespace BelsaVo.Svg.Ds
{
    public enum ErrorType
    {
        L,
        M,
        Q,
        H,
    }
}
