/*
 * String helpers. Str pairs a value with a separator so text can be joined step by step or turned
 * into a bracketed parameter list. Its static members parse a bracketed prefix, format with null
 * passing through, trim a special character and encode to and from Base64. StrEx adds extension
 * methods for cutting substrings, measuring display width, replacing placeholders and making a
 * short hash code. Str converts implicitly to and from string, so StrEx.JoinBracket wraps a
 * string, changes the Str and returns its Val. Many helpers return null to mean "nothing", which
 * fits the null-tolerant joins.
 */
using System;
using System.Linq;
using System.Text;
namespace BelsaVo
{
    public class Str
    {
        public static string 手谈教学公众号
        {
            get { return "account1@mail.example"; }
        }
        public static string 手谈棋艺公众号
        {
            get { return "account2@mail.example"; }
        }
        public static string 围棋宝典公众号
        {
            get { return "account3@mail.example"; }
        }
        public static string 围棋十略公众号
        {
            get { return "account4@mail.example"; }
        }
        public static string 熊猫九段公众号
        {
            get { return "account5@mail.example"; }
        }
        public static string 手谈赛场公众号
        {
            get { return "account6@mail.example"; }
        }

        /// <summary>
        /// Only the first character is tested, so an empty string throws IndexOutOfRangeException.
        /// </summary>
        public static bool IsXml文本(string resText)
        {
            return resText[0].In('<', '&');
        }
        public static bool IsSgf文本(string resText)
        {
            return resText[0] == '(';
        }
        public static bool IsNullOrWhiteSpace(string txt)
        {
            return string.IsNullOrEmpty(txt?.Trim());
        }
        /// <summary>
        /// For "[ab]rest" the closing bracket is at index 3, so "ab" is returned and msg becomes
        /// "rest". A ']' after index 6 limits the prefix to five characters. When null is returned,
        /// msg is left unchanged.
        /// </summary>
        public static string Get方括号前缀(ref string msg)
        {
            if (string.IsNullOrEmpty(msg) || msg[0] != '[')
                return null;
            int pos = msg.IndexOf(']');
            if (pos < 0 || pos > 6)
                return null;
            var rs = msg.Substring(1, pos - 1);
            msg = msg.Substring(pos + 1);
            return rs;
        }
        public static string Format(string format, string val)
        {
            return val == null ? null : string.Format(format, val);
        }
        /// <summary>
        /// Zero counts as "no value" and gives null, in the same way that a null string does in the
        /// overload above.
        /// </summary>
        public static string Format(string format, int val)
        {
            return val == 0 ? null : string.Format(format, val);
        }
        public static string Bracket(params string[] pars)
        {
            var txt = pars?.Join();
            // When Join yields null, Bracket returns null rather than "()".
            return txt == null ? null : Format("({0})", txt);
        }
        public static string Joins(params string[] list)
        {
            return list.Join();
        }
        public static string JoinsCR(params string[] list)
        {
            return list.JoinCR();
        }
        public static string JoinsWith(string seperator, params string[] list) => list.JoinCore(s => s, seperator);
        public Str(string seperator = ",")
        {
            Seperator = seperator;
        }
        public string Seperator;
        public string Val;
        public static implicit operator string(Str str)
        {
            return str.Val;
        }
        public static implicit operator Str(string txt)
        {
            return new Str() { Val = txt };
        }
        public bool IsEmpty { get { return string.IsNullOrEmpty(Val); } }
        /// <summary>
        /// Empty input is skipped. The first value is stored without a leading separator, so
        /// joining "a" and then "b" with "," gives "a,b".
        /// </summary>
        public Str Join(string txt)
        {
            if (!string.IsNullOrEmpty(txt))
                Val = IsEmpty ? txt : Val + Seperator + txt;
            return this;
        }
        /// <summary>
        /// When Val already ends with ")", the new parameters are merged into the list after the
        /// first '('. For Val "f(a)" and "b", pos is 1 and the old list is "a", so Val becomes
        /// "f(a,b)". Otherwise the list is appended as "(b)". A null Val becomes just "(b)".
        /// </summary>
        public Str JoinBracket(params string[] pars)
        {
            if (pars == null) return this;
            string se = Joins(pars);
            if (se == null)
                return this;
            if (Val == null || !Val.EndsWith(")"))
            {
                Val += "(" + se + ")";
                return this;
            }
            int pos = Val.IndexOf('(');
            if (pos < 0)
            {
                Val += "(" + se + ")";
                return this;
            }
            var oldParList = Val.Substring(pos + 1, Val.Length - pos - 2);
            var newParList = oldParList + "," + se;
            Val = Val.Left(pos) + "(" + newParList + ")";
            return this;
        }
        public int GetWidth()
        {
            return Val == null ? 0 : Val.GetWidth();
        }
        public string Fmt(string fmt) => Val.Fmt(fmt);

        public static string Trim(string val)
        {
            val = val.Trim();

            while (val.StartsWith("\uE667"))
                val = val.Substring(1).TrimStart();

            while (val.EndsWith("\uE667"))
                val = val.Left(val.Length - 1).TrimEnd();

            return val;
        }
        public static string Trim姓名(string val)
        {
            return val.Replace(" ", "").Replace("\uE667", "");
        }
        public static string ToUrlString(string val)
        {
            // Only '+' is escaped. The Base64 characters '/' and '=' are left as they are.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(val)).Replace("+", "%2B");
        }
        public static string FromUrlString(string val)
        {
            if (val == null)
                return null;
            // Spaces are first turned into %2B and then every %2B into '+'. This recovers a '+'
            // whether it arrived escaped or as a space.
            val = val.Replace(" ", "%2B");
            val = val.Replace("%2B", "+");
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(val));
            }
			catch(Exception ex)
			{
                // Bad Base64 is reported through Gbl.Error and gives null. FromBase64 below lets
                // the exception escape instead.
                Gbl.Error(ex);
                return null;
            }
        }
        public static string ToBase64(string val)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(val));
        }
        public static string FromBase64(string val)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(val));
        }
        public override string ToString()
        {
            return Val;
        }
    }
    public static class StrEx
    {
        /// <summary>
        /// 替换文本中的系统参数：{ProductKey}、{ProductName}、{ProductVersion}等 Def 的属性
        /// </summary>
        public static string 替换系统参数(string txt)
        {
            if (txt == null) return null;
            foreach (var p in typeof(Def).GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
                if (p.PropertyType == typeof(string) && txt.Contains("{" + p.Name + "}"))
                    txt = txt.Replace("{" + p.Name + "}", (string)p.GetValue(null));
            return txt;
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public static string Left(this string txt, int len)
        {
            // If len is at least the length, the whole string is returned. Null gives null.
            return txt != null && txt.Length > len ? txt.Substring(0, len) : txt;
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public static string LeftMinus(this string txt, int minusCount = -1)
        {
            Gbl.Assert(minusCount <= 0);
            // minusCount must be zero or negative: "abc" with the default -1 gives "ab".
            return txt == null ? txt : txt.Substring(0, txt.Length + minusCount);
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public static string LeftIndex(this string txt, params char[] c)
        {
            int pos = txt.IndexOfAny(c);
            // LeftIndex returns the whole string when no character matches, while LeftPart returns
            // null. Both cut before the first match.
            return pos < 0 ? txt : txt.Substring(0, pos);
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public static string LeftPart(this string txt, params char[] c)
        {
            int pos = txt.IndexOfAny(c);
            return pos < 0 ? null : txt.Substring(0, pos);
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public static string Right(this string txt, int len)
        {
            return txt != null && txt.Length > len ? txt.Substring(txt.Length - len) : txt;
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public static string RightIndex(this string txt, char c)
        {
            int pos = txt.LastIndexOf(c);
            // This cuts after the last occurrence: "a.b.c" gives "c". If there is none, RightIndex
            // returns the whole string and RightPart returns null.
            return pos < 0 ? txt : txt.Substring(pos + 1);
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public static string RightPart(this string txt, char c)
        {
            int pos = txt.LastIndexOf(c);
            return pos < 0 ? null : txt.Substring(pos + 1);
        }
        public static string JoinBracket(this string txt, params string[] vals)
        {
            var se = (Str)txt;
            se.JoinBracket(vals);
            return se;
        }
        /// <summary>
        /// Either side may be null, and then the other is returned. An empty string is still
        /// joined, unlike Str.Join.
        /// </summary>
        public static string Joins(this string txt, string val, string seperator = ",") => txt == null ? val : val == null ? txt : txt + seperator + val;

        [System.Diagnostics.DebuggerNonUserCode]
        public static string LeftWith省略号(this string txt, int len)
        {
            // The result stays len characters long: "abcdefgh" with len 6 gives "abc...".
            return (txt != null && txt.Length > len) ? txt.Substring(0, len - 3) + "..." : txt;
        }
        /// <summary>显示宽度，考虑了汉字的宽度</summary>
        public static int GetWidth(this string txt)
        {
            int width = 0;
            foreach (char c in txt)
            {
                // Characters that Gbl.Is两倍宽度字符 accepts count as two columns. A tab moves to the
                // next multiple of four: at width 5 it adds 3, and at width 4 it adds 4.
                if (Gbl.Is两倍宽度字符(c))
                    width += 2;
                else if (c == '\t')
                    width += 4 - width % 4;
                else
                    width++;
            }
            return width;
        }
        public static bool ContainsCR(this string txt)
        {
            return txt.IndexOfAny(new char[] { '\r', '\n' }) >= 0;
        }

        /// <summary>
        /// The roles are swapped compared with string.Format: txt is the argument and format is the
        /// template, so "5".Format("[{0}]") gives "[5]".
        /// </summary>
        public static string Format(this string txt, string format) => string.Format(format, txt);

        public static string R8Z(this string txt)
        {
            // 777600000 is 60 to the fifth power. The uint cast makes a negative hash
            // non-negative, and the remainder fits exactly into five base-60 digits. For a hash of
            // 3661, h6 and h5 are 0, h4 is 1, and the remainder 61 gives h3 = 1 and h2 = 1.
            int hash = (int)((uint)txt.Hash() % 777600000u);
            int h6 = hash / (60 * 60 * 60 * 60);
            hash %= (60 * 60 * 60 * 60);
            int h5 = hash / (60 * 60 * 60);
            hash %= (60 * 60 * 60);
            int h4 = hash / (60 * 60);
            hash %= (60 * 60);
            int h3 = hash / 60;
            int h2 = hash % 60;
            return Gbl.SetN60(h6).ToString() + Gbl.SetN60(h5).ToString() + Gbl.SetN60(h4).ToString() + Gbl.SetN60(h3).ToString() + Gbl.SetN60(h2).ToString();
        }

        public static int Hash(this string txt)
        {
            int sum = 0;
            // This is a polynomial hash with multiplier 31: "ab" gives 97 * 31 + 98 = 3105. In an
            // unchecked context, long strings wrap around int and can turn negative.
            txt.ForEach(c => { sum = sum * 31 + c; });
            return sum;
        }
    }
}
