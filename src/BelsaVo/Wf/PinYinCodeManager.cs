/*
 * Maps characters to index letters. ASCII characters are upper-cased. Other characters are encoded
 * in GB2312, and their area-position number is looked up in a table of ascending bounds. Anything
 * unmatched comes back unchanged. The string overload joins the letters of the first len
 * characters.
 */
using System;
using System.Linq;
using System.Text;

namespace BelsaVo.Wf
{
    /// <summary>
    /// 汉字拼音首字母（按GB2312区位码）
    /// </summary>
    public static class PinYinCodeManager
    {
        static readonly int[] 区位码 = { 1601, 1637, 1833, 2078, 2274, 2302, 2433, 2594, 2787, 3106, 3212, 3472, 3635, 3722, 3730, 3858, 4027, 4086, 4390, 4558, 4684, 4925, 5249, 5590 };
        const string 首字母 = "ABCDEFGHJKLMNOPQRSTWXYZ";

        public static string IndexCode(char c)
        {
            if (c < 0x80) return char.ToUpper(c).ToString();
            try
            {
                var b = Encoding.GetEncoding("GB2312").GetBytes(c.ToString());
                if (b.Length == 2)
                {
                    // Example: the bytes 0xB0, 0xA1 give 16 × 100 + 1 = 1601, which falls in the
                    // first range [1601, 1637) and returns A.
                    int code = (b[0] - 0xA0) * 100 + (b[1] - 0xA0);
                    for (int i = 0; i < 首字母.Length; i++)
                        if (code >= 区位码[i] && code < 区位码[i + 1]) return 首字母[i].ToString();
                }
            }
            catch (ArgumentException) { }
            return c.ToString();
        }

        /// <summary>
        /// 前 len 个字的拼音首字母
        /// </summary>
        public static string IndexCode(string text, int len)
        {
            var rt = new StringBuilder();
            foreach (var c in text.Take(len)) rt.Append(IndexCode(c));
            return rt.ToString();
        }
    }
}
