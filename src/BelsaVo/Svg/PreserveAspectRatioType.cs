/*
 * Three aspect-ratio modes; xMidYMid is zero and thus the default.
 */
namespace BelsaVo.Svg
{
    public enum PreserveAspectRatioType
    {
        xMidYMid,
        none,
        xMinYMin
    }
}
