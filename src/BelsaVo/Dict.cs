/*
 * Two named collections: Dict<T> enumerates its values, and StrDict is built from query-style text
 * split into name/value pairs.
 */
using System.Collections.Generic;

namespace BelsaVo
{
    /// <summary>名称/对象词典。</summary>
    public class Dict<T> : NameCollection<T>
    {
        public new IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)this).GetEnumerator();
    }

    /// <summary>名称/字符串词典，可由“键=值&amp;键=值”文本转换。</summary>
    public class StrDict : NameCollection<string>
    {
        /// <summary>
        /// "a=1&amp;b&amp;c=x=y" gives a→"1", b→"" and c→"x=y"; empty pieces from "&amp;&amp;" are
        /// dropped.
        /// </summary>
        public static implicit operator StrDict(string text)
        {
            var rt = new StrDict();
            foreach (var kv in text.Split(new[] { '&' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                var pos = kv.IndexOf('=');
                rt.Add(pos < 0 ? kv : kv.Substring(0, pos), pos < 0 ? "" : kv.Substring(pos + 1));
            }
            return rt;
        }
    }
}
