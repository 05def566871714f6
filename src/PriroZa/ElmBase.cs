/*
 * Wraps an XmlElement so that callers get typed attribute access, path-based navigation, editing
 * and XML loading. A wrapper holds only its element, and navigation builds a new wrapper for each
 * node it reaches, so `==` compares the wrapped elements rather than the wrapper objects.
 * Attribute and node paths use '.' to step to a child by its Name attribute and ':' to step to a
 * child by element name. Names that satisfy IsXml are written as child elements, not XML
 * attributes. The nested DocFactory picks the XmlDocument subclass used to load or clone each
 * element type, and two of the loaders then run brace-placeholder substitution passes over the
 * loaded tree.
 */
using System;
using System.Linq;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BelsaVo
{
    public abstract class ElmBase
    {
        /// <summary>
        /// DocBase具有多种子类型，依赖于元素类型，使用一个静态工厂来创建不同类型Doc
        /// </summary>
        protected static class DocFactory
        {
            /// <summary>
            /// Maps each registered element type to the document type that must be created for it.
            /// The dictionary is static, so every registration is shared for the life of the
            /// process, and CreateDoc reads it.
            /// </summary>
            private static Dictionary<System.Type, System.Type> DocList = new Dictionary<System.Type, System.Type>();
            /// <summary>
            /// 因为元素类继承反转了，现在只能在外部注册
            /// </summary>
            public static void Register<ELM, DOC>() where ELM:ElmBase<ELM>, new() where DOC:GsDoc, new()
            {
                // An element type is refused when it has a property named Root whose type derives
                // from ElmBase. The following ContainsKey check makes a second registration of the
                // same element type throw rather than overwrite the first.
                if (typeof(ELM).GetMember("Root").OfType<PropertyInfo>().Any(p => typeof(ElmBase).IsAssignableFrom(p.PropertyType)))
                {
                    throw Gbl.Exception("不允许注册SubElm类型的元素！");
                }
                System.Type SubElmClass = typeof(ELM);
                if (DocList.ContainsKey(SubElmClass))
                {
                    throw Gbl.Exception();
                }
                DocList.Add(SubElmClass, typeof(DOC));
            }
            /// <summary>
            /// Resolves the document type in stages. An exact registration wins first. Otherwise
            /// the first registered key in dictionary enumeration order that either is a base of
            /// the requested type, or is a type that the requested type's DocElement property type
            /// is assignable to, is used. If nothing matches, a plain GsDoc is returned. The chosen
            /// type is built through its parameterless constructor.
            /// </summary>
            public static System.Xml.XmlDocument CreateDoc(System.Type type)
            {
                Func<System.Type, System.Xml.XmlDocument> invoke = t => (System.Xml.XmlDocument)t.GetConstructor(new System.Type[0]).Invoke(null);
                // Tests the requested type, not the key t: it is true when the requested type has
                // a DocElement property whose type can be assigned to t.
                Func<System.Type, bool> 存在根节点引用 = t => type.GetMember("DocElement").OfType<PropertyInfo>().Any(i => t.IsAssignableFrom(i.PropertyType));
                if (DocList.ContainsKey(type))
                {
                    return invoke(DocList[type]);
                }
                foreach (System.Type t in DocList.Keys)
                {
                    if (t.IsAssignableFrom(type))
                    {
                        return invoke(DocList[t]);
                    }
                    if (存在根节点引用(t))
                    {
                        return invoke(DocList[t]);
                    }
                }
                return new GsDoc();
            }
            /// <summary>
            /// LoadXml throws on malformed text. On success the new document's root element is
            /// returned, already owned by the factory-chosen document type.
            /// </summary>
            public static System.Xml.XmlElement CreateRoot(System.Type type, string xml)
            {
                System.Xml.XmlDocument doc = CreateDoc(type);
                doc.LoadXml(xml);
                return doc.DocumentElement;
            }
        }
        private XmlElement _E;
        /// <summary>
        /// 检查元素所使用的Doc类型是否正确，设计是否存在错误，调试阶段使用
        /// </summary>
        public bool Debug检查文档类型正确性
        {
            get
            {
                // Builds a fresh document on every read only to learn its type. The result is true
                // when the factory would fall back to GsDoc, or when it would pick exactly the
                // type of the document that currently owns this element.
                System.Type docType = DocFactory.CreateDoc(this.GetType()).GetType();
                return docType == typeof(GsDoc) || docType == E.OwnerDocument.GetType();
            }
        }


        /// <summary>
        /// Two wrappers are equal when they wrap the same XmlElement instance, even if separate
        /// navigation calls created them. Two nulls are equal, and null is never equal to a
        /// non-null wrapper.
        /// </summary>
        public static bool operator ==(ElmBase e1, ElmBase e2)
        {
            if (object.ReferenceEquals(e1, null))
            {
                return object.ReferenceEquals(e2, null);
            }
            if (object.ReferenceEquals(e2, null))
            {
                return false;
            }
            return object.ReferenceEquals(e1.E, e2.E);
        }
        public static bool operator !=(ElmBase e1, ElmBase e2)
        {
            if (object.ReferenceEquals(e1, null))
            {
                return !object.ReferenceEquals(e2, null);
            }
            if (object.ReferenceEquals(e2, null))
            {
                return true;
            }
            return !object.ReferenceEquals(e1.E, e2.E);
        }
        public override bool Equals(object obj)
        {
            return obj is ElmBase && this == (ElmBase)obj;
        }
        /// <summary>
        /// Uses the wrapped element, so the hash agrees with `==`. It throws when no element is
        /// set.
        /// </summary>
        public override int GetHashCode()
        {
            return E.GetHashCode();
        }
        /// <summary>
        /// Fallback lookup. The type name of this wrapper selects a name table in
        /// EditableChineseAttrNamesCollection, the table maps the requested name to a second name,
        /// and that second name is read through AttrCore. A null at either lookup step gives null.
        /// </summary>
        private string ChineseAttrValue(string engAttrName)
        {
            NameCollection<string> typeNames = ElmBase.EditableChineseAttrNamesCollection[Gbl.GetTypeName(this)];
            if (typeNames == null)
            {
                return null;
            }
            string cHAttrName = typeNames[engAttrName];
            if (cHAttrName == null)
            {
                return null;
            }
            return AttrCore(this.E, cHAttrName);
        }

        /// <summary>
        /// 将元素类型映射到可编辑的中文属性映射表
        /// </summary>
        protected static NameCollection<NameCollection<string>> EditableChineseAttrNamesCollection = new NameCollection<NameCollection<string>>();

        /// <summary>
        /// 遍历当前元素的子元素
        /// </summary>
        public IEnumerable<ElmBase> Children
        {
            get
            {
                // Walks through FirstChild/NextSibling, so text, comment and whitespace nodes are
                // skipped. Child elements that hold IsXml-named attributes are still yielded,
                // unlike in Count.
                for (ElmBase elm = this.FirstChild; elm != null; elm = elm.NextSibling)
                {
                    yield return elm;
                }
                yield break;
            }
        }
        public IEnumerable<ELM> ChildrenOf<ELM>() where ELM : ElmBase, new()
        {
            for (ElmBase elm = this.FirstChild; elm != null; elm = elm.NextSibling)
            {
                // Each child is passed through Convert<ELM>. No filtering by element name or type
                // is done.
                yield return elm.Convert<ELM>();
            }
            yield break;
        }

        /// <summary>
        /// 获取元素类型元素所引用的Doc
        /// </summary>
        public GsDoc Doc
        {
            // Casts the owner document, so this throws InvalidCastException when the element
            // belongs to a document that is not a GsDoc.
            get { return (GsDoc)this.E.OwnerDocument; }
        }

        public XmlElement E
        {
            get
            {
                return _E;
            }
            protected internal set
            {
                _E = value;
            }
        }

        //添加扩展数据
        public object ExtData
        {
            // Stored in the owning document's ExtDatas dictionary and keyed by the XmlElement.
            // Every wrapper of the same element therefore sees the same value, and the value is
            // not carried over when the element is copied into another document.
            set
            {
                if (Doc.ExtDatas.ContainsKey(this.E))
                {
                    Doc.ExtDatas[this.E] = value;
                }
                else
                {
                    Doc.ExtDatas.Add(this.E, value);
                }
            }
            get
            {
                return Doc.ExtDatas.ContainsKey(this.E) ? Doc.ExtDatas[this.E] : null;
            }
        }
        /// <summary>
        /// Path separators shared by Attr, the indexer, Child and RemoveChild: '.' selects by Name
        /// attribute and ':' selects by element name.
        /// </summary>
        protected static char[] SearchPathChars = new char[] { '.', ':' };
        /// <summary>
        /// 从属性得到其字符串值
        /// </summary>
        public string Attr(string attrName)
        {
            // Splits at the last separator and resolves the head part recursively. For example,
            // "A.B:W" splits at ':' into head "A.B", which is resolved with this["A.B"]. The
            // indexer then splits at '.', takes Child("A") (the child with Name='A'), and selects
            // its child element B. Finally W is read from B.
            int p = attrName.LastIndexOfAny(SearchPathChars);
            if (p < 0)
            {
                // The name-table fallback is consulted only when the direct lookup yields null. An
                // attribute that is present but empty ("") is returned as it is.
                return AttrCore(this.E, attrName) ?? ChineseAttrValue(attrName);
            }
            string head = attrName.Substring(0, p);
            ElmBase onlyNode = attrName[p] == '.' ? Child(head) : this[head];
            return onlyNode == null ? null : onlyNode.Attr(attrName.Substring(p + 1));
        }
        /// <summary>
        /// 不支持英文转汉语的属性实现，底层实现，被其它查询属性实现调用
        /// </summary>
        protected static string AttrCore(XmlElement e, string attrName)
        {
            // Names starting with a lowercase 'l' or 'o' are read as the inner XML of the child
            // element of that name, not as an XML attribute. A missing child gives null.
            if (attrName.StartsWith("l"))
            {
                XmlElement subContent = e[attrName];
                return subContent == null ? null : subContent.InnerXml;
            }
            if (attrName.StartsWith("o"))
            {
                XmlElement subContent2 = e[attrName];
                return (subContent2 == null) ? null : subContent2.InnerXml;
            }
            return e.HasAttribute(attrName) ? e.GetAttribute(attrName) : null;
        }
        /// <summary>
        /// 查询元素的自身及父辈元素属性
        /// </summary>
        public string AttrAncestor(string attrName)
        {
            // Climbs one parent at a time until a value is found. The document element's
            // ParentNode is the XmlDocument, so Parent becomes null there and the recursion stops
            // with null.
            return Attr(attrName) ?? (this.Parent == null ? null : this.Parent.AttrAncestor(attrName));
        }
        /// <summary>
        /// 获取属性为隐藏元素
        /// </summary>
        public ElmBase AttrObj(string attrName)
        {
            // The named node found through the indexer acts as a container: its first element
            // child is returned, and null is returned when either the node or that child is
            // missing.
            ElmBase res = this[attrName];
            return (res == null) ? null : res.FirstChild;
        }
        public ELM AttrObj<ELM>(string attrName) where ELM : ElmBase, new()
        {
            return AttrObj(attrName).Convert<ELM>();
        }
        public ElmList<CHILD> AttrList<CHILD>(string attrName) where CHILD : ElmBase, new()
        {
            return this[attrName].Convert<ElmList<CHILD>>();
        }

        /// <summary>
        /// Goes through Attr, so paths and the name-table fallback count as well. An empty plain
        /// attribute still counts as present.
        /// </summary>
        public bool HasAttr(string name)
        {
            return Attr(name) != null;
        }
        public void SetAttr(string name, string val)
        {
            // Only the first ':' splits the name here, and '.' is not a separator. For example,
            // "Font:Size" finds or creates the child element Font and then sets Size on it. A name
            // with no ':' is written on this element.
            int p = name.IndexOf(':');
            if (p < 0)
            {
                // Null is checked before the IsXml branch. It leads to RemoveAttribute for the
                // given name.
                if (val == null)
                {
                    E.RemoveAttribute(name);
                    return;
                }
                // IsXml names keep their value as the inner XML of a child element of that name.
                // The element is created and appended on first use, and later sets overwrite its
                // content. An empty string therefore leaves an empty child element here.
                if (name.IsXml())
                {
                    XmlElement subContent = E[name];
                    if (subContent == null)
                    {
                        subContent = E.OwnerDocument.CreateElement(name);
                        E.AppendChild(subContent);
                    }
                    subContent.InnerXml = val;
                    return;
                }
                // For plain attributes an empty string removes the attribute, so after setting ""
                // the Attr method returns null rather than "".
                if (val == "")
                {
                    E.RemoveAttribute(name);
                    return;
                }
                E.SetAttribute(name, val);
                return;
            }
            string head = name.Substring(0, p);
            ElmBase headNode = this[head];
            if (headNode == null)
            {
                XmlElement headElm = this.CreateElement(head);
                E.AppendChild(headElm);
                // A missing head element is created and appended first, so the nested SetAttr
                // always has a node to write to.
                headNode = CreateCore(headElm);
            }
            headNode.SetAttr(name.Substring(p + 1), val);
        }
        public void RemoveAttr(string name)
        {
            // IsXml names are stored as child elements, so removing one means removing that child
            // element. Any other name is removed as an XML attribute.
            if (name.IsXml())
            {
                E.RemoveChild(E[name]);
                return;
            }
            E.RemoveAttribute(name);
        }
        public void SetInt(string name, int num)
        {
            // The number is formatted with ToString(), which uses the current culture. The Float
            // and Decimal setters below do the same.
            SetAttr(name, num.ToString());
        }
        public void SetFloat(string name, float num)
        {
            SetAttr(name, num.ToString());
        }
        public void SetDecimal(string name, decimal num)
        {
            SetAttr(name, num.ToString());
        }

        /// <summary>
        /// 是否存在当前属性且以字符串"true"返回？
        /// </summary>
        public bool Bool(string name)
        {
            return Parser.ToBool(Attr(name));
        }
        public bool BoolDefTrue(string name)
        {
            // A missing attribute counts as true. Only an attribute that is present is parsed.
            return !HasAttr(name) || Parser.ToBool(Attr(name));
        }
        public int Int(string name)
        {
            // A missing attribute gives 0. A present value is parsed with 0 as Parser.ToInt's
            // fallback argument.
            return HasAttr(name) ? Parser.ToInt(Attr(name), 0) : 0;
        }
        public int Int(string name, int defValue)
        {
            string s = Attr(name);
            // defValue applies only when the attribute is missing. A present but unparsable value
            // is still passed to Parser.ToInt with 0, not with defValue.
            return s == null ? defValue : Parser.ToInt(s, 0);
        }
        public float Float(string name)
        {
            return Parser.ToFloat(Attr(name), 0f);
        }
        public float Float(string name, float defValue)
        {
            string s = Attr(name);
            return s == null ? defValue : Parser.ToFloat(s, 0f);
        }
        public decimal Decimal(string name)
        {
            return Parser.ToDecimal(Attr(name));
        }
        public decimal Decimal(string name, decimal defValue)
        {
            string s = Attr(name);
            return s == null ? defValue : Parser.ToDecimal(Attr(name));
        }
        public Point Point(string name)
        {
            return Parser.ToPoint(Attr(name));
        }
        public PointF PointF(string name)
        {
            return Parser.ToPointF(Attr(name));
        }
        public Size Size(string name)
        {
            return Parser.ToSize(Attr(name));
        }
        public SizeF SizeF(string name)
        {
            return Parser.ToSizeF(Attr(name));
        }
        public Rectangle Rectangle(string name)
        {
            return Parser.ToRect(Attr(name));
        }
        public Font Font(string name)
        {
            // Falls back to FontHelper.Standard when the attribute is missing. A present value is
            // passed to FontHelper.CreateFrom.
            return HasAttr(name) ? BelsaVo.FontHelper.CreateFrom(Attr(name)) : FontHelper.Standard;
        }
        public XY Xy(string name)
        {
            string val = Attr(name);
            // A missing attribute gives XY.Pass, and XY.Parse is never called with null.
            return val != null ? XY.Parse(val) : XY.Pass;
        }
        public ENUM Enum<ENUM>(string name, ENUM defValue = default(ENUM))
        {
            return Parser.ToEnum<ENUM>(Attr(name), defValue);
        }
        public Rectangle Frame
        {
            get { return Parser.ToRect(Attr("Frame")); }
        }
        public PointF V2
        {
            get { return Vector2("V2"); }
        }
        public PointF Vector2(string name)
        {
            return Parser.ToPointF(Attr(name));
        }
        
        
        public string NodeName
        {
            get
            {
                if (E == null)
                {
                    return null;
                }
                return E.Name;
            }
        }
        /// <summary>
        /// Stored in the Name attribute, which is the key that Child(string) and the '.' path step
        /// search on. Assigning null or "" removes it.
        /// </summary>
        public string Key
        {
            get
            {
                return Attr("Name");
            }
            set
            {
                SetAttr("Name", value);
            }
        }

        /// <summary>
        /// 快速判断元素及属性相等的标识
        /// </summary>
        public int Id
        {
            // Reads and writes the ID attribute as an integer. A missing ID reads as 0.
            get
            {
                return Int("ID");
            }
            set
            {
                SetInt("ID", value);
            }
        }

        /// <summary>
        /// When IsMultiline is true the value lives in the element text, not in a Val attribute.
        /// The getter returns the trimmed, joined lines, while the setter writes raw text. Because
        /// XmlElement.InnerText replaces every child node, the setter also drops any
        /// stored-attribute child elements.
        /// </summary>
        public virtual string Val
        {
            get
            {
                return this.Bool("IsMultiline") ? InnerHtmlText : Attr("Val");
            }
            set
            {
                if (this.Bool("IsMultiline"))
                {
                    InnerText = value;
                    return;
                }
                SetAttr("Val", value);
            }
        }
        public string Text
        {
            get
            {
                return Attr("Text");
            }
        }
        public string Type
        {
            get
            {
                return Attr("Type");
            }
        }
        public string Help
        {
            get
            {
                return Attr("Help");
            }
        }
        public string AppPath
        {
            get
            {
                // Always reads AppPath from the document element, while the setter writes to this
                // element. A value set on a non-root element is therefore not what this getter
                // returns.
                return this.CreateCore(this.E.OwnerDocument.DocumentElement).Attr("AppPath");
            }
            set
            {
                SetAttr("AppPath", value);
            }
        }

        /// <summary>
        /// Gives the position among the parent's element children, with stored-attribute child
        /// elements counted too. The document element, which has no parent element, gives -1.
        /// </summary>
        public int Index
        {
            get
            {
                if (this.Parent == null)
                {
                    return -1;
                }
                int pos = 0;
                foreach (XmlElement ni in this.Parent.E.ChildNodes.OfType<XmlElement>())
                {
                    if (ni == this.E)
                    {
                        return pos;
                    }
                    pos++;
                }
                return -1;
            }
        }
        public int Count
        {
            get
            {
                // Counts only element children whose names are not IsXml, so child elements that
                // hold attributes are excluded.
                return E.ChildNodes.OfType<XmlElement>().Where(e => !e.Name.IsXml()).Count();
            }
        }
        public int AttrCount
        {
            get
            {
                // Counts XML attributes plus the child elements that hold IsXml-named attributes,
                // which together match the names listed by AttrNames.
                return E.Attributes.Count + E.ChildNodes.OfType<XmlElement>().Where(e => e.Name.IsXml()).Count();
            }
        }
        public string InnerHtmlText
        {
            get
            {
                // Splits on CR and LF, drops empty pieces, trims each remaining line and joins
                // them with StrJoinDirect. Indentation and blank lines from the stored text are
                // therefore lost.
                string[] val = E.InnerText.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                return val.StrJoinDirect(s => s.Trim());
            }
        }
        public string InnerText
        {
            get
            {
                // Removes a single leading CRLF, if there is one, and leaves the rest of the text
                // untouched.
                string s = E.InnerText;
                if (!s.StartsWith("\r\n"))
                {
                    return s;
                }
                return s.Substring(2);
            }
            set
            {
                E.InnerText = value;
            }
        }
        public string InnerXml
        {
            get
            {
                // An empty inner XML is reported as null. The setter maps null back to "", so
                // assigning the getter's value round-trips.
                string xml = E.InnerXml;
                if (xml == "")
                {
                    return null;
                }
                return xml;
            }
            set
            {
                this.E.InnerXml = (value ?? "");
            }
        }
        public string InnerXml编辑格式
        {
            get
            {
                if (InnerXml != null)
                {
                    return ElmBase.Get编辑格式Core(this.InnerXml);
                }
                return null;
            }
        }
        public string OuterXml
        {
            get
            {
                string xml = this.E.OuterXml;
                if (xml == "")
                {
                    return null;
                }
                return xml;
            }
        }
        public string OuterXml编辑格式
        {
            get
            {
                if (OuterXml != null)
                {
                    return ElmBase.Get编辑格式Core(this.OuterXml);
                }
                return null;
            }
        }
        #region 支持公开编辑的InnerXml和OuterXml格式
        /// <summary>
        /// Reformats XML text for editing. Each tag starts a line, nested content is indented two
        /// spaces per level, and text runs are trimmed line by line. The function recurses on each
        /// element's content and locates the matching close tag with 定位结束符. It indexes the text
        /// directly and does not parse it, so it expects well-formed input.
        /// </summary>
        public static string Get编辑格式Core(string src)
        {
            int ptr = 0;
            StringBuilder buf = new StringBuilder();
            while (true)
            {
                int p = src.IndexOf('<', ptr);
                if (p < 0)
                {
                    string leftText = src.Substring(ptr);
                    if (!string.IsNullOrWhiteSpace(leftText))
                    {
                        buf.Append(ElmBase.处理纯文本(leftText));
                    }
                    return buf.ToString();
                }
                // Every tag after the first is placed on its own line.
                if (ptr > 0)
                {
                    buf.Append("\r\n");
                }
                if (p > ptr)
                {
                    string segText = src.Substring(ptr, p - ptr);
                    if (!string.IsNullOrWhiteSpace(segText))
                    {
                        buf.Append(ElmBase.处理纯文本(segText) + "\r\n");
                    }
                }
                ptr = p;
                int p2 = src.IndexOf('>', ptr + 1);
                // For "<!" constructs a later "-->" is looked for, and the tag end moves to its
                // '>'. A comment containing '>' is therefore copied whole.
                if (src[ptr + 1] == '!' && src.IndexOf("-->", ptr) > 0) p2 = src.IndexOf("-->", ptr) + 2;
                string tagName = src.Substring(ptr, p2 - ptr + 1);
                buf.Append(tagName);
                if (src[ptr + 1] == '!')
                {
                    ptr = p2 + 1;
                }
                else
                {
                    // A self-closing tag has no content or close tag, so scanning continues right
                    // after it.
                    if (src[p2 - 1] == '/')
                    {
                        ptr = p2 + 1;
                    }
                    else
                    {
                        // The element name runs from after '<' up to the first space or '>', so
                        // any attributes are excluded.
                        string name = src.Substring(ptr + 1, src.IndexOfAny(new char[] { ' ', '>' }, ptr) - ptr - 1);
                        int k = ElmBase.定位结束符(src, name, p2 + 1);
                        string srcInner = src.Substring(p2 + 1, k - p2 - 1);
                        string innerXml = ElmBase.Get编辑格式Core(srcInner);
                        // Short content stays inline. For example, "<a>hi</a>" has inner text "hi"
                        // of length 2, which has no CRLF and does not start with '<', so the
                        // output is "<a>hi</a>". Longer or nested content is put on new lines,
                        // with every line prefixed by two extra spaces.
                        if (innerXml.Length < 20 && !innerXml.Contains("\r\n") && !innerXml.StartsWith("<"))
                        {
                            buf.Append(innerXml);
                        }
                        else
                        {
                            innerXml = "\r\n" + innerXml;
                            innerXml = innerXml.Replace("\r\n", "\r\n  ");
                            buf.Append(innerXml + "\r\n");
                        }
                        // The close tag is "</" + name + ">", which is name.Length + 3 characters
                        // long, and scanning resumes after it.
                        buf.Append(src.Substring(k, name.Length + 3));
                        ptr = k + name.Length + 3;
                    }
                }
            }
        }
        /// <summary>
        /// Drops blank lines, trims the rest and joins them with Gbl.AddMsgSeperateCR. The result
        /// is null when every line is blank, but the callers only pass text that is not whitespace.
        /// </summary>
        private static string 处理纯文本(string text)
        {
            string[] ss = text.Split(new char[] { '\r', '\n' });
            string s3 = null;
            foreach (string s4 in ss)
            {
                if (!string.IsNullOrWhiteSpace(s4))
                {
                    Gbl.AddMsgSeperateCR(ref s3, s4.Trim());
                }
            }
            return s3;
        }
        /// <summary>
        /// 从开始符开始定位与之匹配的结束符
        /// </summary>
        private static int 定位结束符(string src, string name, int ptr)
        {
            // Searches from ptr for "<name " or "<name>" (openings) and "</name>" (closings).
            // Openings that are not self-closed raise the nesting depth, and closings lower it.
            // The close tag seen at depth 0 is the match, and its absolute index is returned. If
            // no candidate remains, it throws.
            int nested = 0;
            string pattern = @"(\<" + name + @" |\<" + name + @"\>|\</" + name + @"\>)";
            while (true)
            {
                string src2 = src.Substring(ptr);
                Match match = System.Text.RegularExpressions.Regex.Match(src2, pattern);
                if (!match.Success)
                {
                    throw Gbl.Exception();
                }
                string s = match.Groups[0].Value;
                if (s.Contains('/'))
                {
                    if (nested == 0)
                    {
                        return match.Index + ptr;
                    }
                    nested--;
                }
                else
                {
                    // An opening whose '>' is directly preceded by '/' is self-closed and leaves
                    // the depth unchanged.
                    int gt = src2.IndexOf('>', match.Index);
                    if (gt < 1 || src2[gt - 1] != '/')
                    {
                        nested++;
                    }
                }
                // Moves past the matched name so that the next search starts after this
                // occurrence. match.Index is relative to the substring, so ptr is added.
                ptr += match.Index + name.Length;
            }
        }
        #endregion
        /// <summary>
        /// 继承本函数可以提供元素的子类型的创建，从而避免大量转换函数的重载
        /// </summary>
        protected virtual ElmBase CreateCore(XmlElement e)
        {
            // MemberwiseClone keeps the runtime subclass and every field, and only E is repointed.
            // Navigation therefore returns wrappers of the same type as this one. A null element
            // gives null, which ends loops such as Children at the last sibling. Subclasses may
            // override this.
            if (e == null)
            {
                return null;
            }
            ElmBase newElm = (ElmBase)MemberwiseClone();
            newElm.E = e;
            return newElm;
        }

        //畸形继承借助外部文档
        internal XmlElement CreateElement(string name)
        {
            return E.OwnerDocument.CreateElement(name);
        }

        /// <summary>
        /// 在于另一个文档中，移动元素到当前文档中
        /// </summary>
        internal XmlElement ImportElement(ElmBase item)
        {
            // Deep-imports a copy owned by this element's document. The source element stays in
            // its own document unchanged.
            return (E.OwnerDocument.ImportNode(item.E, true) as XmlElement);
        }

        /// <summary>
        /// 返回父元素
        /// </summary>
        public ElmBase Parent
        {
            get
            {
                // The document element's ParentNode is the XmlDocument, not an XmlElement, so the
                // parent of the root, or of a detached element, is null.
                return CreateCore(E.ParentNode as XmlElement);
            }
        }
        /// <summary>
        /// 查询父元素属性
        /// </summary>
        public string ParentAttr(string attrName)
        {
            ElmBase ParentElm = Parent;
            return ParentElm == null ? null : ParentElm.Attr(attrName);
        }

        /// <summary>
        /// 返回指定节点的类型，从自身开始沿祖先链查找
        /// </summary>
        public ELM AncestorElm<ELM>(string nodeName) where ELM : ElmBase, new()
        {
            return Ancestor(nodeName).Convert<ELM>();
        }
        public ElmBase Ancestor(string nodeName)
        {
            // The search starts with this element itself, so an element whose own name matches
            // returns itself.
            if (NodeName == nodeName)
            {
                return this;
            }
            return this.Parent == null ? null : this.Parent.Ancestor(nodeName);
        }

        #region 兄弟元素
        public ElmBase FirstChild
        {
            get
            {
                return CreateCore(直至XmlElement(E.FirstChild));
            }
        }
        public ElmBase NextSibling
        {
            get
            {
                return CreateCore(直至XmlElement(E.NextSibling));
            }
        }
        public ElmBase PrevSibling
        {
            get
            {
                return CreateCore(前一个XmlElement(E.PreviousSibling));
            }
        }
        public ElmBase LastChild
        {
            get
            {
                return CreateCore(前一个XmlElement(E.LastChild));
            }
        }
        /// <summary>
        /// Skips forward past text, comment and whitespace nodes to the next element, or to null.
        /// 前一个XmlElement does the same backward.
        /// </summary>
        protected XmlElement 直至XmlElement(XmlNode n)
        {
            return n == null ? null : (n as XmlElement ?? 直至XmlElement(n.NextSibling));
        }
        protected XmlElement 前一个XmlElement(XmlNode n)
        {
            return n == null ? null : (n as XmlElement ?? 前一个XmlElement(n.PreviousSibling));
        }
        #endregion

        /// <summary>
        /// With no separator the name is evaluated as XPath relative to this element, so a plain
        /// name selects the first child element with that name. A result that is not an element
        /// becomes null.
        /// </summary>
        public ElmBase this[string nodeName]
        {
            get
            {
                int p = nodeName.LastIndexOfAny(SearchPathChars);
                if (p < 0)
                {
                    return CreateCore(E.SelectSingleNode(nodeName) as System.Xml.XmlElement);
                }
                string head = nodeName.Substring(0, p);
                ElmBase onlyNode = (nodeName[p]) == '.' ? Child(head) : this[head];
                return onlyNode == null ? null : onlyNode[nodeName.Substring(p + 1)];
            }
        }

        /// <summary>
        /// 根据搜索路径返回一个后代元素,使用特殊属性Name作为key
        /// </summary>
        public ElmBase Child(string key)
        {
            int p = key.LastIndexOfAny(SearchPathChars);
            if (p < 0)
            {
                // Finds the first child element whose Name attribute equals key, with the key
                // placed inside a single-quoted XPath literal.
                return CreateCore(E.SelectSingleNode("*[@Name='" + key + "']") as System.Xml.XmlElement);
            }
            string head = key.Substring(0, p);
            ElmBase onlyNode = key[p] == '.' ? Child(head) : this[head];
            return onlyNode == null ? null : onlyNode.Child(key.Substring(p + 1));
        }
        public ElmBase Child(int pos)
        {
            // Indexes ChildNodes, which include text and comment nodes. A position that holds a
            // non-element node gives null.
            return CreateCore(E.ChildNodes[pos] as System.Xml.XmlElement);
        }
        public ElmBase Child(string key, string nodeName)
        {
            return CreateCore(E.SelectSingleNode(nodeName + "[@Name='" + key + "']") as XmlElement);
        }
        /// <summary>
        /// Depth-first, pre-order walk over all descendants. A child that fails the predicate is
        /// still searched below, and each node is converted to ELM before the test.
        /// </summary>
        public IEnumerable<ELM> FindAllChildren<ELM>(Func<ELM, bool> predicate) where ELM : ElmBase, new()
        {
            foreach (ElmBase item in this.Children)
            {
                ELM elm = item.Convert<ELM>();
                if (predicate(elm))
                {
                    yield return elm;
                }
                foreach (ELM ee in item.FindAllChildren(predicate))
                {
                    yield return ee;
                }
            }
        }

        /// <summary>
        /// 以标准的XPath语法获取当前元素的后代元素，返回一个单一的后代元素
        /// </summary>
        public ELM SelectSingleNode<ELM>(string xpath) where ELM : ElmBase, new()
        {
            return (E.SelectSingleNode(xpath) as XmlElement).Convert<ELM>();
        }
        /// <summary>
        /// 以标准的XPath语法获取当前元素的后代元素，返回一组后代元素
        /// </summary>
        public IEnumerable<ELM> SelectNodes<ELM>(string xpath) where ELM : ElmBase, new()
        {
            // Non-element results of the XPath, such as attributes or text, are skipped.
            foreach (XmlElement xe in E.SelectNodes(xpath).OfType<XmlElement>())
            {
                yield return xe.Convert<ELM>();
            }
            yield break;
        }
        public void Remove()
        {
            // Needs a parent element. On the document element Parent is null and the call throws.
            this.Parent.E.RemoveChild(this.E);
        }
        /// <summary>
        /// 去除下级元素，使用用相对搜索路径如Conn.Ads(自身不能参数)，图表中的XPath语法与之兼容，可用于：
        /// 1.安全的属性设置，因为可以移除不存在的切片元素
        /// 2.清除图表中的没有意义的占位元素
        /// </summary>
        /// <param name="childName"></param>
        /// <returns>是否发生实际移除操作</returns>
        public bool RemoveChild(string childName)
        {
            // Splits at the first separator. A leading separator (p == 0) makes the whole string
            // count as a leaf Name. For example, "Conn:Ads" finds Conn by element name and removes
            // its child with Name 'Ads'. If Conn is then left with no children and no attributes,
            // Conn is removed too. The '.' path does not prune this way.
            int p = childName.IndexOfAny(SearchPathChars);
            if (p > 0)
            {
                string tagName = childName.Substring(0, p);
                char x = childName[p];
                childName = childName.Substring(p + 1);
                if (x == ':')
                {
                    ElmBase tag = this[tagName];
                    if (tag == null)
                    {
                        return false;
                    }
                    if (!tag.RemoveChild(childName))
                    {
                        return false;
                    }
                    if (tag.Count == 0 && tag.AttrCount == 0)
                    {
                        tag.Remove();
                    }
                    return true;
                }
                else
                {
                    ElmBase tag = this.Child(tagName);
                    return tag != null && tag.RemoveChild(childName);
                }
            }
            else
            {
                ElmBase tag = this.Child(childName);
                if (tag == null)
                {
                    return false;
                }
                tag.Remove();
                return true;
            }
        }
        public void RemoveChildren()
        {
            // Stored-attribute child elements are kept. The list is copied with ToArray first
            // because removing nodes while enumerating ChildNodes would disturb the iteration.
            foreach (XmlElement child in E.ChildNodes.OfType<XmlElement>().Where(e => !e.Name.IsXml()).ToArray())
            {
                E.RemoveChild(child);
            }
        }
        public TElm Clone<TElm>() where TElm:ElmBase,new()
        {
            // Serializes and reparses into a new document of the factory type for TElm. The
            // wrapper is built with new TElm(), not CreateCore, so its runtime type is exactly
            // TElm and not that of this wrapper.
            XmlElement rootElementNew = DocFactory.CreateRoot(typeof(TElm), OuterXml);
            TElm newElm = new TElm();
            newElm.E = rootElementNew;
            return newElm;
        }
        public void CopyFrom(ElmBase org)
        {
            // Attributes that are empty in the source are passed as null, which removes them here.
            foreach (XmlAttribute se in org.E.Attributes)
            {
                this.SetAttr(se.Name, (se.Value == "") ? null : se.Value);
            }
            // Names that only this element has are removed. The list is materialized first because
            // removal changes AttrNames during enumeration.
            foreach (string sx in AttrNames.Where(s => !org.AttrNames.Contains(s)).ToArray())
            {
                this.RemoveAttr(sx);
            }
            // The inner XML is replaced wholesale, which also carries the source's child elements,
            // stored attributes included.
            this.InnerXml = org.InnerXml;
        }
        public bool ExchangeWithPreviousSibling()
        {
            // Only the directly adjacent node counts. If whitespace or a comment sits between two
            // elements, no swap happens and false is returned.
            XmlElement prevSibling = this.E.PreviousSibling as XmlElement;
            if (prevSibling == null)
            {
                return false;
            }
            XmlElement pnLeftNode = this.E.ParentNode as XmlElement;
            pnLeftNode.InsertBefore(this.E, prevSibling);
            return true;
        }
        public bool ExchangeWithNextSibling()
        {
            XmlElement prevSibling = this.E.NextSibling as XmlElement;
            if (prevSibling == null)
            {
                return false;
            }
            XmlElement pnLeftNode = this.E.ParentNode as XmlElement;
            pnLeftNode.InsertAfter(this.E, prevSibling);
            return true;
        }
        /// <summary>
        /// 用于树环境，获取树节点的简略描述
        /// </summary>
        public string GetInfo(int infoCount)
        {
            // The count covers every child node, text included. The first attribute shows only its
            // value, and later ones show name=value up to infoCount attributes in total. For
            // example, with infoCount 2 and attributes Name="A", W="5", H="3", the output is "Tag:
            // A, W=5", plus "(n)" when there are children.
            string info = this.E.Name;
            if (this.E.ChildNodes.Count > 0)
            {
                info = info + "(" + this.E.ChildNodes.Count + ")";
            }
            if (this.E.Attributes.Count == 0 || infoCount == 0)
            {
                return info;
            }
            info = info + ": " + this.E.Attributes[0].Value;
            for (int i = 1; i < this.E.Attributes.Count && i < infoCount; i++)
            {
                info = info + ", " + this.E.Attributes[i].Name + "=" + this.E.Attributes[i].Value;
            }
            return info;
        }
        /// <summary>
        /// 列出元素的属性与下级元素的名称
        /// </summary>
        public IEnumerable<string> AttrNames
        {
            // Lists XML attribute names first, then the names of child nodes that satisfy IsXml.
            // This is the same set that AttrCount counts.
            get
            {
                foreach (XmlAttribute xa in this.E.Attributes)
                {
                    yield return xa.Name;
                }
                foreach (XmlNode node in this.E.ChildNodes)
                {
                    if (node.Name.IsXml())
                    {
                        yield return node.Name;
                    }
                }
                yield break;
            }
        }
        public void Replace(ElmBase newItem)
        {
            //仅当在文当之间移入移出时
            XmlElement newE = this.ImportElement(newItem);
            // An imported copy takes this element's place, and this wrapper is repointed to it.
            // Other wrappers still hold the old, now detached element, and newItem is unchanged.
            this.E.ParentNode.ReplaceChild(newE, this.E);
            this.E = newE;
        }

        /// <summary>
        /// 目前用于修改节点名
        /// </summary>
        public void ReplaceNodeName(string newName)
        {
            // Rewrites the OuterXml text. For example, "<Old A=\"1\"><x/></Old>" with "New" gives
            // p=3, and Substring(4) keeps " A=\"1\"><x/></Old>" after "<New". The trailing
            // "</Old>" is found, its last 4 characters "Old>" are cut, and "New>" is appended. A
            // self-closing tag has no close tag and needs only the first step.
            int p = this.NodeName.Length;
            string oHead = "<" + newName + this.OuterXml.Substring((p + 1));
            if (oHead.EndsWith("</" + this.NodeName + ">"))
            {
                oHead = oHead.Substring(0, oHead.Length - p - 1) + newName + ">";
            }
            // The rewritten text is parsed as a GsElm root and then imported in place of this
            // element by Replace.
            var newItem = ElmBase<GsElm, GsElm, GsElm>.FromXml(oHead);
            this.Replace(newItem);

        }
        /// <summary>
        /// A missing value gives the literal null. Bool-typed names give 1 for "T" or "1" and 0
        /// otherwise, and numeric-typed names are passed through unquoted. Other values are quoted
        /// with single quotes doubled, so O'Neil becomes 'O''Neil'.
        /// </summary>
        public string SqlVal(string attrName)
        {
            string s = this.Attr(attrName);
            if (s == null)
            {
                return "null";
            }
            if (attrName.IsBool())
            {
                return s.In("T", "1") ? "1" : "0";
            }
            if (attrName.IsSql数值类型())
            {
                return s;
            }
            return "'" + s.Replace("'", "''") + "'";
        }
        public string SqlInsertTexts(string attrNames)
        {
            // Names are split on commas without trimming, so "A, B" looks up " B". The values are
            // joined with StrJoin.
            return attrNames.Split(',').StrJoin(SqlVal);
        }
        public string SqlUpdateTexts(string attrNames)
        {
            return attrNames.Split(',').StrJoin(s => s + "=" + this.SqlVal(s));
        }

        /// <summary>
        /// 查找每一层级的属性元素，获取其相对路径
        /// </summary>
        public string Xpath
        {
            get
            {
                // 获得当前节点的路径信息
                string path = NodeName + (this.HasAttr("Name") ? "[@Name=\"" + this.Key + "\"]" : null);
                if (this.Parent == null || this.Parent.NodeName.IsXml())
                {
                    return path;
                }
                return this.Parent.Xpath + "/" + path;
            }
        }

        /// <summary>
        /// 在调试器中，每一个图元都自动"跟踪"
        /// </summary>
        public bool Is内容Crc未改变
        {
            get
            {
                // Compares the stored value with the hash of the current inner XML. A stored 0 is
                // treated as absent, so it is true only when both the value and the inner XML are
                // absent, and false when exactly one of them is.
                int srcCrc = this.Int("内容Crc");
                string t = this.InnerXml;
                if (srcCrc == 0 || t == null)
                {
                    return (srcCrc == 0) == (t == null);
                }
                return this.InnerXml.GetHashCode() == srcCrc;
            }
        }
        /// <summary>
        /// 在调试器中，在每一个图元中都自动"跟踪"
        /// </summary>
        public void 重算内容Crc()
        {
            string s = this.InnerXml;
            // The hash is kept in an attribute, which does not change InnerXml, so the value stays
            // valid after it is stored. When there is no inner XML the attribute is removed.
            this.SetAttr("内容Crc", (s == null) ? null : s.GetHashCode().ToString());
        }

        /// <summary>
        /// Yields this element's attributes, then recurses through its children depth-first.
        /// Non-element children become null through the as cast and yield nothing.
        /// </summary>
        private static IEnumerable<XmlAttribute> EnumAllAttributes(XmlElement parent)
        {
            if (parent == null)
            {
                yield break;
            }
            foreach (XmlAttribute ne in parent.Attributes)
            {
                yield return ne;
            }
            foreach (XmlNode tn in parent.ChildNodes)
            {
                XmlElement te = tn as XmlElement;
                foreach (XmlAttribute ee in ElmBase.EnumAllAttributes(te))
                {
                    yield return ee;
                }
            }
            yield break;

        }
        public IEnumerable<XmlAttribute> AllAttributesWithParam()
        {
            IEnumerable<XmlAttribute> qq = ElmBase.EnumAllAttributes(this.E);
            // Keeps only attributes, anywhere in the subtree, whose value matches the Regex.大括号参数
            // pattern.
            foreach (var xa in qq.Where(a => System.Text.RegularExpressions.Regex.IsMatch(a.Value, Regex.大括号参数))) 
            {
                yield return xa;
            }
        }

        #region 参数覆盖

        public void SetParameter(string key, string val)
        {
            // Replaces "{key}" in attribute values throughout the subtree. Element text and
            // stored-attribute child content are not touched.
            string searchVal = "{" + key + "}";
            foreach (XmlAttribute x in ElmBase.EnumAllAttributes(this.E).Where(aa => aa.Value.Contains(searchVal)))
            {
                x.Value = x.Value.Replace(searchVal, val);
            }
        }
        /// <summary>
        /// 调整参数
        /// 可以是一部分属性，元素，或者整个请调器定义文档（如果作为分割文件归档）
        /// </summary>
        public void SetParameters(params string[] keyValList)
        {
            // Expects alternating key and value entries. With an odd count the last key has no
            // value and the index runs past the end.
            for (int i = 0; i < keyValList.Length; i += 2)
            {
                this.SetParameter(keyValList[i], keyValList[i + 1]);
            }
        }
        #endregion

        #region 反序列化
        public static ROOT LoadAsWritable<ROOT>(string xmlFileName) where ROOT : ElmBase, new()
        {
            // Unlike LoadAsReadOnly and FromStream, this loader runs neither substitution pass, so
            // braces stay in the loaded text.
            GsDoc doc = DocFactory.CreateDoc(typeof(ROOT)) as GsDoc;
            doc.Load(xmlFileName);
            return doc.DocumentElement.Convert<ROOT>();
        }
        public static ROOT LoadAsReadOnly<ROOT>(string xmlFileName) where ROOT : ElmBase, new()//读入以后不释放
        {
            GsDoc doc = DocFactory.CreateDoc(typeof(ROOT)) as GsDoc;
            doc.Load(xmlFileName);
            ROOT newRoot = doc.DocumentElement.Convert<ROOT>();
            // Placeholder passes run in a fixed order: system parameters first, then SubContents
            // replacement on the root.
            ElmBase.替换特殊全局变量(newRoot);
            ElmBase.替换大括号内容(newRoot);
            return newRoot;
        }
        public static ROOT FromXml<ROOT>(string xmlText) where ROOT:ElmBase,new()
        {
            // The document type comes from the factory, and no substitution passes run.
            return DocFactory.CreateRoot(typeof(ROOT), xmlText).Convert<ROOT>();
        }
        public static ROOT FromStream<ROOT>(System.IO.Stream stream) where ROOT : ElmBase, new()
        {
            GsDoc doc =DocFactory.CreateDoc(typeof(ROOT)) as GsDoc;
            doc.Load(stream);
            ROOT myRoot = doc.DocumentElement.Convert<ROOT>();
            ElmBase.替换特殊全局变量(myRoot);
            ElmBase.替换大括号内容(myRoot);
            return myRoot;
        }
        public static ROOT CreateAsEmpty<ROOT>(string rootName) where ROOT : ElmBase, new()
        {
            XmlDocument doc = DocFactory.CreateDoc(typeof(ROOT)) as GsDoc;
            // The new document contains only an empty root element of the given name, with no
            // substitution.
            doc.AppendChild(doc.CreateElement(rootName));
            return doc.DocumentElement.Convert<ROOT>();
        }
        
        #endregion

        public static void 替换特殊全局变量(ElmBase elm)
        {
            // Inner XML is rewritten first, then each plain attribute. A null result means there
            // were no braces, and the value is then left unwritten.
            string newXml = ElmBase.替换特殊全局变量Core(elm.InnerXml);
            if (newXml != null)
            {
                elm.InnerXml = newXml;
            }
            foreach (string attrName in elm.AttrNames)
            {
                if (!attrName.IsXml())
                {
                    string newVal = ElmBase.替换特殊全局变量Core(elm.Attr(attrName));
                    if (newVal != null)
                    {
                        elm.SetAttr(attrName, newVal);
                    }
                }
            }
        }
        protected static string 替换特殊全局变量Core(string src)
        {
            if (src == null)
            {
                return null;
            }
            // Non-greedy {…} matches. Each name is resolved through Get系统替换参数, and names that
            // resolve to null are left in place. Null is returned only when the text has no
            // braces, so callers can skip writing.
            MatchCollection mc = System.Text.RegularExpressions.Regex.Matches(src, @"\{(?<Val>.*?)\}");
            if (mc.Count == 0)
            {
                return null;
            }
            foreach (Match m in mc)
            {
                string name = m.Groups["Val"].Value;
                string val = name.Get系统替换参数();
                if (val != null)
                {
                    src = src.Replace("{" + name + "}", val);
                }
            }
            return src;
        }

        /// <summary>
        /// 用子元素内容替换当前根元素的大括号参数
        /// </summary>
        public static void 替换大括号内容(ElmBase root)//替换Xml中的子结构
        {
            // Finds the SubContents element and removes its exact OuterXml text from the root's
            // inner XML before substituting. The SubContents element is therefore absent after
            // InnerXml is reassigned.
            ElmBase elmNeedReplace = root["SubContents"];
            if (elmNeedReplace == null)
            {
                return;
            }
            string srcSubContents = elmNeedReplace.OuterXml;
            string myXml = root.InnerXml.Replace(srcSubContents, null);
            root.InnerXml = ElmBase.替换大括号内容Core(myXml, elmNeedReplace);
        }
        private static string 替换大括号内容Core(string txt, ElmBase subContents)
        {
            // After every replacement the search restarts from the beginning of the text, because
            // the text has changed. An unknown key moves on with NextMatch, and positional
            // parameters from the Par group fill "{0}", "{1}" and so on in the replacement.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(Regex.大括号参数);
            Match m = r.Match(txt);
            while (m.Success)
            {
                string key = m.Groups["Key"].Value;
                string val = m.Value;
                string[] pars = null;
                if (m.Groups["Par"].Value != null)
                {
                    pars = m.Groups["Par"].Value.Split(new char[] { ',' });
                }
                if (key.IsRes())
                {
                    // Keys that satisfy IsRes are replaced with a fixed prefix followed by the
                    // key, without consulting SubContents.
                    txt = txt.Replace(val, "http://aliyun.com/XXXXX/" + key);
                    m = r.Match(txt);
                    continue;
                }
                ElmBase sx = subContents.Child(key);
                if (sx == null)
                {
                    m = m.NextMatch();
                }
                else
                {
                    string st;
                    switch (sx.NodeName)
                    {
                        case "LinkVal":
                            st = sx.Val;
                            break;
                        case "LinkAttrs":
                            // For LinkAttrs the whole `LinkAttrs="…"` attribute text is replaced
                            // by the trimmed inner text, so several attributes can be injected at
                            // once.
                            val = "LinkAttrs=\"" + val + "\"";
                            st = sx.InnerText.Trim();
                            break;
                        case "InnerXml":
                            val = m.Groups[0].Value;
                            st = sx.InnerXml;
                            break;
                        case "InnerText":
                            st = sx.InnerText;
                            break;
                        case "InnerHtmlText":
                            st = sx.InnerHtmlText;
                            break;
                        default:
                            {
                                // For unrecognized node names the placeholder is replaced by the
                                // sub-element's full OuterXml.
                                val = m.Groups[0].Value;
                                st = sx.OuterXml;
                                break;
                            }
                    }
                    if (pars != null && st != null)
                    {
                        for (int i = 0; i < pars.Length; i++)
                        {
                            st = st.Replace("{" + i + "}", pars[i]);
                        }
                    }
                    txt = txt.Replace(val, st);
                    m = r.Match(txt);
                }
            }
            return txt;
        }

        public override string ToString()
        {
            // Output has the form Name(Key,count) or Name(count), followed by the attribute text.
            // That text is rebuilt in abbreviated form when it exceeds 100 characters, and is cut
            // to 117 characters plus "..." when it still exceeds 120.
            string res = this.E.Name;
            if (this.E.HasAttribute("Name"))
            {
                res = string.Concat(new string[]
                {
                    res,
                    "(",
                    this.E.GetAttribute("Name"),
                    (this.Count > 0) ? ("," + this.Count) : null,
                    ")"
                });
            }
            else
            {
                if (this.Count > 0)
                {
                    res = res + "(" + this.Count + ")";
                }
            }
            string text;
            if ((text = this.ToString属性文本(false)) != null)
            {
                if (text.Length > 100)
                {
                    text = this.ToString属性文本(true);
                }
                if (text.Length> 120)
                {
                    text = text.Substring(0, 117) + "...";
                }
            }
            return res + text;
        }
        /// <summary>
        /// Skips Name, which is already shown. In abbreviated mode stored-attribute XML values are
        /// cut at the first space and plain values longer than 30 characters become 27 characters
        /// plus "...". The result is null when there is nothing to list.
        /// </summary>
        private string ToString属性文本(bool 简略内容)
        {
            string res = null;
            foreach (string name in this.AttrNames)
            {
                if (!(name == "Name"))
                {
                    string val = this.Attr(name);
                    res += ((res == null) ? ": " : ", ");
                    if (简略内容)
                    {
                        if (name.IsXml())
                        {
                            int p = val.IndexOf(' ');
                            if (p > 0)
                            {
                                val = val.Substring(0, p) + "...";
                            }
                        }
                        else
                        {
                            if (val.Length > 30)
                            {
                                val = val.Substring(0, 27) + "...";
                            }
                        }
                    }
                    res = res + name + "=" + val;
                }
            }
            return res;
        }
    }
}
