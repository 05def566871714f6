/*
 * Wraps menu XML nodes that carry permission attributes. It builds XPath strings from each node's
 * chain of Menu ancestors. It can prune nodes that have none of the permission attributes named in
 * QxDef, together with such ancestors. It can also reproduce a node's Menu ancestry by Name under
 * another menu list, creating any levels that are missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Wf
{
    public abstract class MenuElmBase<MENU> : RootElm<MENU> where MENU : MenuElmBase<MENU>
    {
        /// <summary>
        /// xpath表达式,不以阿拉伯数字开始
        /// </summary>
        public string Xpath
        {
            get
            {
                // Example: a Menu named "A" inside a Menu named "B" whose parent is not a Menu
                // gives Menu[@Name="B"]/Menu[@Name="A"].
                var xpath = NodeName + (HasAttr("Name") ? "[@Name=\"" + Name + "\"]" : null);
                if (Parent is MenuElmBase<MENU> &&  ((MenuElmBase<MENU>)Parent).NodeName == "Menu") xpath = ((MenuElmBase<MENU>)Parent).Xpath + "/" + xpath;
                return xpath;
            }
        }
        public string Xpath数据库
        {
            get
            {
                var xpath = NodeName + (HasAttr("Name") ? "[@Name=\"" + Name + "\"]" : null);
                // Same chain as Xpath, but rooted with "/" at the first non-Menu parent:
                // /Menu[@Name="B"]/Menu[@Name="A"].
                if (Parent == null || Parent.NodeName != "Menu") return "/" + xpath;
                return ((MenuElmBase<MENU>)Parent).Xpath数据库 + "/" + xpath;
            }
        }

        public string QxDef
        {
            get
            {
                return Attr("QxDef") ?? "运行";
            }
        }
        public string 允许棋院
        {
            get
            {
                return Attr("允许棋院");
            }
        }
        public bool 没有任何权限属性
        {
            get
            {
                // QxDef is a comma-separated list of attribute names. With "运行,编辑" this is true
                // only when neither attribute is present.
                return QxDef.Split(',').All(f => !HasAttr(f));
            }
        }

        /// <summary>
        /// Stops at MenuList and at any node that has a permission attribute. Otherwise it first
        /// asks the parent to do the same, then removes this node and returns true.
        /// </summary>
        public bool 移除没有权限属性的节点_直至Root()
        {
            if (NodeName == "MenuList") return false;
            if (!没有任何权限属性) return false;
            if (Parent is MENU) ((MENU)Parent).移除没有权限属性的节点_直至Root();
            Remove();
            return true;
        }
        public MenuElmBase(PkElm.Builder bb) : base(bb) { }

        /// <summary>
        /// 创建菜单项
        /// </summary>
        public MENU GetOrCreate菜单相同项(ElmList<MENU> objRoot)
        {
            MENU affectedElm = null;
            foreach (var km in Enum当前和所有上级菜单().Reverse())
            {
                MENU nextElm;
                if (affectedElm == null) nextElm = objRoot.ByName(km.Name);
                else nextElm = affectedElm.ByName<MENU>(km.Name);
                if (nextElm == null)
                {
                    nextElm = (MENU)(affectedElm == null ? objRoot.Append("Menu") : affectedElm.Append("Menu"));
                    nextElm.SetAttr("Type", km.Type);
                    nextElm.SetAttr("Name", km.Name);
                }
                affectedElm = nextElm;
            }
            return affectedElm;
        }

        /// <summary>
        /// Yields this node first and then its parents while they are Menu nodes, so callers
        /// reverse the sequence to get a top-down order.
        /// </summary>
        IEnumerable<MENU> Enum当前和所有上级菜单()
        {
            MENU m = this as MENU;
            while (m?.NodeName == "Menu")
            {
                yield return m;
                m = m.Parent as MENU;
            }
        }
    }
    public class MenuElm : MenuElmBase<MenuElm>
    {
        public Boolean Allow(string func)
        {
            return false;
        }

        public MenuElm(PkElm.Builder bb) : base(bb) { }
    }
}
