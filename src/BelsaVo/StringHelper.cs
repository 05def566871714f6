
/*
 * Holds four string conversion extensions; each returns its argument unchanged, null included, so
 * calling them never alters text.
 */
namespace BelsaVo
{
    public static class StringHelper
    {
        public static string ToCht(this string chnText)
        {
            return chnText;
        }

        public static string ToChtWhenChtPlatform(this string chnText)
        {
            return chnText;
        }

        public static string ToChn(this string chtText)
        {
            return chtText;
        }

        public static string ToChnWhenChtPlatform(this string chnText)
        {
            return chnText;
        }
    }

}
