/*
 * Small extension helpers for the game code: text to integer, sorting by a comparer, membership
 * that tolerates null, line joining on a Str, and distinct joining.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo
{
    /// <summary>Sgf 与棋类代码用到的扩展方法</summary>
    public static partial class ExtendedMethods
    {
        /// <summary>把文本转换为整数，无法转换时返回 def</summary>
        public static int ToInt(this string s, int def = 0) => Parser.ToInt(s, def);

        /// <summary>用比较器排序</summary>
        public static IOrderedEnumerable<T> OrderBy<T>(this IEnumerable<T> list, IComparer<T> comparer)
        {
            // Each element is its own key, so the comparer orders the elements directly.
            return list.OrderBy(t => t, comparer);
        }

        /// <summary>判断序列（包括字符串）是否包含指定元素；以 ExtendedMethods.Contains(...) 调用</summary>
        public static bool Contains<T>(IEnumerable<T> list, T t)
        {
            // A null sequence counts as containing nothing instead of throwing.
            return list != null && Enumerable.Contains(list, t);
        }

        /// <summary>以回车换行连接文本，空文本被忽略</summary>
        public static Str JoinCR(this Str str, string txt)
        {
            // Changes str in place and returns the same instance, so calls can chain.
            if (str == null) return null;
            if (!string.IsNullOrEmpty(txt))
                str.Val = str.IsEmpty ? txt : str.Val + "\r\n" + txt;
            return str;
        }

        /// <summary>去掉空文本与重复文本后，以 seperator 连接；没有文本时返回 null</summary>
        public static string DistinctJoin(this IEnumerable<string> list, string seperator = ",")
        {
            // ["a","","a","b"] joins to "a,b"; null strings are dropped like empty ones.
            var vs = list.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray();
            return vs.Length == 0 ? null : string.Join(seperator, vs);
        }

        /// <summary>时间文本 yyyyMMdd_HHmmss</summary>
        public static string Str_yyyyMMdd_HHmmss(DateTime t) => t.yyyyMMdd_HHmmss();
    }
}
