/*
 * Strongly typed wrapper over an XmlElement: ELM is the element's own type, CHILD the type its
 * children are converted to and ROOT the type of the document element. Navigation, cloning and
 * insertion act on the underlying element E and convert results back to these types, while the
 * static loaders forward to the non-generic ElmBase with ROOT. ElmBase<ELM> covers the common case
 * where all three types are the same.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
namespace BelsaVo
{
    public class ElmBase<ELM, CHILD, ROOT> : ElmChild<CHILD>
        where ELM : ElmBase<ELM, CHILD, ROOT>, new()
        where CHILD : ElmBase, new()
        where ROOT : ElmBase, new()
    {
        /// <summary>
        /// A plain cast, which throws if the instance is not actually an ELM.
        /// </summary>
        public static implicit operator ELM(ElmBase<ELM, CHILD, ROOT> eb)
        {
            return (ELM)eb;
        }

        public ELM Parent { get { return (ELM)base.Parent; } }

        public ROOT DocElement{ get { return E.OwnerDocument.DocumentElement.Convert<ROOT>(); } }

        #region 复制
        /// <summary>
        /// Builds a new root from this element's OuterXml text, not from the live node.
        /// </summary>
        public ELM Clone()
        {
            return DocFactory.CreateRoot(typeof(ELM), this.OuterXml).Convert<ELM>();
        }

        /// <summary>
        /// Copies the whole document, then finds the matching element in the copy by its path of
        /// child indexes. An element that is child 2 of the root's child 0 gives positions [0, 2],
        /// followed with Child(0) then Child(2). The upward walk stops when Index is negative,
        /// which is treated as the root.
        /// </summary>
        public ELM CloneDocument()
        {
            Type t = typeof(ELM);

            ELM eRoot = DocFactory.CreateRoot(t, DocElement.OuterXml).Convert<ELM>();
            List<int> positions = new List<int>();

            ElmBase node = this;
            int n;
            while ((n = node.Index) >= 0)
            {
                positions.Insert(0, n);
                node = node.Parent;
            }

            ElmBase eb = eRoot;
            foreach (int pos in positions)
                eb = eb.Child(pos);
            return eb.Convert<ELM>();
        }
        #endregion


        #region 括展遍历功能

        public ELM NextSibling
        {
            get
            {
                return 直至XmlElement(E.NextSibling).Convert<ELM>();
            }
        }
        /// <summary>
        /// Lazily follows NextSibling until it yields null; PrevSiblings works the same way
        /// backwards.
        /// </summary>
        public IEnumerable<ELM> NextSiblings
        {
            get
            {
                ELM sibling = NextSibling;
                while (sibling != null)
                {
                    yield return sibling;
                    sibling = sibling.NextSibling;
                }
            }
        }
        public ELM PrevSibling
        {
            get
            {
                return 前一个XmlElement(E.PreviousSibling).Convert<ELM>();
            }
        }
        public IEnumerable<ELM> PrevSiblings
        {
            get
            {
                ELM sibling = PrevSibling;
                while (sibling != null)
                {
                    yield return sibling;
                    sibling = sibling.PrevSibling;
                }
            }
        }
        #endregion

        #region 功能方法

        /// <summary>
        /// The leading // makes the search cover the whole document, not only this element's
        /// descendants.
        /// </summary>
        public CHILD GetElementById(string id)
        {
            return SelectSingleNode("//*[@id='" + id + "']");
        }

        #region Weak Methods. 它们不会产生强类型。

        /// <summary>
        /// Places the imported node as a sibling just before this element, so this element must
        /// have a parent; ImportAfter does the same after it.
        /// </summary>
        public ELM ImportBefore(ElmBase newItem)
        {
            XmlElement node = ImportElement(newItem);
            E.ParentNode.InsertBefore(node, E);
            return node.Convert<ELM>();
        }

        public ELM ImportAfter(ElmBase newItem)
        {
            XmlElement node = ImportElement(newItem);
            E.ParentNode.InsertAfter(node, E);
            return node.Convert<ELM>();
        }

        #endregion
        #endregion

        #region 构造方法
        /// <summary>
        /// The static loaders return ROOT, so calling them through any element type gives the
        /// document-element type.
        /// </summary>
        public static ROOT LoadAsWritable(string xmlFileName)
        {
            return ElmBase.LoadAsWritable<ROOT>(xmlFileName);
        }

        public static ROOT LoadAsReadOnly(string xmlFileName)
        {
            return ElmBase.LoadAsReadOnly<ROOT>(xmlFileName);
        }

        public static ROOT FromXml(string xmlText)
        {
            return ElmBase.FromXml<ROOT>(xmlText);
        }

        public static ROOT FromStream(Stream stream)
        {
            return ElmBase.FromStream<ROOT>(stream);
        }

        /// <summary>
        /// Reads from the assembly that defines Gbl.MainForm's type, so MainForm must be set first.
        /// </summary>
        public static ROOT FromEmbeddedResource(string path)
        {
            return FromStream(Gbl.MainForm.GetType().Module.Assembly.GetManifestResourceStream(path));
        }

        /// <summary>
        /// 以指定的节点名构造一个XML节点元素对象
        /// </summary>
        public static ROOT CreateAsEmpty(string rootName)
        {
            return ElmBase.CreateAsEmpty<ROOT>(rootName);
        }
        #endregion

        #region 从IEnumerator<ELM>扩展的对象。

        /// <summary>
        /// A snapshot of the child elements at the time of the call.
        /// </summary>
        public List<CHILD> ToList()
        {
            return new List<CHILD>(this);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        protected List<CHILD> _Debug子节点和复杂属性信息 { get { return ToList(); } }
        #endregion
    }

    public class ElmBase<ELM> : ElmBase<ELM, ELM, ELM>
        where ELM : ElmBase<ELM>, new()
    {
        public T Construct<T>()
            where T : IElmConstructor<ELM>, new()
        {
            T o = default(T) == null ? Activator.CreateInstance<T>() : new T();
            o.Construct((ELM)this);
            return o;
        }
    }
}
