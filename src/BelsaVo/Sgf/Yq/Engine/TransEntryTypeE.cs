/*
 * Three entry kinds, Exact, Alpha and Beta, with Exact as the zero default.
 */
namespace BelsaVo.Sgf.Yq.Engine
{
    public enum TransEntryTypeE
    {
        Exact,
        Alpha,
        Beta,
    }
}
