/*
 * Five button states; Normal is zero, so new values start as Normal.
 */
namespace BelsaVo.Svg
{
    public enum BtnState
    {
        Normal,
        MouseOn,
        MouseDown,
        Disabled,
        Checked
    }
}
