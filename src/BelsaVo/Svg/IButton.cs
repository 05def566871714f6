/*
 * Button contract combining click and mouse-on handling with a settable BtnState.
 */
namespace BelsaVo.Svg
{
    public interface IButton:IClick, IMouseOn
    {
        BtnState BtnStatus { get; set; }
    }
}
