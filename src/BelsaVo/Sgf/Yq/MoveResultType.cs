/*
 * Seven move-result kinds; NoRepeat is zero, the value of an unset field.
 */
namespace BelsaVo.Sgf.Yq
{
    public enum MoveResultType
    {
        NoRepeat,
        ThreeFoldRepeat,
        FiftyRuleRepeat,
        TieNoMove,
        TieNoMatePossible,
        Check,
        Mate,
    }
}
