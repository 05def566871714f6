/*
 * Contract for controls that expose a settable JvgElm Screen.
 */
namespace BelsaVo.Svg
{
    public interface ISvgControl
    {
        JvgElm Screen { get; set; }
    }
}
