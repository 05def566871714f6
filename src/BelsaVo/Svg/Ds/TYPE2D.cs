/*
 * Three TYPE2D kinds; Byte is zero and therefore the enum default.
 */
namespace BelsaVo.Svg.Ds
{
    public enum TYPE2D
    {
        Byte,
        AlphaNumeric,
        Numeric,
    }
}
