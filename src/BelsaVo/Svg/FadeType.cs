/*
 * Names the two fade kinds: 透明渐显 and 透明渐隐.
 */
namespace BelsaVo.Svg
{
    public enum FadeType { 透明渐显, 透明渐隐 }
}
