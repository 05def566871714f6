/*
 * Wraps HTML elements, registers HtmlDoc as their document type and enumerates child nodes through
 * the sibling chain.
 */
using BelsaVo;
using System.Collections.Generic;

namespace BelsaVo
{
    public class HtmlElm : ElmBase<HtmlElm>
    {
        static HtmlElm()
        {
            DocFactory.Register<HtmlElm, HtmlDoc>();
        }

        public class HtmlDoc : GsDoc
        { }

        /// <summary>
        /// Parses a new minimal document on every access, so callers never share one instance.
        /// </summary>
        public static HtmlElm Empty { get { return FromXml("<!DOCTYPE HTML><html><head /><body /></html>"); } }

        public HtmlElm Head { get { return this["head"]; } }

        public HtmlElm Body { get { return this["body"]; } }

        public override IEnumerator<HtmlElm> GetEnumerator()
        {
            // Walks FirstChild and then each NextSibling until null, so the order is document
            // order of direct children only.
            var e = FirstChild;
            while (e != null)
            {
                yield return e;
                e = e.NextSibling;
            }
        }
    }
}
