/*
 * Six screen modes; 未指定 is zero, the value of any unset field.
 */
namespace BelsaVo.Svg
{
    public enum ScrnMode
    {
        未指定,
        窗口原始等比,
        窗口原始等比_Debug1160方式,
        窗口放大等比,
        窗口放大扩展,
        全屏放大扩展
    }
}
