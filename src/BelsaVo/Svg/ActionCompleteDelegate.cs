/*
 * Callback type that takes the JvgElm involved and a notify string, and returns nothing.
 */
namespace BelsaVo.Svg
{
    public delegate void ActionCompleteDelegate(JvgElm comp, string notify);
}
