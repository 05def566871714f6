/*
 * Contract that exposes a read-only SvgScreenPanel through the Panel property.
 */
namespace BelsaVo.Svg
{
    public interface ISvgScreenPanel
    {
        SvgScreenPanel Panel { get; }
    }
}
