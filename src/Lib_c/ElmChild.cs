/*
 * Adds child navigation and editing to ElmBase: it enumerates element children as CHILD and
 * resolves path strings split by SearchPathChars. In a lookup, the separator before a step decides
 * how the part to its left is found, with '.' resolving it by Name attribute and any other
 * separator resolving it by node name. AppendChild creates missing steps for ':' paths. The
 * removal helpers take a predicate and delete children while walking them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace BelsaVo
{
    public class ElmChild<CHILD> : ElmBase, IEnumerable<CHILD>
        where CHILD : ElmBase, new()
    {
        #region IEnumerable<CHILD> 成员

        /// <summary>
        /// Walks element children only, starting at the first and following each next element
        /// sibling.
        /// </summary>
        public virtual IEnumerator<CHILD> GetEnumerator()
        {
            CHILD child = 直至XmlElement(E.FirstChild).Convert<CHILD>();
            while (child != null)
            {
                yield return child;
                child = 直至XmlElement(child.E.NextSibling).Convert<CHILD>();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Splits at the last separator and resolves the left part recursively: for "A.B",
        /// Child("A") finds the child whose Name is A and ["B"] then picks its B element, while any
        /// other separator resolves the left part through this indexer. A string without a
        /// separator, or with one only at position 0, is an XPath relative to this element. Null if
        /// any step misses.
        /// </summary>
        public CHILD this[string nodeName]
        {
            get
            {
                int n = nodeName.LastIndexOfAny(SearchPathChars);
                if (n > 0)
                {
                    string key = nodeName.Substring(0, n);
                    CHILD child = (nodeName[n] == '.') ? this.Child(key) : this[key];
                    if (!(child == null))
                        return child.Convert<ElmChild<CHILD>>()[nodeName.Substring(n + 1)];
                    return null;
                }
                else
                {
                    return SelectSingleNode(nodeName);
                }
            }
        }

        /// <summary>
        /// Splits like the indexer, but the last step matches the Name attribute: Child("A.B")
        /// returns the child of A whose Name is B. A null or empty key gives null.
        /// </summary>
        public CHILD Child(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            int n = key.LastIndexOfAny(SearchPathChars);
            if (n > 0)
            {
                string s = key.Substring(0, n);
                CHILD child = (key[n] == '.') ? Child(s) : this[s];
                if (!(child == null))
                    return child.Convert<ElmChild<CHILD>>().Child(key.Substring(n + 1));
                return null;
            }
            else
            {
                return SelectSingleNode("*[@Name='" + key + "']");
            }
        }

        /// <summary>
        /// pos counts element children from 0, and First throws when pos is past the last one.
        /// </summary>
        public CHILD Child(int pos)
        {
            return E.ChildNodes.OfType<XmlElement>().Skip(pos).First().Convert<CHILD>();
        }

        /// <summary>
        /// Matches both node name and Name attribute.
        /// </summary>
        public CHILD Child(string key, string nodeName)
        {
            return SelectSingleNode(nodeName + "[@Name='" + key + "']");
        }

        public CHILD FirstChild
        {
            get
            {
                return 直至XmlElement(E.FirstChild).Convert<CHILD>();
            }
        }

        public CHILD LastChild
        {
            get
            {
                return 前一个XmlElement(E.LastChild).Convert<CHILD>();
            }
        }

        /// <summary>
        /// Splits at the first separator, unlike the lookups. With ':' the named step is reused or
        /// created, so "Cfg:Item" appends Item under Cfg and first creates Cfg if it is absent;
        /// with any other separator the step is found by Name through Child and is not created.
        /// Without a separator a new element goes at the end.
        /// </summary>
        public CHILD AppendChild(string childName)
        {
            int i = childName.IndexOfAny(SearchPathChars);
            if (i > 0)
            {
                string key = childName.Substring(0, i);
                char ch = childName[i];
                childName = childName.Substring(i + 1);

                if (ch == ':')
                {
                    CHILD c = this[key];
                    if (c == null)
                        c = AppendChild(key);
                    return c.Convert<ElmChild<CHILD>>().AppendChild(childName);
                }
                else
                {
                    CHILD c = Child(key);
                    return c.Convert<ElmChild<CHILD>>().AppendChild(childName);
                }
            }
            else
            {
                XmlElement ce = CreateElement(childName);
                E.AppendChild(ce);
                return ce.Convert<CHILD>();
            }
        }


        /// <summary>
        /// Same path rules as AppendChild, but the final element goes before the existing children;
        /// missing ':' steps are still appended at the end.
        /// </summary>
        public CHILD AppendChildAtBegin(string childName)
        {
            int i = childName.IndexOfAny(SearchPathChars);
            if (i > 0)
            {
                string key = childName.Substring(0, i);
                char ch = childName[i];
                childName = childName.Substring(i + 1);

                if (ch == ':')
                {
                    CHILD c = this[key];
                    if (c == null)
                        c = AppendChild(key);
                    return c.Convert<ElmChild<CHILD>>().AppendChildAtBegin(childName);
                }
                else
                {
                    CHILD c = Child(key);
                    return c.Convert<ElmChild<CHILD>>().AppendChildAtBegin(childName);
                }
            }
            else
            {
                XmlElement ce = CreateElement(childName);
                E.InsertBefore(ce, E.FirstChild);
                return ce.Convert<CHILD>();
            }
        }


        /// <summary>
        /// nodeName is used as an XPath relative to this element, and only when nothing matches is
        /// it handed to AppendChild.
        /// </summary>
        public CHILD GetOrAppendChild(string nodeName)
        {
            XmlElement node = E.SelectSingleNode(nodeName) as XmlElement;
            if (node != null)
                return node.Convert<CHILD>();
            else
                return AppendChild(nodeName);
        }

        /// <summary>
        /// Finds by node name and Name attribute, or else creates the element and sets Name to key,
        /// so a repeat call returns the same element.
        /// </summary>
        public CHILD GetOrAppendChild(string nodeName, string key)
        {
            XmlElement node = E.SelectSingleNode(nodeName + "[@Name='" + key + "']") as XmlElement;
            if (node != null)
                return node.Convert<CHILD>();
            CHILD child = AppendChild(nodeName);
            child.SetAttr("Name", key);
            return child;
        }

        public CHILD SelectSingleNode(string xpath)
        {
            // The as cast turns non-element matches, such as attributes or text, into null before
            // Convert.
            return (E.SelectSingleNode(xpath) as XmlElement).Convert<CHILD>();
        }

        /// <summary>
        /// Non-element nodes in the result are skipped.
        /// </summary>
        public IEnumerable<CHILD> SelectNodes(string xpath)
        {
            foreach (var xe in E.SelectNodes(xpath).OfType<XmlElement>())
                yield return xe.Convert<CHILD>();
        }

        #region Weak Methods. 它们不会产生强类型。适合于本体解释器使用。

        /// <summary>
        /// Creates a sibling in this element's parent, so this element must have one; InsertAfter
        /// does the same after it.
        /// </summary>
        public CHILD InsertBefore(string childName)
        {
            XmlElement ce = CreateElement(childName);
            E.ParentNode.InsertBefore(ce, E);
            return ce.Convert<CHILD>();
        }

        public CHILD InsertAfter(string childName)
        {
            XmlElement ce = CreateElement(childName);
            E.ParentNode.InsertAfter(ce, E);
            return ce.Convert<CHILD>();
        }

        public CHILD Import(ElmBase newItem)
        {
            XmlElement node = ImportElement(newItem);
            E.AppendChild(node);
            return node.Convert<CHILD>();
        }

        #endregion

        #region 应用：清除
 
        /// <summary>
        /// A null predicate clears all children through the base. Otherwise the next sibling is
        /// read before a match is removed, so the removal does not cut the walk short. Only direct
        /// children are checked.
        /// </summary>
        public void RemoveChildren(Func<CHILD, bool> predicate)
        {
            if (predicate == null)
            {
                base.RemoveChildren();
            }
            else
            {
                CHILD child = this.FirstChild;
                while (child != null)
                {
                    var next = child.NextSibling.Convert<CHILD>();
                    if (predicate(child))
                        child.Remove();
                    child = next;
                }
            }
        }

        /// <summary>
        /// Filters the direct children like RemoveChildren, then recurses into each remaining child
        /// through an array snapshot, so the predicate applies at every depth. With a null
        /// predicate everything is already gone and the recursion finds nothing.
        /// </summary>
        public void RemoveAllChildren(Func<CHILD, bool> predicate)
        {
            if (predicate == null)
            {
                base.RemoveChildren();
            }
            else
            {
                CHILD child = this.FirstChild;
                while (child != null)
                {
                    var next = child.NextSibling.Convert<CHILD>();
                    if (predicate(child))
                        child.Remove();
                    child = next;
                }
            }
            foreach (CHILD child in this.ToArray())
                child.Convert<ElmChild<CHILD>>().RemoveAllChildren(predicate);
        }
        #endregion
    }
}
