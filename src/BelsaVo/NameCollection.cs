/*
 * Wraps NameObjectCollectionBase as a string-keyed collection of T that enumerates its values in
 * entry order, reads a missing key as default(T) and treats a null assignment as removal. Key
 * tests scan Keys with ordinal string equality, and the string indexer consults that scan before
 * any base lookup. NameCollection2 stores a pair of values under each key, and NameList fills
 * string values from a "key:value,key:value" text.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace BelsaVo
{
    /// <summary>名称/对象集合。</summary>
    public class NameCollection<T> : NameObjectCollectionBase, IEnumerable<T>
    {
        #region - 核心代码 - BaseGetAllValues、GetEnumerator、Clone -
        /// <summary>
        /// Both enumerators yield values, not keys, in the order BaseGetAllValues returns them.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            foreach (T v in BaseGetAllValues()) yield return v;
        }

        /// <summary>返回可循环访问此集合的枚举数。</summary>
        public override IEnumerator GetEnumerator()
        {
            foreach (T v in BaseGetAllValues()) yield return v;
        }

        /// <summary>克隆当前实例，生成一个新实例。</summary>
        public NameCollection<T> Clone()
        {
            // The new collection receives each key with the value this[key] gives, so it holds the
            // same entries in key order.
            NameCollection<T> list = new NameCollection<T>();
            foreach (string key in Keys) list.Add(key, this[key]);
            return list;
        }
        #endregion

        #region - T this[] - 获取或设置指定对象（索引器）。 -
        /// <summary>获取或设置指定对象（索引器）。</summary>
        public virtual T this[string key]
        {
            get
            {
                // The key must pass the exact-match ContainsKey scan before the base lookup runs;
                // otherwise default(T) comes back without an exception.
                if (ContainsKey(key)) return (T)BaseGet(key);
                else return default(T);
            }
            set
            {
                // Assigning null deletes the key, so null is never stored through this indexer;
                // other values are added or replaced.
                if (value == null) Remove(key);
                else BaseSet(key, value);
            }
        }

        /// <summary>添加指定对象。</summary>
        public virtual void Add(string key, T val)
        {
            BaseAdd(key, val);
        }

        /// <summary>移除指定的对象。不存在该键时不会引发异常。</summary>
        public virtual void Remove(string key)
        {
            if (!ContainsKey(key)) return;   // 有些集合，移除不存在的键时，会引发异常。
            BaseRemove(key);
        }

        /// <summary>清除集合。</summary>
        public virtual void Clear()
        {
            BaseClear();
        }
        #endregion

        #region - T this[int] - 根据数字索引获取或设置指定对象（索引器）。 -
        /// <summary>根据数字索引获取指定对象（索引器）。</summary>
        public T this[int pos] { get { return (T)BaseGet(pos); } }

        /// <summary>获取或设置最后一项。</summary>
        public T LastItem { get { return (T)BaseGet(Count - 1); } set { BaseSet(Count - 1, value); } }

        /// <summary>获取所有键。</summary>
        public string[] AllKeys { get { return BaseGetAllKeys(); } }
        /// <summary>
        /// True when the collection holds entries whose keys are not null.
        /// </summary>
        public bool HasKeys { get { return BaseHasKeys(); } }
        #endregion

        /// <summary>指示集合是否包含具有指定键的对象。</summary>
        public bool ContainsKey(string key)
        {
            // Linear scan using ordinal, case-sensitive string equality, so the cost grows with
            // the number of keys.
            foreach (string k in Keys) if (k == key) return true;
            return false;
        }

        /// <summary>判断是否包含指定对象。</summary>
        /// <param name="val">要查找的对象。</param>
        /// <returns>找到该对象时返回 true；否则返回 false。</returns>
        public bool ContainsValue(T val)
        {
            // Compares with EqualityComparer<T>.Default, so a null val matches a stored null.
            foreach (T v in this) if (EqualityComparer<T>.Default.Equals(v, val)) return true;
            return false;
        }

        /// <summary>搜索指定的值，返回第一个匹配项的键。</summary>
        public string ValueToKey(T val)
        {
            // Returns the first key in key order whose value equals val, or null when none does.
            foreach (string key in Keys) if (this[key].Equals(val)) return key;
            return null;
        }

        /// <summary>用于调试的项集合。</summary>
        private List<string> _DebugItems
        {
            get
            {
                List<string> items = new List<string>();
                // Each line is "key: value", with the value formatted by string concatenation.
                foreach (string key in Keys) items.Add(key + ": " + this[key]);
                return items;
            }
        }

        /// <summary>返回此实例的用户友好的字符串表现形式。</summary>
        public override string ToString()
        {
            Str buf = new Str();
            // Shows at most the first 10 keys; with 12 keys the text holds 10 names followed by
            // "...".
            for (int i = 0; i < 10 && i < Keys.Count; i++) buf.Join(Keys[i]);
            if (Keys.Count > 10) buf += "...";
            return "数量=" + Count + "(" + buf + ")";
        }
        public string ToString_WithValues()
        {
            Str buf = new Str();
            // Pairs each of the first 8 keys with the value at the same position.
            for (int i = 0; i < 8 && i < Keys.Count; i++) buf.Join(Keys[i] + ":" + this[i]);
            if (Keys.Count > 8) buf += "...";
            return "数量=" + Count + "(" + buf + ")";
        }
    }

    #region class NameCollection2
    /// <summary>名称/附加属性 集合。</summary>
    public class NameCollection2<T1, T2> : NameCollection<NameCollection2<T1, T2>.Pair>
    {
        /// <summary>判断集合是否包含项＊项的名称。</summary>
        /// <param name="val1">项1。</param>
        /// <param name="val2">项2。</param>
        /// <returns>包含项时则返回 true，否则返回 false。</returns>
        public bool Contains(T1 val1, T2 val2)
        {
            // Pair is a struct, so the default comparer matches on both fields together; a key
            // whose Val1 matches but Val2 differs does not count.
            Pair obj = new Pair(val1, val2);
            return ContainsValue(obj);
        }

        /// <summary>获取指定名称的项1的值。找不到项名称时返回 null。</summary>
        /// <param name="key">项名称。</param>
        public T1 V1(string key) { return ContainsKey(key) ? base[key].Val1 : default(T1); }

        /// <summary>访问所有项1的值的列表。</summary>
        public IEnumerable<T1> V1List { get { foreach (Pair v in this) yield return v.Val1; } }

        /// <summary>获取指定名称的项2的值。找不到项名称时返回 null。</summary>
        /// <param name="key">项名称。</param>
        public T2 V2(string key) { return ContainsKey(key) ? base[key].Val2 : default(T2); }

        /// <summary>访问所有项2的值的列表。</summary>
        public IEnumerable<T2> V2List { get { foreach (Pair v in this) yield return v.Val2; } }

        /// <summary>添加指定项。</summary>
        public Pair Add(string key, T1 v1, T2 v2)
        {
            // The pair is built here and returned so the caller gets the stored values.
            Pair val = new Pair(v1, v2);
            base.Add(key, val);
            return val;
        }

        /// <summary>项＊项 的键值对。</summary>
        public struct Pair
        {
            /// <summary>项1。</summary>
            public T1 Val1;

            /// <summary>项2。</summary>
            public T2 Val2;

            /// <summary>
            /// Sets both fields in one step so a Pair can be compared field by field.
            /// </summary>
            public Pair(T1 val1, T2 val2)
            {
                Val1 = val1;
                Val2 = val2;
            }
        }
    }
    #endregion

    /// <summary>字符串集合。</summary>
    public class StringCollection : System.Collections.Specialized.StringCollection
    {
    }

    #region class NameList、class ValueList
    /// <summary>带名称的字符串列表。</summary>
    public class NameList : NameCollection<string>
    {
        /// <summary>
        /// Creates an empty list to be filled later through InitializeItems or Add.
        /// </summary>
        public NameList() { }

        /// <summary>
        /// Parses val immediately, in the format InitializeItems accepts.
        /// </summary>
        public NameList(string val)
        {
            // Entries are appended to whatever the list already holds.
            InitializeItems(val);
        }

        /// <summary>根据指定的字符串初始化对象。</summary>
        public void InitializeItems(string val)
        {
            // Null or empty text adds nothing.
            if (string.IsNullOrEmpty(val)) return;
            foreach (string item in val.Split(','))
            {
                // Only the first colon splits, so "a:1,b:x:y" yields a → "1" and b → "x:y".
                int index = item.IndexOf(':');
                // An entry with no colon is skipped and parsing continues.
                if (index < 0) { Gbl.Break(); continue; }
                // A comma inside a value cannot be represented, because the text is split on
                // commas first.
                Add(item.Substring(0, index), item.Substring(index + 1));
            }
        }

        /// <summary>根据键获取值的字符串形式。找不到该键时返回 null。</summary>
        /// <param name="key">项的名称。</param>
        public string Val(string key) { return this[key]; }

        /// <summary>根据键获取值的整数形式。传入 null 或不是整数时返回 0。</summary>
        /// <param name="key">项的名称。</param>
        public int Int(string key) { return Parser.ToInt(this[key]); }

        /// <summary>根据键获取值的浮点数形式。传入 null 或不是浮点数时返回 0。</summary>
        /// <param name="key">项的名称。</param>
        public float Float(string key) { return Parser.ToFloat(this[key]); }

        /// <summary>返回此实例的用户友好的字符串表现形式。</summary>
        public override string ToString()
        {
            // Writes each key as key:value separated by commas, the shape InitializeItems reads.
            return AllKeys.Join(k => k + ":" + this[k], ",");
        }
    }
    #endregion


}
