/*
 * Maintains a two-way link between a container and its components: ComponentList changes
 * membership only through ComponentSite, which updates the underlying List<TComp>, sets each
 * component's Cntr and subscribes to its Disposed event. Removing a component clears its Cntr,
 * unsubscribes and disposes it. Disposing a component elsewhere triggers comp_Disposed, which
 * detaches it through OnSetCntr. A static flag marks the moment ComponentSite itself assigns Cntr,
 * so OnSetCntr skips that assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo
{
    /// <summary>
    /// Hides List&lt;TComp&gt; Add, Insert and Clear with new, so the routing only applies when
    /// callers use the ComponentList type.
    /// </summary>
    public class ComponentList<TCntr, TComp> : List<TComp>
        where TCntr : class, IContainer<TCntr, TComp>
        where TComp : IComponent<TCntr>
    {
        /// <summary>
        /// The container every added component is attached to.
        /// </summary>
        public TCntr Cntr { get; private set; }
        /// <summary>
        /// Returns the first component with that name, or default(TComp) when none matches.
        /// </summary>
        public TComp this[string name] { get { return this.FirstOrDefault(i => i.Name == name); } }
        /// <summary>
        /// Passing null lets the list be its own container when it implements TCntr; otherwise Cntr
        /// stays null.
        /// </summary>
        public ComponentList(TCntr cntr)
        {
            // With this fallback, Cntr ends up null only when cntr is null and the list is not
            // itself a TCntr.
            this.Cntr = cntr ?? this as TCntr;
        }

        /// <summary>
        /// Adding a component that is already in the container does nothing.
        /// </summary>
        new public void Add(TComp item)
        {
            ComponentSite.OnAddItem(Cntr, item);
        }

        /// <summary>
        /// pos is the index the component is inserted before.
        /// </summary>
        new public void Insert(int pos, TComp item)
        {
            ComponentSite.OnInsertItem(Cntr, pos, item);
        }

        /// <summary>
        /// Returns false for null, an unattached component, or one not found in its container;
        /// success also disposes the component.
        /// </summary>
        public bool Remove(TComp item)
        {
            return ComponentSite.OnDispose<TCntr, TComp>(item);
        }

        /// <summary>
        /// An out-of-range index throws from the list indexer before anything is removed.
        /// </summary>
        public bool RemoveAt(int index)
        {
            return ComponentSite.OnDispose<TCntr, TComp>(this[index]);
        }

        /// <summary>
        /// An unknown name gives default(TComp), which returns false for reference types.
        /// </summary>
        public bool Remove(string name)
        {
            return ComponentSite.OnDispose<TCntr, TComp>(this[name]);
        }

        /// <summary>移除列表中的所有组件。</summary>
        new public void Clear()
        {
            while (Count > 0) RemoveAt(0);
        }

        /// <summary>
        /// Walks backward so removing an item does not shift the items still to be visited.
        /// </summary>
        public void Clear(Func<TComp, bool> predicate)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                TComp comp = this[i];
                if (predicate(comp)) Remove(comp);
            }
        }
    }

    /// <summary>
    /// Extension methods that keep list membership, Cntr and the Disposed subscription consistent.
    /// </summary>
    public static class ComponentSite
    {
        /// <summary>
        /// Static and shared by every container and component type.
        /// </summary>
        private static bool SettingCntr;

        /// <summary>
        /// Sets the flag around the assignment so OnSetCntr, if the Cntr setter calls it, returns
        /// immediately.
        /// </summary>
        static void SetCntrInternal<TCntr, TComp>(TComp comp, TCntr cntr) where TCntr : class, IContainer<TCntr, TComp> where TComp : IComponent<TCntr>
        {
            SettingCntr = true;
            comp.Cntr = cntr;
            SettingCntr = false;
        }

        /// <summary>
        /// Returns cntr so a Cntr setter can store the result.
        /// </summary>
        public static TCntr OnSetCntr<TCntr, TComp>(this TComp comp, TCntr cntr) where TCntr : class, IContainer<TCntr, TComp> where TComp : IComponent<TCntr>
        {
            // Assignments made by SetCntrInternal come back unchanged with no list changes.
            if (SettingCntr) return cntr;
            // Reassigning the same container is a no-op, which also covers null to null.
            if (comp.Cntr == cntr) return cntr;
            if (cntr == null)
            {
                // Detaching removes the component from its container and disposes it only when it
                // was present.
                if (comp.Cntr.Items.Remove(comp))
                {
                    comp.Disposed -= comp_Disposed<TCntr, TComp>;
                    comp.Dispose();
                }
            }
            else
            {
                // A component can join a container only while it has none.
                if (comp.Cntr == null)
                {
                    // This Add dispatches on the static type of Items.
                    cntr.Items.Add(comp);
                }
                else
                {
                    // Moving straight between containers is refused; the component must first be
                    // detached with null.
                    throw Gbl.Exception("不支持重复指定容器。");
                }
                // Subscribes so a later Dispose detaches the component.
                comp.Disposed += comp_Disposed<TCntr, TComp>;
            }
            return cntr;
        }

        /// <summary>
        /// Null throws, a component already present is ignored, and one owned by another container
        /// throws.
        /// </summary>
        public static void OnAddItem<TCntr, TComp>(this TCntr cntr, TComp comp) where TCntr : class, IContainer<TCntr, TComp> where TComp : IComponent<TCntr>
        {
            // Null is rejected before any membership test.
            if (comp == null) throw Gbl.Exception();
            if (cntr.Items.Contains(comp)) return;
            // A component already attached elsewhere must be detached first.
            if (comp.Cntr != null) throw Gbl.Exception("不支持重复指定容器。");

            ((List<TComp>)cntr.Items).Add(comp);
            // The cast calls List<TComp>.Add directly, avoiding the hiding ComponentList.Add and
            // so not re-entering this method.
            SetCntrInternal(comp, cntr);
            // Links disposal back to removal from the container.
            comp.Disposed += comp_Disposed<TCntr, TComp>;
        }

        /// <summary>
        /// Same checks as OnAddItem, inserting at beforePos instead of appending.
        /// </summary>
        public static void OnInsertItem<TCntr, TComp>(this TCntr cntr, int beforePos, TComp comp) where TCntr : class, IContainer<TCntr, TComp> where TComp : IComponent<TCntr>
        {
            // Null components are rejected with an exception.
            if (comp == null) throw Gbl.Exception();
            // A component already present keeps its position.
            if (cntr.Items.Contains(comp)) return;
            // A component owned by another container is refused.
            if (comp.Cntr != null) throw Gbl.Exception("不支持重复指定容器。");

            ((List<TComp>)cntr.Items).Insert(beforePos, comp);
            // Cntr is set under the guard so OnSetCntr skips it.
            SetCntrInternal(comp, cntr);
            // Subscribes so disposal detaches the component later.
            comp.Disposed += comp_Disposed<TCntr, TComp>;
        }

        /// <summary>
        /// Detaches and disposes in one step; returns true only when the component was removed from
        /// its container's list.
        /// </summary>
        public static bool OnDispose<TCntr, TComp>(this TComp comp) where TCntr : class, IContainer<TCntr, TComp> where TComp : IComponent<TCntr>
        {
            // A null or unattached component returns false without disposing.
            if (comp == null || comp.Cntr == null) return false;
            // Removes through List<TComp> directly so ComponentList.Remove is not re-entered.
            if (((List<TComp>)comp.Cntr.Items).Remove(comp))
            {
                // Clears Cntr under the guard, then unsubscribes before Dispose so this handler
                // does not run for that call.
                SetCntrInternal(comp, null as TCntr);
                // Unsubscribing first keeps the Dispose below from triggering comp_Disposed.
                comp.Disposed -= comp_Disposed<TCntr, TComp>;
                // Disposes only after the component has left the list and lost its container.
                comp.Dispose();
                return true;
            }
            else
            {
                // A component not found in its container's list is left attached and undisposed.
                return false;
            }
        }

        /// <summary>
        /// Runs when a still-attached component is disposed elsewhere.
        /// </summary>
        private static void comp_Disposed<TCntr, TComp>(object sender, EventArgs e) where TCntr : class, IContainer<TCntr, TComp> where TComp : IComponent<TCntr>
        {
            // The sender is the disposed component.
            TComp comp = (TComp)sender;
            // Detaches it through OnSetCntr, which removes it from its container.
            comp.OnSetCntr(null as TCntr);
        }
    }
}
