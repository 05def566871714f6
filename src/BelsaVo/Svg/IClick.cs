/*
 * Click contract that extends IMouseOn with a single OnClick method.
 */
namespace BelsaVo.Svg
{
    public interface IClick:IMouseOn
    {
        void OnClick();
    }
}
