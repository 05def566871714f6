/*
 * Converts between element wrapper types and builds packet lists from elements.
 */
using BelsaVo;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace BelsaVo
{
    public static class ElmBaseEx
    {
        /// <summary>
        /// 如果类型不对，则用该指针构造新的所要的类型
        /// </summary>
        public static ELM Convert<ELM>(this ElmBase elm) where ELM : ElmBase, new()
        {
            // A null input gives null, and an instance already of type ELM is returned as is.
            // Otherwise a new ELM wraps the same underlying XmlElement, so changes through either
            // wrapper affect one node.
            if (elm == null) return default(ELM);
            var r = elm as ELM;
            if (r != null) return r;
            r = new ELM();
            r.E = elm.E;
            return r;
        }

        /// <summary>
        /// 如果类型不对，则用该指针构造新的所要的类型
        /// </summary>
        public static ELM Convert<ELM>(this XmlElement xe) where ELM : ElmBase, new()
        {
            // Always creates a new wrapper, even if one already exists for xe.
            if (xe == null) return default(ELM);
            var r = new ELM();
            r.E = xe;
            return r;
        }

        public static PkList ToPkList(this IEnumerable<ElmBase> list)
        {
            // Starts from an empty list and imports each element in enumeration order.
            var rt = PkList.FromXml(null);
            list.ForEach(e =>
            {
                rt.Import(e);
            });
            return rt;
        }
    }
}
