/*
 * Three node-change kinds, with Initialize as the zero default value.
 */
namespace BelsaVo.Sgf
{
    public enum NodeChangedType
    {
        Initialize,
        MoveNext,
        MovePrev
    }
}
