/*
 * Stores class-typed values in a Hashtable keyed by XY, with typed indexers by XY or by x and y,
 * lookup by position, first key and first value, and copying. Assigning null through either
 * coordinate indexer removes the entry rather than storing null. Enumeration yields values only.
 */
using System.Collections;
using System.Collections.Generic;

namespace BelsaVo
{
    /// <summary>
    /// 数据合集
    /// 沿用了HashTable，值无法通过迭代器修改，对象需要显示的重新赋值
    /// </summary>
    public class XYCollection<T> : Hashtable where T : class
    {
        /// 以XY为主键的读取
        public new T this[XY xy]
        {
            get
            {
                return (T)base[xy];
            }
            set
            {
                // Null removes the key, so these setters never store a null value.
                if (value == null)
                    this.Remove(xy);
                else
                    base[xy] = value;
            }
        }

        /// 以XY为主键的读取
        public T this[int x, int y]
        {
            get
            {
                return (T)base[new XY(x, y)];
            }
            set
            {
                if (value == null)
                    this.Remove(new XY(x, y));
                else
                    base[new XY(x, y)] = value;
            }
        }

        /// <summary>
        /// 通过位置读取
        /// </summary>
        public new T this[int pos]
        {
            get
            {
                // Counts pos down over keys in the table's internal order, so pos 2 returns the
                // third key's value; a negative or too large pos returns null.
                foreach (XY key in this.Keys)
                    if (pos-- == 0)
                        return this[key];
                return null;
            }
        }

        public IEnumerable<XY> Keys
        {
            get { foreach (XY key in base.Keys) yield return key; }
        }

        public new IEnumerator GetEnumerator()
        {
            // Yields only the values, each cast to T, not key and value pairs.
            foreach (T val in Values)
                yield return val;
        }

        public XY FirstXY
        {
            get
            {
                foreach (XY key in this.Keys)
                    return key;
                // Returned when the collection is empty.
                return XY.Resign;
            }
        }

        public T FirstValue
        {
            get
            {
                foreach (XY key in this.Keys)
                    return this[key];
                return null;
            }
        }

        public XYCollection<T> Clone()
        {
            XYCollection<T> collection = new XYCollection<T>();
            // The new collection holds the same T references, so changing an object changes it in
            // both.
            foreach (XY key in this.Keys)
                collection.Add(key, this[key]);
            return collection;
        }

        public void CopyTo(XYCollection<T> obj)
        {
            // Cleared first so obj ends up with exactly this collection's entries.
            obj.Clear();
            foreach (XY key in this.Keys)
                obj.Add(key, this[key]);
        }
    }
}
