/*
 * Static checks on codes typed in by a user: exact-length strings of ASCII digits, and checksum
 * tests in which the code's fixed-width numeric groups must sum to a set remainder.
 */
using BelsaVo.Net;

namespace BelsaVo
{
    public class AuthenService
    {
        public static bool VerifyInputingActiveCode12(string activeCode)
        {
            if (activeCode == null || activeCode.Length != 12) return false;
            foreach (char c in activeCode)
            {
                if (c < '0' || c > '9') return false; // 只许半角数字（char.IsDigit 也认全角数字）
            }
            return true;
        }
        public static bool VerifyInputingActiveCode15(string activeCode)
        {
            if (activeCode == null || activeCode.Length != 15) return false;
            foreach (char c in activeCode)
            {
                if (c < '0' || c > '9') return false; // 只许半角数字（char.IsDigit 也认全角数字）
            }
            return true;
        }

        /// <summary>
        /// Splits the 20 characters into ten two-digit pairs and sums them, so pairs that sum to
        /// 199 pass because 199 % 100 is 99. A pair that does not parse fails the whole code.
        /// </summary>
        public static bool CheckCode20(string code)
        {
            if (code.Length != 20) return false;
            int sum = 0;
            for (int i = 0; i < 20; i += 2)
            {
                string part = code.Substring(i, 2);
                if (!(int.TryParse(part, out var value))) return false;
                else sum += value;
            }
            return sum % 100 == 99;
        }
        /// <summary>
        /// Uses the same scheme with five three-digit groups, whose sum modulo 1000 must be 456,
        /// e.g. groups summing to 1456.
        /// </summary>
        public static bool CheckCode15(string code)
        {
            if (code.Length != 15) return false;
            int sum = 0;
            for (int i = 0; i < 15; i += 3)
            {
                string part = code.Substring(i, 3);
                if (!(int.TryParse(part, out var value))) return false;
                else sum += value;
            }
            return sum % 1000 == 456;
        }
    }
}
