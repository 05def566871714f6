/*
 * Typed wrappers over PkElm: RootElm<ELM> and ElmList<ELM> narrow enumeration, navigation and
 * cloning to ELM by casting base results, and both override BuildSub so child nodes are built as
 * ELM. PkList is a RootElm of plain PkElm that can be created from inner XML text or from the XML
 * of existing elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace BelsaVo
{
    public class RootElm<ELM> : PkElm, IEnumerable<ELM> where ELM : PkElm
    {
        public RootElm(Builder bb) : base(bb) { }

        public IEnumerator<ELM> GetEnumerator()
        {
            foreach (var x in OfType<ELM>()) yield return x;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var x in OfType<ELM>()) yield return x;
        }
        protected override PkElm BuildSub(SubBuilder bb)
        {
            return bb.BuildCore<ELM>();
        }

        /// <summary>
        /// These hide the base properties and cast the result, so a sibling of another type throws
        /// InvalidCastException while a null sibling stays null.
        /// </summary>
        public new ELM PrevSibling { get { return (ELM)base.PrevSibling; } }
        public new ELM NextSibling { get { return (ELM)base.NextSibling; } }

        /// <summary>
        /// Each read calls Load again with the default node name of ELM.
        /// </summary>
        public static ELM Empty { get { return RootElm<ELM>.Load(typeof(ELM).DefNodeName()); } }
        public static new ELM Load(RootBuilder rb) { return PkElm.Load<ELM>(rb); }
        public ELM Clone() { return base.Clone<ELM>(null); }
        public new ELM CloneDoc() { return (ELM)base.CloneDoc(); }
    }

    public class PkList : RootElm<PkElm>, IEnumerable<PkElm>, IEnumerable
    {
        /// <summary>
        /// The inner XML is wrapped in a &lt;PkList&gt; root; a null argument concatenates as
        /// empty, giving "&lt;PkList&gt;&lt;/PkList&gt;".
        /// </summary>
        public static PkList LoadInner(String innerXml = null) { return PkElm.Load<PkList>("<PkList>" + innerXml + "</PkList>"); }
        public static PkList LoadInner(IEnumerable<PkElm> list) { return PkElm.Load<PkList>("<PkList>" + list.XmlTexts() + "</PkList>"); }
        public PkList(Builder bb) : base(bb) { }
        /// <summary>
        /// The two enumerators differ: the generic one walks OfPath("*"), the non-generic one casts
        /// each entry of Items to PkElm.
        /// </summary>
        IEnumerator<PkElm> IEnumerable<PkElm>.GetEnumerator()
        {
            foreach (var e in OfPath("*")) yield return e;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (PkElm e in Items) yield return e;
        }
    }

    public class ElmList<ELM> : PkElm, IElmList, IEnumerable<ELM> where ELM : PkElm
    {
        public ElmList(Builder bb) : base(bb) { }


        /// <summary>
        /// Count makes a full pass through the non-generic enumerator on every read.
        /// </summary>
        public int Count { get { return ((IEnumerable)this).OfType<ELM>().Count(); } }
        [Obsolete("不支持的属性！")]
        public new IEnumerable<ELM> Children { get { return ((IEnumerable)this).OfType<ELM>(); } }
        public ELM ByName(String name) { return base.ByName<ELM>(name); }
        public new ELM this[String name] { get { return (ELM)base[name]; } }
        public new ELM FirstChild { get { return (ELM)base.FirstChild; } }
        public new ELM LastChild { get { return (ELM)base.LastChild; } }
        public new ELM Append(SubBuilder eb) { return (ELM)base.Append(eb); }
        public void RemoveChildren(Func<ELM, Boolean> predicate) { base.RemoveChildren(e => predicate((ELM)e)); }
        IEnumerator<ELM> IEnumerable<ELM>.GetEnumerator() { foreach (var elm in ((IEnumerable)this).OfType<ELM>()) yield return elm; }
        /// <summary>
        /// The foreach casts each entry of Items to ELM, so a non-ELM entry throws; Count, Children
        /// and the generic enumerator all enumerate through this method.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (ELM e in Items) yield return e;
        }
        /// <summary>
        /// Children built while loading are created as ELM through BuildCore.
        /// </summary>
        protected override PkElm BuildSub(SubBuilder bb)
        {
            return bb.BuildCore<ELM>();
        }

        public new ElmList<ELM> CloneDoc() { return (ElmList<ELM>)base.CloneDoc(); }
    }

}
