/*
 * General extensions used across the code: membership and range tests, collection helpers, and
 * string joining built on one Join method. Also key lookup through "key=>value" strings,
 * field-name convention tests, parsing text to bool, dates and enums, and type-conditional
 * actions. Several members forward to Gbl, so both call styles share one implementation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo
{
    /// <summary>
    /// 通用扩展方法
    /// </summary>
    public static partial class ExtendedMethods
    {
        #region 比较
        /// <summary>
        /// Equality uses T's default comparer, through LINQ's Contains on the params array.
        /// </summary>
        public static bool In<T>(this T t, params T[] list) => list.Contains(t);
        public static bool NotIn<T>(this T t, params T[] list) => !list.Contains(t);
        /// <summary>
        /// lo &lt;= t &lt;= hi
        /// </summary>
        public static bool Between<T>(this T t, T lo, T hi) where T : IComparable<T> => t.CompareTo(lo) >= 0 && t.CompareTo(hi) <= 0;
        /// <summary>
        /// Both ends are inclusive, compared by char code.
        /// </summary>
        public static bool InRange(this char c, char lo, char hi) => c >= lo && c <= hi;
        #endregion

        #region 集合
        public static void ForEach<T>(this IEnumerable<T> list, Action<T> action)
        {
            foreach (var t in list) action(t);
        }
        /// <summary>
        /// Lazy; keeps the first element seen for each key and drops later ones.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, K>(this IEnumerable<T> list, Func<T, K> key)
        {
            var keys = new HashSet<K>();
            foreach (var t in list)
                if (keys.Add(key(t))) yield return t;
        }
        /// <summary>
        /// 并集：加入尚未包含的项
        /// </summary>
        public static void Or<T>(this List<T> list, T t)
        {
            // A linear Contains check per call keeps the list in insertion order without
            // duplicates under default equality.
            if (!list.Contains(t)) list.Add(t);
        }
        public static void Or<T>(this List<T> list, IEnumerable<T> items) => items.ForEach(t => list.Or(t));
        #endregion

        #region 字符串连接
        /// <summary>
        /// Without func each item's ToString is used; null items join as empty text, so [1,null,3]
        /// gives "1,,3".
        /// </summary>
        public static string Join<T>(this IEnumerable<T> list, Func<T, string> func = null, string seperator = ",")
            => string.Join(seperator, list.Select(func ?? (t => t?.ToString())));
        public static string JoinCore(this IEnumerable<string> list, Func<string, string> func, string seperator) => list.Join(func, seperator);
        public static string JoinCR<T>(this IEnumerable<T> list, Func<T, string> func = null) => list.Join(func, "\r\n");
        public static string Merge<T>(this IEnumerable<T> list, Func<T, string> func = null) => list.Join(func, "");
        public static string XmlTexts(this IEnumerable<PkElm> list) => list.Merge(e => e.OuterXml);
        public static string JoinSP<T>(this IEnumerable<T> list, Func<T, string> func = null) => list.Join(func, " ");
        /// <summary>
        /// Splits on CRLF or LF; a trailing newline leaves an empty last element.
        /// </summary>
        public static string[] SplitLine(this string txt) => txt.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        #endregion

        #region 字符串
        /// <summary>
        /// 用值替换格式中的“#”；值为空时返回空串
        /// </summary>
        public static string Fmt(this string val, string fmt) => string.IsNullOrEmpty(val) ? "" : fmt.Replace("#", val);

        /// <summary>
        /// "键=>值"列表中取匹配的值，最后一项（不含“=>”）为默认值，为“throw”时抛出异常
        /// </summary>
        public static string Switch(this string key, params string[] cases)
        {
            // "b".Switch("a=>1","b=>2","0") returns "2" and "x" returns "0". The first entry
            // without "=>" ends the scan, so the default must come last; "throw" there makes
            // unknown keys an error.
            foreach (var c in cases)
            {
                var pos = c.IndexOf("=>");
                if (pos < 0) return c == "throw" ? throw Gbl.Exception("未定义的值：" + key) : c;
                if (c.Substring(0, pos) == key) return c.Substring(pos + 2);
            }
            // Reached only when every entry has "=>" and none matched.
            throw Gbl.Exception("未定义的值：" + key);
        }

        public static bool IsNullOrWhiteSpace(this string s) => string.IsNullOrWhiteSpace(s);
        public static string[] Split(this string s, string seperator) => s.Split(new[] { seperator }, StringSplitOptions.None);
        /// <summary>
        /// 在第一个分隔符处分成两段；没有分隔符时 second 为 null
        /// </summary>
        public static void Split2(this string s, string seperator, out string first, out string second)
        {
            // Ordinal search: "k=v=w" split at "=" gives "k" and "v=w".
            var p = s.IndexOf(seperator, StringComparison.Ordinal);
            first = p < 0 ? s : s.Substring(0, p);
            second = p < 0 ? null : s.Substring(p + seperator.Length);
        }
        public static int IndexOf<T>(this T[] arr, T t) => Array.IndexOf(arr, t);
        /// <summary>
        /// 字段（属性）名表示Xml内容：以“Xml”结尾
        /// </summary>
        public static bool IsXml(this string name) => name != null && name.EndsWith("Xml");
        /// <summary>
        /// 字段名表示Sql数值：以“Id”、“数”或“Count”结尾
        /// </summary>
        public static bool IsSql数值类型(this string name) => name != null && (name.EndsWith("Id") || name.EndsWith("数") || name.EndsWith("Count"));
        public static bool IsBool(this string key) => key != null && key.StartsWith("Is");
        /// <summary>
        /// Case-sensitive: "TRUE" or "yes" give false.
        /// </summary>
        public static bool ToBool(this string s) => s != null && s.In("T", "True", "true", "1", "是");
        public static DateTime ToDateTime(this string s) => DateTime.Parse(s);
        /// <summary>
        /// Null or empty text yields def; an unknown name throws from Enum.Parse.
        /// </summary>
        public static T ToEnum<T>(this string s, T def = default(T)) where T : struct => string.IsNullOrEmpty(s) ? def : (T)Enum.Parse(typeof(T), s);
        public static string yyyyMMdd(this DateTime t) => t.ToString("yyyyMMdd");
        public static string yyyyMMdd_HHmmss(this DateTime t) => t.ToString("yyyyMMdd_HHmmss");
        #endregion

        public static int Round(this float f) => Gbl.Round(f);

        /// <summary>
        /// 是T类型时执行
        /// </summary>
        public static bool IsType<T>(this object o, Action<T> action)
        {
            // Returns whether the action ran, so callers can chain type checks.
            if (!(o is T t)) return false;
            action(t);
            return true;
        }
        public static string GetExceptionMsg(this Exception ex) => Gbl.GetExceptionMsg(ex);

        /// <summary>
        /// 类型的默认Xml节点名（去掉Elm、Mng后缀及泛型标记）
        /// </summary>
        public static string DefNodeName(this Type type)
        {
            var name = type.Name;
            // Strips the generic arity suffix: "List`1" becomes "List".
            if (name.Contains("`")) name = name.Substring(0, name.IndexOf('`'));
            // "PageElm" becomes "Page"; a bare "Elm" or "Mng" stays as it is because the length
            // must exceed 3.
            if (name.Length > 3 && (name.EndsWith("Elm") || name.EndsWith("Mng"))) name = name.Substring(0, name.Length - 3);
            return name;
        }
    }
}
