/*
 * Six save formats; JPG is zero, so UNSPECIFIED is not the enum default.
 */
namespace BelsaVo.Svg.Ds
{
    public enum SaveTypes
    {
        JPG,
        BMP,
        PNG,
        GIF,
        TIFF,
        UNSPECIFIED,
    }
}
