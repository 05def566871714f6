/*
 * Keeps a list that tracks one current item by position, and raises CurrentChanged whenever that
 * position is reassigned to a new value. Add, Insert, Remove and Clear each change the list
 * through the base List<T> methods, then call OnCollectionChanged so the position follows the
 * change. Navigation methods and the Current/CurrentPos setters all go through the CurrentPos
 * setter, so the event only fires when the stored index actually differs. AddCore is the one way
 * to append without moving the current item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BelsaVo
{
    /// <summary>支持当前项的 List 集合。</summary>
    public class GsListBase<T> : List<T>
    {
        #region - 属性 - Current、CurrentPos、HasPrev、HasNext -
        /// <summary>
        /// Resolves the stored index on every read; -1 yields default(T) instead of indexing the
        /// list.
        /// </summary>
        T current { get { return currentPos < 0 ? default(T) : this[currentPos]; } }
        /// <summary>获取或设置当前项。</summary>
        public T Current { get { return current; } set { if ((object)current == (object)value) return; currentPos = IndexOf(value); if (currentPos < 0) throw Gbl.Exception("当前项: " + value + "\r\n不属于当前的列表集。"); OnCurrentChanged(); } }

        /// <summary>
        /// -1 means no current item; an empty list always ends at -1 after Clear or removal of the
        /// last item.
        /// </summary>
        int currentPos = -1;
        /// <summary>获取或设置当前项的位置。</summary>
        public int CurrentPos { get { return currentPos; } set { if (CurrentPos == value) return; currentPos = value; OnCurrentChanged(); } }

        /// <summary>指示当前项在当前集合中是否具有上一项。</summary>
        public bool HasPrev { get { return CurrentPos > 0; } }

        /// <summary>指示当前项在当前集合中是否具有下一项。</summary>
        public bool HasNext { get { return CurrentPos < Count - 1; } }
        #endregion

        #region - 事件 - CurrentChanged、OnCurrentChanged、OnCollectionChanged -
        /// <summary>当前项改变时发生。</summary>
        public event Action<T> CurrentChanged;

        /// <summary>当前项发生改变时引发 CurrentChanged 事件。</summary>
        protected virtual void OnCurrentChanged()
        {
            // Passes the item resolved from the new position, so handlers see default(T) when the
            // position is -1.
            Gbl.Call(CurrentChanged, current);
        }

        /// <summary>当集合中的项发生改变时调整当前项。</summary>
        public virtual void OnCollectionChanged(T item, CollectionChangeAction action)
        {
            // Add and Insert both land here, so the newly added item becomes current; the Current
            // setter finds it with IndexOf, which returns the first equal element.
            if (action == CollectionChangeAction.Add)
            {
                Current = item;
            }
            else if (action == CollectionChangeAction.Remove)
            {
                // Runs after the item has left the list, so a non-negative result means an equal
                // element is still present elsewhere.
                int posThis = IndexOf(item);
                // Returning here leaves the position alone and raises no event.
                if (posThis == currentPos) return;
                // For list [a,b,c] with position 2, removing c leaves Count 2, so the position
                // becomes Math.Min(2, 1) = 1 and the event fires.
                if (posThis < 0)
                {
                    if (Count == 0) CurrentPos = -1;
                    else CurrentPos = Math.Min(currentPos, Count - 1);
                }
                else
                {
                    // Moves the current item to the remaining equal element.
                    CurrentPos = posThis;
                }
            }
            else
            {
                // Refresh (sent by Clear) and any other action reset to no current item.
                CurrentPos = -1;
            }
        }
        #endregion

        #region - 方法 - GotoBegin、GotoEnd、GotoNext、GotoPrev -
        /// <summary>移动当前指针到第一项。</summary>
        public void GotoBegin() { CurrentPos = Count > 0 ? 0 : -1; }

        /// <summary>移动当前指针到最后一项。</summary>
        public void GotoEnd() { CurrentPos = Count - 1; }

        /// <summary>在当前项的集合中向下移动当前指针。移动成功时返回 true，否则返回 false。</summary>
        public bool GotoNext()
        {
            // On an empty list Count - 1 is -1, so with no current item this branch keeps -1 and
            // returns false.
            if (CurrentPos == Count - 1)
            {
                // Leaving the last item drops the current item to -1 rather than staying on the
                // last one.
                CurrentPos = -1;
                return false;
            }
            // From -1 on a non-empty list this moves to the first item.
            CurrentPos++;
            return true;
        }

        /// <summary>在当前项的集合中向上移动当前指针。移动成功时返回 true，否则返回 false。</summary>
        public bool GotoPrev()
        {
            // Throws rather than returning false when there is no current item.
            if (currentPos < 0) throw Gbl.Exception();
            if (currentPos == 0) return false;
            CurrentPos--;
            return true;
        }
        #endregion

        #region - 重写 - AddCore、Add、Insert、Remove、RemoveAt、Clear -
        /// <summary>通过执行重写 Add 方法添加对象。</summary>
        public void AddCore(T item)
        {
            // Bypasses OnCollectionChanged, so neither the position nor CurrentChanged changes.
            base.Add(item);
        }

        /// <summary>新增项。</summary>
        public new void Add(T item)
        {
            base.Add(item);
            OnCollectionChanged(item, CollectionChangeAction.Add);
        }

        /// <summary>移除当前项。不会引发异常。</summary>
        public void RemoveCurrent()
        {
            // With no current item nothing is removed.
            if (currentPos < 0) return;
            // Remove has already shifted the position; the lines below reselect whichever item now
            // occupies that slot, or the new last item when the removed one was last.
            if (!Remove(current)) { Gbl.Break(); return; }

            // Setting default(T) on an empty list matches the already-cleared current value, so
            // the setter returns early.
            if (Count == 0) Current = default(T);
            else if (currentPos == Count) Current = this[Count - 1];
            else Current = this[currentPos];
        }

        /// <summary>新增项。</summary>
        public new void Insert(int pos, T item)
        {
            // The inserted item becomes current, even when it is inserted away from the old
            // position.
            base.Insert(pos, item);
            OnCollectionChanged(item, CollectionChangeAction.Add);
        }

        /// <summary>在当前位置之前插入指定的项。</summary>
        public void InsertBefore(T t)
        {
            // Requires a non-null current item, so both insertions need a position of 0 or more.
            if (Current == null) throw Gbl.Exception();
            Insert(CurrentPos, t);
        }

        /// <summary>在当前位置之后插入指定的项。</summary>
        public void InsertAfter(T t)
        {
            if (Current == null) throw Gbl.Exception();
            Insert(CurrentPos + 1, t);
        }

        /// <summary>移除指定项。</summary>
        public virtual bool Remove(T item)
        {
            // The index is taken before removal so the position can be corrected afterwards.
            int posItem = IndexOf(item);
            if (!base.Remove(item)) return false;
            // Keeps the position on the same item when an earlier element is removed: for [a,b,c]
            // at position 2, removing a makes it 1, still on c.
            if (posItem < currentPos) currentPos--;
            OnCollectionChanged(item, CollectionChangeAction.Remove);
            return true;
        }

        /// <summary>移除指定位置上的项。</summary>
        public new void RemoveAt(int index)
        {
            // Removes by value, so Remove deletes the first element equal to the one at this
            // index.
            T item = this[index];
            Remove(item);
        }

        /// <summary>移除所有项。</summary>
        public new void Clear()
        {
            // An empty list raises no event.
            if (Count > 0)
            {
                base.Clear();
                OnCollectionChanged(default(T), CollectionChangeAction.Refresh);
            }
        }
        #endregion
    }
}
