/*
 * Wraps an XmlElement in a DynamicObject and keeps a parallel Items list of PkElm wrappers for its
 * child elements, so attribute reads, path searches and structural edits all go through one object
 * tree. Construction runs through a Builder. RootBuilder fills a PkDoc and binds its
 * DocumentElement. SubBuilder creates, imports or adopts a child element, places it in both the
 * XML and Items, and then wraps that child's own children through InitChildrenCore. The shown
 * structural edits update the XmlElement and Items together, and code that rewrites E directly
 * must call InitChildrenCore to resync. Attribute access is layered as dynamic members,
 * path-prefixed names, typed getters and binary blobs kept in the document's BinaryData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Dynamic;
using System.IO;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace BelsaVo
{
    /// <summary>
    /// 封装Xml的Element一级子节点，用于搜索此子节点(下称PK)及其子节点
    /// </summary>
    public partial class PkElm : DynamicObject
    {
        /// <summary>
        /// Free slot for any caller value; nothing in this class reads or writes it.
        /// </summary>
        public object Tag; //兼容字典/Key-Value

        #region 有关动态属性的内容
        //主要用于DD中的属性表达式，但也可以用于任何地方
        //属性仅支持.Net支持的数据类型e.g. string int float xy...
        //优先动态属性e.g. myJcx.ast 
        //Is***属性仅返回bool类型
        //支持Has***属性获取某属性是否存在
        //支持***List对象路径获取，返回IEnumerable<PkElm>，若无用[0]获取单个节点：myVar.编码条码List[0]
        //属性仅支持.Net支持的数据类型e.g. string int float xy...

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // An Is-prefixed member stores "T" when assigned true and removes the attribute when
            // assigned false. Any other name stores value.ToString(), and a null value removes the
            // attribute through SetAttrCore.
            string name = binder.Name;
            string val = (value == null) ? null : value.ToString();
            if (name.StartsWith("Is"))
            {
                if (value.GetType() != typeof(bool))
                    throw Gbl.Exception("Is前缀的属性仅接受布尔类型的数值！");
                SetAttr(name, true.Equals(value) ? "T" : null);
                return true;
            }
            // Names with a leading underscore are refused, so a dynamic member can never write
            // such an attribute.
            if (name.IndexOf("_") == 0) throw Gbl.Exception("不支持下划线开头的动态属性名称！");
            SetAttr(name, val);
            return true;
        }
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Prefix rules are tried in a fixed order: Is, then Has, then a List suffix, then a
            // one-letter type prefix, then a plain lookup. For example, myVar.HasColor tests
            // attribute Color, and myVar.iWidth returns Int("Width").
            string name = binder.Name;
            if (name.StartsWith("Is"))
            {
                result = Parser.ToBool(Attr(name));
                return true;
            }
            if (name.StartsWith("Has"))
            {
                result = (Attr(name.Substring(3)) != null);
                return true;
            }
            if (name.EndsWith("List")) //返回列表
            {
                // The name, shortened by the four characters of its List suffix through
                // LeftMinus(-4), is run as an XPath by OfPath. The result is lazy and may be
                // empty.
                result = OfPath(name.LeftMinus(-4));
                return true;
            }
            // Any remaining name starting with i, f or m is always read as Int, Float or Decimal
            // of the rest. So myVar.id yields Int("d"), and an attribute whose own name starts
            // with one of these letters cannot be read by that name here.
            switch (name[0])
            {
                case 'i': result = Int(name.Substring(1)); return true;
                case 'f': result = Float(name.Substring(1)); return true;
                case 'm': result = Decimal(name.Substring(1)); return true;
            }
            // Falls back to the attribute, then to the first child that matches the name as an
            // XPath. True is returned even when the result is null, so the binder never raises a
            // missing-member error.
            result = Attr(name);
            if (result == null) result = this[name];
            return true;
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            // Only a cast to the non-generic IEnumerable is handled, yielding the child wrappers
            // from Items; every other conversion goes to DynamicObject's default.
            if (binder.Type == typeof(IEnumerable)) { result = EnumItems(); return true; }
            return base.TryConvert(binder, out result);
        }

        /// <summary>
        /// A public GetEnumerator lets foreach run over a PkElm directly, as AddTypeHierarchy does.
        /// Both iterators walk Items, not the live XML.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (PkElm e in Items) yield return e;
        }
        private IEnumerable EnumItems()
        {
            foreach (PkElm e in Items) yield return e;
        }
        #endregion

        #region Get/SetAttribute for Custom Extend

        /// <summary>
        /// 译注：从XmlElement上获取属性，若无属性，返回null；而不是XmlElement的返回string.Empty
        /// </summary>
        protected virtual string AttrCore(string name) { return E.HasAttribute(name) ? E.GetAttribute(name) : null; }
        /// <summary>
        /// 获取自身属性内容
        /// 译注：内容的获取需要按Xpath搜索目标节点，同时强烈反对以"."号来搜索
        /// </summary>
        public string Attr(string name)
        {
            // The first of / @ # : . splits the name into a node lookup and a remaining attribute,
            // which is resolved recursively on the node found. For example, "Misc/Color" reads
            // Color on ByPath("Misc"), "Box@W" reads W on the child whose Name is Box, and "3#W"
            // reads W on ById("3"). A missing node gives null, and '.' throws.
            int ptr = name.IndexOfAny(SearchPathChars);
            // With no separator, this is a plain attribute on this element: null when absent, ""
            // when present but empty.
            if (ptr < 0) return AttrCore(name);
            string path = name.Left(ptr);
            string sub = name.Substring(ptr + 1);
            switch (name[ptr])
            {
                case '/':
                case ':': return ByPath(path)?.Attr(sub);
                case '@': return ByName(path)?.Attr(sub);
                case '#': return ById(path)?.Attr(sub);
                case '.': throw Gbl.Exception("不再支持以点号搜素节点！");
            }
            // Reached only if SearchPathChars gains a character that has no case in this switch.
            throw Gbl.Exception();
        }

        /// <summary>
        /// 测试当前节点是否存在某属性
        /// </summary>
        public bool HasAttr(string name)
        {
            // Goes through Attr, so path forms such as "Misc/Color" are accepted, and a present
            // but empty attribute counts as existing.
            return Attr(name) != null;
        }

        public string AttrAncestor(string name)
        {
            // Walks the Parent chain upward until some node has the attribute. It returns null
            // when none has it, including when called on the root.
            string rt = Attr(name);
            if (rt == null)
            {
                rt = Parent?.AttrAncestor(name);
            }
            return rt;
        }
        /// <summary>
        /// Lookup order used by conditions and templates. First come values injected at run time
        /// through Gbl.GetInstanceBool or Gbl.GetInstanceAttr, then the raw XML attribute read
        /// without path syntax. An Is name whose injected value is false or absent falls through to
        /// the XML attribute.
        /// </summary>
        public virtual string GetAttr(string name)
        {
            //1-内置属性(运行期间注入)
            if (name.StartsWith("Is"))
            {
                if (Gbl.GetInstanceBool(this, name, out bool b) && b)
                    return "T";
            }
            else if (Gbl.GetInstanceAttr(this, name, out string s) && s != null)
                return s;
            //2-Xml属性
            string t = AttrCore(name);
            // If the attribute is also missing and this node's Is保留括号 flag is true, any name
            // resolves to the marker "保留括号". do替换 reads that marker as "leave the brace in place".
            if (t != null) return t;
            //3-根节点的某些属性提供预设默认值
            if (Bool("Is保留括号")) return "保留括号";
            //默认返回
            return null;
        }

        /// <summary>
        /// 用来判别现框条件属性是否满足要求。
        /// 
        /// </summary>
        /// <param name="exp">现框条件表达式</param>
        /// <returns>root: 条件成立与否---------result:条件是否有效果</returns>
        public virtual bool GetCond(string exp, out bool b)
        {
            // The return value says whether the condition applies, and b carries its truth.
            // Without '=', the expression is an optional '!' followed by an Is name. "!IsX" with
            // run-time value true gives b=false and returns true. With neither a run-time value
            // nor an attribute, "!IsX" gives b=true and returns true, while "IsX" gives b=false
            // and returns false.
            int pos = exp.IndexOf('=');
            if (pos < 0)
            {
                bool hasNot = exp.StartsWith("!");
                if (hasNot) exp = exp.Substring(1);
                if (!exp.StartsWith("Is")) throw Gbl.Exception("不支持的条件表达式：" + exp);
                //else
                if (Gbl.GetInstanceBool(this, exp, out b))
                {
                    if (hasNot) b = !b;
                    return true;
                }
                //else
                if (!HasAttr(exp)) { b = hasNot; return hasNot; }
                b = Bool(exp);
                if (hasNot) b = !b;
                return true;
            }
            //else
            string name = exp.Left(pos);
            string val = exp.Substring(pos + 1);
            if (name.EndsWith("!")) name = name.LeftMinus(-1);
            string attr = GetAttr(name);
            if (attr == null) { b = false; return false; }
            b = (attr == val);
            if (exp[pos - 1] == '!') b = !b;
            return true;
        }
        #endregion

        #region 特定类型获取属性的方式
        /// <summary>
        /// 获取“是否”属性值
        /// </summary>
        public bool Bool(string name) => Parser.ToBool(Attr(name));
        /// <summary>
        /// 获取“是否”节点属性值,无属性值返回true
        /// </summary>
        public bool BoolDefTrue(string name) => !HasAttr(name) || Parser.ToBool(Attr(name));

        /// <summary>
        /// 获取整数属性值，若无属性值返回0
        /// </summary>
        public int Int(string name) => Parser.ToInt(Attr(name), 0);
        /// <summary>
        /// 获取整数属性值，若无属性值返回指定默认值
        /// </summary>
        public int Int(string name, int defValue) => Parser.ToInt(Attr(name), defValue);

        /// <summary>
        /// 获取浮点属性值
        /// </summary>
        public float Float(string name) => Parser.ToFloat(Attr(name), 0f);
        /// <summary>
        /// 获取浮点属性值
        /// </summary>
        public float Float(string name, float defValue)
        {
            // defValue is used only when the attribute is absent. A present value is passed to
            // Parser.ToFloat with 0 as its fallback, not defValue.
            string val = Attr(name);
            return val == null ? defValue : Parser.ToFloat(val, 0f);
        }

        /// <summary>
        /// 获取数目属性值，若无属性值返回zero
        /// </summary>
        public decimal Decimal(string name) => Parser.ToDecimal(Attr(name), decimal.Zero);
        /// <summary>
        /// 获取数目属性值，若无属性值返回指定默认值
        /// </summary>
        public decimal Decimal(string name,decimal defValue)
        {
            // Same split as Float: absence gives defValue, and present text is parsed with
            // decimal.Zero as the parser fallback.
            string val = Attr(name);
            return val == null ? defValue : Parser.ToDecimal(val, decimal.Zero);
        }

        /// <summary>
        /// 获取坐标属性值，若无属性值返回XY.Pass
        /// </summary>
        public XY Xy(string name)
        {
            // Absence maps to XY.Pass; present text goes to XY.Parse.
            string val = Attr(name);
            return val == null ? XY.Pass : XY.Parse(val);
        }

        /// <summary>
        /// 获取“枚举量字符串”，若无属性返回预设值
        /// </summary>
        public ENUM Enum<ENUM>(string name, ENUM defValue = default(ENUM))
            => Parser.ToEnum(Attr(name), defValue);
        #endregion 特定类型获取属性的方式

        #region Set Attribute/Insert/Update etc
        /// <summary>
        /// 设置不带路径的单层属性
        /// </summary>
        protected virtual void SetAttrCore(string name, string val)
        {
            // Null means remove, so every setter built on this can clear an attribute by passing
            // null. No path parsing happens at this level.
            if (val == null)
                E.RemoveAttribute(name);
            else
                E.SetAttribute(name, val);
        }

        /// <summary>
        /// 设置属性值
        /// </summary>
        /// <param name="name">属性名</param>
        /// <param name="val">属性值</param>
        /// <returns></returns>
        public PkElm SetAttr(string name, string val)
        {
            // Only '/' and ':' act as separators when writing, while Attr also accepts @ and #.
            // For "Misc/Color"="Red", ByPath("Misc") is used, or created through Append("Misc")
            // when missing. Setting null never creates the child. Deeper paths recurse on the
            // remainder, so "A/B/C" creates A and then B as needed.
            int ptr = name.IndexOfAny(new char[] { '/', ':' });
            if (ptr < 0)
            {
                SetAttrCore(name, val);
                return this;
            }
            string path = name.Left(ptr);
            name = name.Substring(ptr + 1);
            PkElm sub = ByPath(path);
            if (val == null)
            {
                if (sub != null) sub.SetAttr(name, null);
            }
            else
            {
                if (sub == null) sub = Append(path);
                sub.SetAttr(name, val);
            }
            return this;
        }
        /// <summary>
        /// 设置整数属性值
        /// </summary>
        public void SetInt(string name, int num) => SetAttrCore(name, num.ToString());
        /// <summary>
        /// 设置浮点属性值
        /// </summary>
        public void SetFloat(string name, float num) => SetAttrCore(name, num.ToString());
        /// <summary>
        /// 设置浮点属性值
        /// </summary>
        public void SetDecimal(string name, decimal num) => SetAttrCore(name, num.ToString());
        /// <summary>
        /// 设置“枚举量字符串”属性值
        /// </summary>
        public void SetEnum(string name, Enum e)
            => SetAttrCore(name, System.Convert.ToInt32(e) == 0 ? null : e.ToString());
        /// <summary>
        /// 设置“是否”属性值
        /// </summary>
        public void SetBool(string name, bool b) => SetAttrCore(name, b ? "T" : null);
        /// <summary>
        /// 移除属性
        /// </summary>
        public void RemoveAttr(string name) => SetAttrCore(name, null);
        /// <summary>
        /// 设置一批属性值
        /// </summary>
        public void SetAttr(StrDict pars)
        {
            // Each key goes through the path-aware SetAttr, so null values remove attributes and
            // "Sub/Attr" keys create children on demand.
            foreach (string key in pars.Keys)
                SetAttr(key, pars[key]);
        }
        #endregion Set Attribute/Insert/Update etc

        #region Properties about self/doc/parent
        /// <summary>
        /// 仅返回XML节点名
        /// </summary>
        public string NodeName { get => E.Name; }
        /// <summary>
        /// 获取“Name=”的属性值
        /// </summary>
        public string Name { get => AttrCore("Name"); }
        /// <summary>
        /// 获取“id=”的属性值
        /// </summary>
        public string Id { get => Attr("id"); }
        /// <summary>
        /// 获取“文本=或名称属性值=”
        /// </summary>
        public string TextOrName { get => AttrCore("Text") ?? Name; }
        /// <summary>
        /// Name, Type, TextOrName and the root extension properties read raw attributes through
        /// AttrCore, so no path syntax applies. Id goes through Attr.
        /// </summary>
        public string Type { get => AttrCore("Type"); }
        /// <summary>
        /// The first child element named Misc, or null.
        /// </summary>
        public PkElm Misc => ByPath("Misc");

        /// <summary>
        /// 根节点上扩展的属性
        /// </summary>
        public virtual string 编号 => AttrCore("编号");
        /// <summary>
        /// 根节点上扩展的属性
        /// </summary>
        public virtual string 名称 => AttrCore("名称");
        /// <summary>
        /// 根节点上扩展的属性
        /// </summary>
        public string 姓名 => AttrCore("姓名");
        /// <summary>
        /// 根节点上扩展的属性
        /// </summary>
        public string 名称或姓名 => 名称 ?? 姓名;

        public string Cmd => AttrCore("Cmd");
        /// <summary>
        /// A node counts as an error when its element is named Err or its Cmd attribute starts with
        /// '?'. Err(msg) builds the first kind.
        /// </summary>
        public bool IsErr => (NodeName == "Err") || (Cmd?.StartsWith("?") == true);
        public bool IsLoaded => Bool("IsLoaded");
        /// <summary>
        /// The setter uses the path-aware SetAttr; assigning null removes the attribute.
        /// </summary>
        public string AppPath { get => AttrCore("AppPath"); set => SetAttr("AppPath", value); }
        /// <summary>
        /// Null when the owning XmlDocument is not a PkDoc.
        /// </summary>
        public PkDoc Doc => E.OwnerDocument as PkDoc;
        /// <summary>
        /// Null for a root. SubBuilder sets it when a wrapper is created; RemoveChild and
        /// ReplaceCurrent clear it.
        /// </summary>
        public PkElm Parent { get; set; }
        /// <summary>
        /// The wrapped element. Only code inside PkElm, including the nested builders' OnFirstInit,
        /// can assign it.
        /// </summary>
        protected internal XmlElement E { get; private set; }
        /// <summary>
        /// 访问XmlDocument时，返回相对父节点的相对序列
        /// </summary>
        public int Index
        {
            // Position among siblings that share this node name, counted over Parent.Items. In
            // children A,B,A,A the third child is index 1. It fails on a root, where Parent is
            // null, and throws when this node is not in Parent.Items.
            get
            {
                string name = NodeName;
                int n = 0;
                foreach (PkElm e in Parent.Items)
                {
                    if (e.NodeName != name) continue;
                    if (e == this) return n;
                    n++;
                }
                throw Gbl.Exception();
            }
        }
        /// <summary>
        /// Raw position in Parent.Items regardless of name, or -1 when not found.
        /// </summary>
        public int IndexCore => Parent.Items.IndexOf(this);
        public int Count => Items.Count;
        /// <summary>
        /// FirstChild and LastChild read Items, so only wrapped element children count.
        /// </summary>
        public PkElm FirstChild => Count == 0 ? null : Items[0];
        public PkElm NextSibling
        {
            get
            {
                // Skips siblings whose node name differs; the Core variants below take the
                // adjacent item of any name.
                string name = NodeName;
                for (int i = Parent.Items.IndexOf(this) + 1; i < Parent.Count; i++)
                {
                    PkElm e = Parent.Items[i];
                    if (e != null && e.NodeName == name) return e;
                }
                return null;
            }
        }
        public PkElm NextSiblingCore
        {
            get
            {
                // For the last item, ix equals Parent.Count and null is returned.
                int ix = IndexCore + 1;
                if (Parent.Count == ix) return null;
                return Parent.Items[ix];
            }
        }
        public PkElm PrevSibling
        {
            get
            {
                // Mirror of NextSibling: it scans backwards for the nearest sibling with the same
                // node name.
                string name = NodeName;
                for (int i = Parent.Items.IndexOf(this) - 1; i >= 0; i--)
                {
                    PkElm e = Parent.Items[i];
                    if (e != null && e.NodeName == name) return e;
                }
                return null;
            }
        }
        public PkElm PrevSiblingCore
        {
            get
            {
                // For the first item, ix is -1 and null is returned.
                int ix = IndexCore - 1;
                if (ix < 0) return null;
                return Parent.Items[ix];
            }
        }
        public PkElm LastChild => Count == 0 ? null : Items[Count - 1];
        /// <summary>
        /// 依次返回前面所有兄弟节点
        /// </summary>
        public IEnumerable<PkElm> PrevSiblings
        {
            get
            {
                // Yields the nearest sibling first by following PrevSibling, so only same-named
                // siblings appear.
                for (PkElm e = PrevSibling; e != null; e = e.PrevSibling)
                    yield return e;
            }
        }
        /// <summary>
        /// 依次返回后面所有兄弟节点
        /// </summary>
        public IEnumerable<PkElm> NextSiblings
        {
            get
            {
                // Yields the nearest sibling first by following NextSibling; siblings with other
                // names are skipped.
                for (PkElm e = NextSibling; e != null; e = e.NextSibling)
                    yield return e;
            }
        }
        /// <summary>
        /// 向上搜索指定节点名称的PkElm
        /// </summary>
        public ELM AncestorElm<ELM>(string name = null) where ELM : PkElm
            => (ELM)Ancestor(name ?? ExtendedMethods.DefNodeName(typeof(ELM)));
        /// <summary>
        /// Strictly above this node: the node itself is never returned, even when its name matches.
        /// Returns null when no ancestor matches.
        /// </summary>
        public PkElm Ancestor(string nodeName)
        {
            if (Parent == null) return null;
            if (Parent.NodeName == nodeName) return Parent;
            return Parent.Ancestor(nodeName);
        }
        #endregion Properties

        #region Properties, for Access Sub PkElm
        /// <summary>
        /// 先序遍历所有后代节点, 并定位到xe
        /// </summary>
        /// <param name="xe"></param>
        /// <returns></returns>
        private PkElm GetChild(XmlElement xe)
        {
            // Maps an XmlElement back to its wrapper by a preorder search through Items. It
            // returns null when no wrapper below this node holds that element, for example after E
            // was edited directly without InitChildrenCore.
            foreach (var pk in Items)
            {
                if (pk.E == xe) return pk;
                PkElm target = pk.GetChild(xe);
                if (target != null) return target;
            }
            return null;
        }
        public IEnumerable<PkElm> OfPath(string xpath)
        {
            // Runs the XPath with E as context, then yields only matches that have a wrapper among
            // this node's descendants. A match on this node itself or outside its subtree, as from
            // "." or "..", is dropped. Each match costs one tree search.
            foreach (XmlElement xe in E.SelectNodes(xpath))
            {
                PkElm pk = GetChild(xe);
                if (pk != null) yield return pk;
            }
        }
        public IEnumerable<ELM> OfPath<ELM>(string xpath) where ELM : PkElm
        {
            // A direct cast, so a match wrapped in another type throws InvalidCastException.
            foreach (PkElm pk in OfPath(xpath)) yield return (ELM)pk;
        }
        /// <summary>
        /// Filters Children by CLR type and silently skips wrappers of other types.
        /// </summary>
        public IEnumerable<ELM> OfType<ELM>() => Children.OfType<ELM>();
        /// <summary>
        /// this["X"] is ByPath: the first XPath match, not an attribute.
        /// </summary>
        public PkElm this[string name] => ByPath(name);
        public PkElm ByPath(string xpath) => OfPath(xpath).FirstOrDefault();
        /// <summary>
        /// Without a path, the XPath is the node name that ExtendedMethods.DefNodeName derives from
        /// ELM.
        /// </summary>
        public ELM ByPath<ELM>(string xpath = null) where ELM : PkElm
            => OfPath<ELM>(xpath ?? ExtendedMethods.DefNodeName(typeof(ELM))).FirstOrDefault();
        public ELM ByType<ELM>() where ELM : PkElm => OfType<ELM>().FirstOrDefault();
        /// <summary>
        /// 搜索当前节点下的某后代节点
        /// </summary>
        public PkElm ById(string id)
        {
            // The last '/' or '.' splits a nested id, so "a/b" looks for b under ById("a"). A
            // single id first matches a direct child by its id attribute. If that fails and the id
            // is numeric, it falls back to the Items position, so ById("2") is the third child
            // when no child has id 2.
            int ptr = id.LastIndexOfAny(new char[] { '/', '.' });
            if (ptr < 0)
            {
                var elm=ByPath($"*[@id='{id}']");
                if (elm != null) return elm;
                if (int.TryParse(id, out int ix)) return ByPos(ix);
                return null;
            }
            else return ById(id.Left(ptr))?.ById(id.Substring(ptr + 1));
        }
        public ELM ById<ELM>(string id) where ELM : PkElm => (ELM)ById(id);
        public PkElm ByName(string name)
        {
            // Splits names the same way as ById but has no numeric fallback. Each step matches
            // direct children by their Name attribute only.
            int ptr = name.LastIndexOfAny(new char[] { '/', '.' });
            if (ptr < 0)
                return ByPath($"*[@Name='{name}']");
            else return ByName(name.Left(ptr))?.ByName(name.Substring(ptr + 1));
        }
        public ELM ByName<ELM>(string name) where ELM : PkElm => (ELM)ByName(name);
        /// <summary>
        /// Requires both the element name and the Name attribute to match.
        /// </summary>
        public PkElm ByName(string nodeName, string name)
            => ByPath($"{nodeName}[@Name='{name}']");

        /// <summary>
        /// Counts every child regardless of node name. Past the end it gives null, and a negative
        /// position skips nothing.
        /// </summary>
        public PkElm ByPos(int pos)
            => Items.Skip(pos).FirstOrDefault();
        #endregion Properties, for Access Sub PkElm

        #region Misc
        /// <summary>
        /// Goes through the XPath "*" and GetChild, so order follows the XML and only wrapped
        /// elements appear.
        /// </summary>
        public IEnumerable<PkElm> Children => OfPath("*");
        /// <summary>
        /// Preorder, depth first: each child is followed by all of its own descendants before the
        /// next child.
        /// </summary>
        public IEnumerable<PkElm> EnumAllElements()
        {
            yield return this; //不仅仅返回孩子节点
            foreach (PkElm elm in EnumAllChildren())
                yield return elm;
        }
        public IEnumerable<PkElm> EnumAllChildren()
        {
            foreach (PkElm elm in Children)
            {
                yield return elm;
                foreach (PkElm ee in elm.EnumAllChildren()) yield return ee;
            }
        }

        /// <summary>
        /// 按姓名获取属性表
        /// </summary>
        /// <param name="lName"></param>
        /// <returns></returns>
        public PkList AttrList(string lName) => ByPath<PkList>(lName);
        /// <summary>
        /// 按获取子节点
        /// </summary>
        /// <param name="oName"></param>
        /// <returns></returns>
        public PkElm AttrObj(string oName) => ByPath(oName)?.FirstChild;

        public string Val
        {
            // Reading prefers the Val attribute and falls back to the formatted text content.
            get => Attr("Val") ?? InnerText带格式;
            set
            {
                // Writing targets only the Val attribute. It throws for text with a carriage
                // return or when IsMultiline is set; null removes the attribute.
                if (Bool("IsMultiline") || value?.ContainsCR() == true)
                {
                    throw Gbl.Exception("不支持的Val值设置！");
                }
                else SetAttr("Val", value);
            }
        }
        public string InnerText带格式
        {
            get
            {
                // Only direct XmlText children are merged, so child elements, CDATA and comments
                // are ignored, and blank text gives null. TextType selects the layout: raw,
                // trimmed, FormatChineseText with no prefix or with two ideographic spaces, or
                // FormatText for any other value.
                string txt = E.ChildNodes.OfType<XmlText>().Merge(t => t.Value);
                if (string.IsNullOrWhiteSpace(txt)) return null;
                switch (Attr("TextType"))
                {
                    case "原始": return txt;
                    case "忽略前后空白": return txt.Trim();
                    case "中文默认": return FormatChineseText(null, txt);
                    case "中文缩进": return FormatChineseText("　　", txt);
                }
                return FormatText(txt);
            }
        }
        /// <summary>
        /// Joins non-empty lines into one: each line is trimmed and unescaped, and a space is
        /// inserted only when both touching ends are non-whitespace. Lines "ab" and "cd" give "ab
        /// cd". "ab\s" then "cd" also gives "ab cd", because the escaped space already ends rt and
        /// no second space is added.
        /// </summary>
        static string FormatText(string txt)
        {
            string rt = "";
            foreach (string line in txt.SplitLine())
            {
                if (string.IsNullOrEmpty(line)) continue;
                string ste = UnescapeLine(line);
                if (rt.Length > 0 && !char.IsWhiteSpace(rt.Last())
                    && ste.Length > 0 && !char.IsWhiteSpace(ste, 0)) //仅空格才能断词
                    rt += " " + ste;
                else
                    rt += ste;
            }
            return rt;
        }
        /// <summary>
        /// Trims first, so a space that must survive at a line end has to be written \s, or \S for
        /// an ideographic space. \n becomes CRLF and \t a tab.
        /// </summary>
        internal static string UnescapeLine(string s)
            => s.Trim().Replace(@"\n", "\r\n").Replace(@"\t", "\t").Replace(@"\S", "　").Replace(@"\s", " ");
        /// <summary>
        /// Concatenates unescaped lines without separators. A new paragraph, CRLF plus the prefix,
        /// starts only after a line ending in '。', and a null prefix adds nothing. Lines "甲。" and
        /// "乙" give prefix+"甲。"+CRLF+prefix+"乙".
        /// </summary>
        static string FormatChineseText(string prefix, string txt)
        {
            string rt = prefix;
            string prev = "";
            foreach (string line in txt.SplitLine().Select(s => UnescapeLine(s)))
            {
                if (prev.EndsWith("。")) rt += "\r\n" + prefix;
                rt += line;
                prev = line;
            }
            return rt;
        }
        /// <summary>
        /// XmlElement.InnerText: text of all descendants, unformatted.
        /// </summary>
        public string InnerText原始 => E.InnerText;

        public string InnerXml
        {
            get => E.InnerXml;
            // Replacing the markup rebuilds Items from scratch. Child wrappers obtained earlier
            // are no longer in this tree, though their Parent fields are left as they were. Null
            // is stored as "".
            set { E.InnerXml = value ?? ""; InitChildrenCore(); }
        }
        public string InnerXmlOrNull
        {
            get { return string.IsNullOrEmpty(InnerXml) ? null : InnerXml; }
        }

        public string OuterXml
        {
            get
            {
                // Empty markup is returned as null.
                string s = E.OuterXml;
                return s == "" ? null : s;
            }
        }
        /// <summary>
        /// 获取当前XmlElement下所有内容的InnerXml，并按编辑格式进行格式化
        /// </summary>
        /// <returns>格式化之后XmlElement下所有的InnerXml</returns>
        public string InnerXml编辑格式
        {
            // The nested Block class splits the markup into blocks and re-indents them.
            get { return Block.Get编辑格式(InnerXml); }
        }
        public List<PkElm> ADebug子节点和复杂属性信息
        {
            get { return Children.ToList(); }
        }
        public string AOuterXml编辑格式
        {
            get { return Block.Get编辑格式(OuterXml); }
        }
        public string AOuterXml编辑格式_隐藏defs
        {
            get
            {
                // Removes every line range from a line that starts with <defs through the next
                // line that starts with </defs, and repeats until no complete range is left. A
                // <defs line without a later closing line stops the loop and stays.
                string all = AOuterXml编辑格式;
                string[] lines = all.SplitLine();
                // Returns the formatted text unchanged when no line opens a defs block.
                if (lines.All(s => !s.TrimStart().StartsWith("<defs")))
                    return all;
                List<string> list = lines.ToList();
                for (; ; )
                {
                    int begin = FindDefsBegin(list);
                    if (begin < 0) return list.JoinCR();
                    int end = FindDefsEnd(begin, list);
                    if (end < 0) return list.JoinCR();
                    // The range includes both tag lines: begin 3 and end 5 remove three lines.
                    list.RemoveRange(begin, end - begin + 1);
                }
            }
        }
        static int FindDefsBegin(List<string> lines)
        {
            for (int i = 0; i < lines.Count; i++)
                if (lines[i].TrimStart().StartsWith("<defs")) return i;
            return -1;
        }
        /// <summary>
        /// Searches only after the opening line, so a closing tag on the same line is not found.
        /// </summary>
        static int FindDefsEnd(int ptr, List<string> lines)
        {
            for (int i = ptr + 1; i < lines.Count; i++)
                if (lines[i].TrimStart().StartsWith("</defs")) return i;
            return -1;
        }
        #endregion Misc

        #region Exchange etc
        /// <summary>
        /// Swaps two siblings in both the XML and Items. The roles are first arranged so that this
        /// comes earlier by Index, which counts only same-named siblings. Then sibling is moved
        /// before this, and this is moved after sibling's previous same-named sibling unless the
        /// two were adjacent.
        /// </summary>
        public void ExchangeWith(PkElm sibling)
        {
            if (Parent != sibling.Parent || this == sibling) throw Gbl.Exception();
            if (Index > sibling.Index) { sibling.ExchangeWith(this); return; }
            // Taken before any move, so pre still refers to the node between the two. In X,Y,S,
            // pre is Y; the XML goes X,Y,S to S,X,Y and then to S,Y,X.
            PkElm pre = sibling.PrevSibling;
            Parent.E.InsertBefore(sibling.E, E);
            if (pre != this) Parent.E.InsertAfter(E, pre.E);
            // Items gets the same permutation. Remove sibling at k, insert it after this, remove
            // this, and insert this at k. For X,Y,S: k=2, j=0, giving X,Y, then X,S,Y, then S,Y,
            // then S,Y,X.
            int k = Parent.Items.IndexOf(sibling);
            int j = Parent.Items.IndexOf(this);
            Parent.Items.RemoveAt(k);
            Parent.Items.Insert(j + 1, sibling);
            Parent.Items.RemoveAt(j);
            Parent.Items.Insert(k, this);
        }
        public bool ExchangeWithPrevSibling()
        {
            // Moves this in front of its previous same-named sibling in both the XML and Items.
            // Siblings with other names keep their places, so A1,B,A2 becomes A2,A1,B when this is
            // A2. Returns false, with nothing changed, when there is no such sibling.
            PkElm pre = PrevSibling;
            if (pre == null) return false;
            int ix1 = Parent.Items.IndexOf(pre);
            int ix = Parent.Items.IndexOf(this);
            // The same-name predecessor must sit before this in Items; otherwise XML and Items
            // disagree and the method throws.
            if (ix <= ix1) throw Gbl.Exception();
            Parent.E.InsertBefore(E, pre.E);
            Parent.Items.RemoveAt(ix);
            Parent.Items.Insert(ix1, this);
            return true;
        }

        public bool ExchangeWithNextSibling()
        {
            // Moves this directly after its next same-named sibling, so A1,B,A2 becomes B,A2,A1
            // when this is A1. next is looked up in Items only after this is removed, so ix1
            // refers to the shortened list.
            PkElm next = NextSibling;
            if (next == null) return false;
            Parent.E.InsertAfter(E, next.E);
            int ix = Parent.Items.IndexOf(this);
            Parent.Items.RemoveAt(ix);
            int ix1 = Parent.Items.IndexOf(next);
            Parent.Items.Insert(ix1 + 1, this);
            return true;
        }
        /// <summary>
        /// Lazily enumerates the live attribute collection in document order; AttrCount enumerates
        /// it again on every call.
        /// </summary>
        public IEnumerable<string> AttrNames
        {
            get
            {
                foreach (XmlAttribute attr in E.Attributes) yield return attr.Name;
            }
        }
        public int AttrCount => AttrNames.Count();
        public string Xpath
        {
            get
            {
                // Builds an absolute path from node names plus a Name predicate when present, for
                // example /Root/Item[@Name="A"]. The chain stops at a root or at a parent whose
                // node name TypeEx.IsXml accepts. Positions are not included, so same-named
                // siblings with equal Name share one path.
                string s = NodeName + (HasAttr("Name") ? "[@Name=\"" + Name + "\"]" : null);
                if (Parent == null || TypeEx.IsXml(Parent.NodeName)) return "/" + s;
                return Parent.Xpath + "/" + s;
            }
        }
        #endregion Exchange etc

        #region XmlDocument Extended
        /// <summary>
        /// 译注：不推荐使用document.NamespaceURI。都可以被XmlElement直接替换
        /// </summary>
        public string NamespaceURI => E.NamespaceURI;
        /// <summary>
        /// 1-按属性：Attr(name)要求属性repesent为二进制，才能简短的存储在Attr中(大概要小于300)
        /// 2-返回的替代文本{offset:count}，读取此数组
        /// 3-复杂二进制数据存储于doc.BinaryData
        /// </summary>
        public byte[] GetBinary(string name)
        {
            // The attribute holds "{offset:count}". The first and last characters are dropped
            // without checking them, and the rest is resolved against Doc.BinaryData. Fewer than
            // two characters gives null.
            string repesent = Attr(name);
            if (repesent == null || repesent.Length < 2) return null;
            return GetBinaryFromResourceText(repesent.Substring(1, repesent.Length - 2));
        }
        private byte[] GetBinaryFromResourceText(string resourceText)
        {
            // A malformed reference, unparsable numbers or a range past the end of BinaryData
            // calls Gbl.Break and returns null instead of throwing. "10:4" against 20 bytes copies
            // bytes 10 to 13 into a new array.
            string[] ss = resourceText.Split(':');
            if (ss.Length != 2) { Gbl.Break(); return null; }
            int offset, count;
            if (!int.TryParse(ss[0], out offset) || !int.TryParse(ss[1], out count))
            { Gbl.Break(); return null; }
            if (Doc.BinaryData == null || Doc.BinaryData.Length < offset + count)
            { Gbl.Break(); return null; }

            byte[] rt = new byte[count];
            Array.Copy(Doc.BinaryData, offset, rt, 0, count);
            return rt;
        }
        /// <summary>
        /// 1-按属性：Attr(name)要求属性repesent为二进制，才能简短的存储在Attr中(大概要小于300)
        /// 2-输入data可为null-删除属性
        /// 3-替代文本形式如：{offset:count}-ASCII文本非常短，便于存储
        /// 3-复杂数据存于doc.BinaryData
        /// </summary>
        public void SetBinary(string name, byte[] data)
        {
            // Appends data to the document-wide BinaryData and stores its offset and length. With
            // 100 bytes present, 8 new bytes are recorded as "{100:8}" and the buffer grows to
            // 108. The store only grows: replacing a value leaves the earlier bytes where they
            // were. Null only removes the attribute.
            if (data == null) { RemoveAttr(name); return; }
            int len = (Doc.BinaryData == null) ? 0 : Doc.BinaryData.Length;
            SetAttr(name, "{" + len + ":" + data.Length.ToString() + "}");
            // The first blob is stored as the array passed in, without a copy.
            if (Doc.BinaryData == null)
            {
                Doc.BinaryData = data;
                return;
            }
            //else
            byte[] newBin = new byte[len + data.Length];
            Array.Copy(Doc.BinaryData, newBin, Doc.BinaryData.Length);
            Array.Copy(data, 0, newBin, Doc.BinaryData.Length, data.Length);
            Doc.BinaryData = newBin;
        }

        /// <summary>
        /// The separators Attr recognises; '.' is listed so that Attr can reject it with an error.
        /// </summary>
        protected static char[] SearchPathChars = new char[] { '/', '@', '#', ':', '.' };
        #endregion


        #region Sql on XmlElement
        /// <summary>
        /// 获取Val文本，并按照引号/日期/整数单独处理。主要用于Sql语句文本拼接
        /// </summary>
        public string SqlVal(string attrName)
        {
            // Formats one attribute as a SQL literal; the type is chosen from the attribute name,
            // not from the value. Missing gives the word null. Names TypeEx.IsBool accepts give 1
            // for "T" or "1" and 0 otherwise. Numeric-typed names whose value parses as an
            // invariant decimal give the raw text. Everything else is single-quoted with inner
            // quotes doubled, so it's becomes 'it''s'.
            string val = Attr(attrName);
            if (val == null) return "null";
            if (TypeEx.IsBool(attrName))
                return (val.In("T", "1")) ? "1" : "0";
            // A numeric-typed value that fails invariant decimal parsing takes the quoted branch.
            if (TypeEx.IsSql数值类型(attrName)
                && decimal.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                return val;
            return "'" + val.Replace("'", "''") + "'";
        }
        public string SqlInsertTexts(string attrNames)
        {
            // attrNames is split on ',' without trimming, so "A,B" yields the two literals joined
            // by ','; SqlUpdateTexts yields "A=...,B=...".
            return attrNames.Split(',').Join(SqlVal, ",");
        }
        public string SqlUpdateTexts(string attrNames)
        {
            return attrNames.Split(',').Join(s => s + "=" + SqlVal(s), ",");
        }
        #endregion

        #region Content Crc for Updating
        public bool Is内容Crc未改变
        {
            get
            {
                // Compares the stored value with InnerXml's string hash. When the stored value is
                // 0 or missing, or the content is empty, the result is true only if both hold.
                // Stored 0 with empty content gives true; stored 0 with content present gives
                // false.
                int crc = Int("内容Crc");
                bool empty = string.IsNullOrEmpty(InnerXml);
                if (crc == 0 | empty) return (crc == 0) == empty;
                return InnerXml.GetHashCode() == crc;
            }
        }
        public void 重算内容Crc()
        {
            // Empty content removes the attribute, which matches the 0 case above.
            SetAttr("内容Crc", string.IsNullOrEmpty(InnerXml) ? null : InnerXml.GetHashCode().ToString());
        }
        /// <summary>
        /// <example>
        /// 属性值拼接http参数表
        /// </example>
        /// </summary>
        /// <returns></returns>
        public string UrlPars
        {
            get
            {
                // Joins every attribute as name=value with '&', taking the values as they are.
                return AttrNames.Join(n => n + "=" + Attr(n), "&");
            }
        }
        #endregion

        #region ToString etc
        /// <summary>
        /// 此处为ElmBuilder参数字符串，如：
        /// TiTle&nn=mm&ii=jj
        /// 当屏蔽空白时将替换的&
        /// </summary>
        /// <returns></returns>
        public string ToStringElmBuilder()
        {
            // Writes NodeName&key=val&... in the form ElmBuilder.ParseLine reads back. On reading,
            // attributes with empty values are dropped, because ParseLine skips them.
            return StrEx.Joins(NodeName, AttrNames.Join(n => n + "=" + Attr(n), "&"), "&");
        }
        public string ComboBoxDisplayText
        {
            get
            {
                // Fallback chain: an explicit ComboBoxDisplayText attribute, then Name, then 名称,
                // then 姓名.
                return Attr("ComboBoxDisplayText") ?? Name ?? 名称或姓名;
            }
        }
        List<string> ADebug类型层次
        {
            get
            {
                List<string> rt = new List<string>();
                // One line per wrapper: CLR type, node name and 名称或姓名, with one "=>" per depth
                // level, for example "PkElm: Root," then "=>PkList: ItemList,".
                AddTypeHierarchy(this, "", rt);
                return rt;
            }
        }
        static void AddTypeHierarchy(PkElm parent, string prefix, List<string> rt)
        {
            rt.Add(prefix + parent.GetType().Name + ": " + parent.NodeName + "," + parent.名称或姓名);
            // foreach uses the pattern-based GetEnumerator over Items.
            foreach (PkElm e in parent) AddTypeHierarchy(e, prefix + "=>", rt);
        }
        public override string ToString()
        {
            // Produces "(Type)Node(Name,count): key=val, ...", with the type part omitted for a
            // plain PkElm. A PkElm <Item Name="A" W="1"> with two children prints "Item(A,2):
            // W=1".
            string typeName = GetType().Name;
            typeName = (typeName == "PkElm") ? null : "(" + typeName + ")";
            string ty = NodeName;
            if (HasAttr("Name"))
            {
                ty = $"{ty}({Name}" + ((Count > 0) ? "," + Count.ToString() + ")" : ")");
            }
            else if (Count > 0)
            {
                ty = $"{ty}(" + Count.ToString() + ")";
            }
            string vals = ToString属性文本(false);
            if (vals != null)
            {
                // Attribute text over 100 characters is rebuilt in shortened form; anything still
                // over 120 is cut to 117 characters plus "...".
                if (vals.Length > 100) vals = ToString属性文本(true); //被编辑的串
                if (vals.Length > 120) vals = vals.Substring(0, 117) + "...";
            }
            return typeName + ty + vals;
        }
        protected string ToString属性文本(bool 简略内容)
        {
            // Name is skipped because ToString shows it already. The result is null when there is
            // no other attribute.
            string vals = null;
            foreach (string key in AttrNames)
            {
                if (key == "Name") continue;
                string t = Attr(key);
                vals = $"{vals}{((vals == null) ? ": " : ", ")}";
                if (简略内容)
                {
                    // In shortened mode, an attribute TypeEx.IsXml accepts is cut at its first
                    // space. Others over 30 characters become 27 characters plus "...".
                    if (TypeEx.IsXml(key)) //Xml字符串
                    {
                        int len = t.IndexOf(' ');
                        if (len > 0) t = t.Substring(0, len) + "...";
                    }
                    else if (t.Length > 30) t = t.Substring(0, 27) + "...";
                }
                vals = vals + key + "=" + t;
            }
            return vals;
        }
        #endregion
        #region For Classes Inherit from PkElm

        /// <summary>
        /// Virtual, so a derived root can supply its own PkDoc. RootBuilder calls it once per root.
        /// </summary>
        protected virtual PkDoc DefaultDoc => new PkDoc();
        /// <summary>
        /// Called on the parent by SubBuilder's default creator to choose the child wrapper type.
        /// Element names ending in List get a PkList and all others a plain PkElm.
        /// </summary>
        protected virtual PkElm BuildSub(SubBuilder bb)
        {
            if (bb.Name.EndsWith("List")) return new PkList(bb);
            return new PkElm(bb);
        }
        internal void InitChildrenCore()
        {
            // Discards the current wrappers and wraps each child element of E in document order
            // through SubBuilder kind Xe. Each new wrapper recurses into its own InitChildrenCore.
            // The XML itself is not changed, and text and comment nodes get no wrapper.
            Items.Clear();
            foreach (var xe in E.OfType<XmlElement>())
                new SubBuilder() { XmlElement = xe }.Build(this, SubBuilder.InsertKind.Xe);
        }
        #endregion
        #region Load/New
        /// <summary>
        /// Child wrappers in the same order as E's element children. The structural methods update
        /// this alongside the XML, and GetChild and OfPath see only what is listed here.
        /// </summary>
        internal List<PkElm> Items = new List<PkElm>();
        /// <summary>
        /// 主要用于最上层的继承类实现构造函数。默认的RootBuilder参数由类型名导出(去掉Elm/Mng后缀）
        /// 当然，也可以直接重载此构造函数
        /// </summary>
        public PkElm(Builder bb)
        {
            // The builder does all initialisation: it sets E, Parent for children and Items before
            // the constructor returns.
            bb.RunFirstInit(this);
        }
        /// <summary>
        /// createRoot fills the fresh PkDoc that RootBuilder obtains from DefaultDoc.
        /// </summary>
        protected PkElm(Action<PkDoc> createRoot) : this(new RootBuilder(createRoot)) { }
        /// <summary>
        /// The insertion helpers differ only in InsertKind. Append and ToBegin add children of this
        /// node; Before and After insert beside this node under its Parent. A string converts to a
        /// SubBuilder whose text is parsed by PkDoc.CreateXe; a PkElm converts to one that imports
        /// a deep copy of its element.
        /// </summary>
        public PkElm Append(SubBuilder ab) => ab.Build(this, SubBuilder.InsertKind.Append);
        public PkElm AppendToBegin(SubBuilder ab) => ab.Build(this, SubBuilder.InsertKind.ToBegin);
        public PkElm AppendBefore(SubBuilder ab) => ab.Build(this, SubBuilder.InsertKind.Before);
        public PkElm AppendAfter(SubBuilder ab) => ab.Build(this, SubBuilder.InsertKind.After);
        /// <summary>
        /// 若存在子节点时可返回子节点，否则插入新的子节点返回对象
        /// </summary>
        public PkElm GetOrAppendChild(string name)
        {
            // The name serves both as an XPath for the lookup and as ElmBuilder text for creation,
            // so the two agree only for a plain node name.
            return ByPath(name) ?? Append(name);
        }
        /// <summary>
        /// The built node takes this node's place in both the XML and Items, and this node's Parent
        /// becomes null.
        /// </summary>
        public PkElm Replace(SubBuilder ab) => ab.Build(this, SubBuilder.InsertKind.Replace);
        public ELM Convert<ELM>(Func<Builder, ELM> creator = null) where ELM : PkElm
        {
            // Returns this unchanged when it already is ELM. A root is converted by deep-importing
            // its element into a new document that shares the same BinaryData array. A child is
            // rewrapped in place: the new wrapper adopts the same XmlElement, takes this node's
            // slot in Parent.Items, and rebuilds its child wrappers.
            if (this is ELM) return this as ELM;
            if (creator == null) creator = (bb) => bb.BuildCore<ELM>();
            if (Parent == null)
            {
                return creator(new RootBuilder(doc =>
                {
                    doc.AppendChild(doc.ImportNode(E, true));
                    doc.BinaryData = Doc.BinaryData;
                }));
            }
            else return new SubBuilder() { Creator = creator, XmlElement = E }.Build<ELM>(this, SubBuilder.InsertKind.Convert);
        }
        /// <summary>
        /// A string or Stream converts implicitly to a RootBuilder.
        /// </summary>
        public static PkElm Load(RootBuilder rb) => rb.Build();
        /// <summary>
        /// With null, the root is a new element named after ELM by DefNodeName. ELM needs a public
        /// constructor taking Builder, which BuildCore finds by reflection.
        /// </summary>
        public static ELM Load<ELM>(RootBuilder rb) where ELM : PkElm
            => (rb ?? new RootBuilder(doc => doc.CreateRoot(ExtendedMethods.DefNodeName(typeof(ELM))))).BuildCore<ELM>();
        public static ELM LoadResource<ELM>(Type type) where ELM : PkElm
        {
            // The manifest resource name must equal the type's full name exactly; when there is no
            // such resource, the result is null.
            string name = type.FullName; //namespace of resource
            System.Reflection.Assembly assm = type.Module.Assembly;
            Stream stm = assm.GetManifestResourceStream(name);
            if (stm == null) return null;
            return Load<ELM>(stm);
        }

        public static ELM LoadResource<ELM>(string name) where ELM : PkElm
        {
            // Searches ELM's assembly, then the entry assembly, skipping a null assembly. An exact
            // resource name or one ending in "."+name matches, and the first match wins, so
            // "Menu.xml" matches "App.Res.Menu.xml".
            foreach (var assm in new[] { typeof(ELM).Assembly, System.Reflection.Assembly.GetEntryAssembly() })
            {
                string full = assm?.GetManifestResourceNames().FirstOrDefault(n => n == name || n.EndsWith("." + name));
                if (full != null) return Load<ELM>(assm.GetManifestResourceStream(full));
            }
            return null;
        }
        public static ElmList<ELM> LoadList<ELM>(IEnumerable<ELM> list) where ELM : PkElm
        {
            // The list's node name is ELM's default node name with List appended unless it already
            // ends that way, so Item becomes ItemList. Items are copied in as OuterXml text; the
            // markup starts with '<', so CreateRoot loads it with LoadXml.
            string nodeName = ExtendedMethods.DefNodeName(typeof(ELM));
            if (!nodeName.EndsWith("List")) nodeName += "List";
            return Load<ElmList<ELM>>($"<{nodeName}>{list.Merge(e => e.OuterXml)}</{nodeName}>");
        }
        public static ElmList<ELM> LoadList<ELM>(string innerXml = null) where ELM : PkElm
        {
            string nodeName = ExtendedMethods.DefNodeName(typeof(ELM));
            if (!nodeName.EndsWith("List")) nodeName += "List";
            return Load<ElmList<ELM>>($"<{nodeName}>{innerXml}</{nodeName}>");
        }
        public void CopyFrom(PkElm org)
        {
            // Makes this node's attributes and inner markup equal to org's. It copies all of org's
            // attributes, removes those org lacks, then replaces InnerXml, which rebuilds Items.
            // This node's element name and its place in the parent are kept.
            foreach (string key in org.AttrNames)
                SetAttr(key, org.Attr(key));
            // The names are collected with ToArray before any removal changes the attribute
            // collection.
            var olds = AttrNames.Where(s => !org.AttrNames.Contains(s)).ToArray();
            foreach (string key in olds) RemoveAttr(key);
            InnerXml = org.InnerXml;
        }
        /// <summary>
        /// Reparses OuterXml into a new document. The root is a plain PkElm with no BinaryData and
        /// no link to the source.
        /// </summary>
        public PkElm Clone() => new RootBuilder(doc => doc.LoadXml(OuterXml)).Build();
        /// <summary>
        /// 快速克隆XML根节点
        /// 克隆一个附带自定义类型的RootBuilder
        /// </summary>
        public ELM Clone<ELM>(Func<RootBuilder, ELM> creator = null) where ELM : PkElm
        {
            // Without a creator, BuildCore<ELM> finds the Builder constructor by reflection.
            return new RootBuilder(doc => doc.LoadXml(OuterXml))
                .Build<ELM>(creator);
        }
        /// <summary>
        /// Like Clone, but every {key} in the markup is filled from redi.GetAttr first.
        /// </summary>
        public PkElm Clone替换(RediElm redi) => new RootBuilder(doc => doc.LoadXml(do替换(redi))).Build();
        public ELM Clone替换<ELM>(RediElm redi) where ELM : PkElm
            => new RootBuilder(doc => doc.LoadXml(do替换(redi))).BuildCore<ELM>();
        private string do替换(RediElm redi)
        {
            // For each brace parameter found by Regex.Match大括号参数, a trailing '*' marks it
            // optional. The marker "保留括号" leaves the brace in place, and other values get &, < and
            // " escaped. A missing optional parameter, or any missing one when Gbl.RunTime is off,
            // is replaced by nothing. {W*} with no W disappears; {W} with no W at run time throws.
            string xml = OuterXml;
            foreach (string key in Regex.Match大括号参数(xml))
            {
                string text = key.EndsWith("*") ? key.LeftMinus(-1) : key;
                string val = redi.GetAttr(text);
                if (val != null)
                {
                    if (val == "保留括号")
                    {
                        continue;
                    }
                    else
                        val = val.Replace("&", "&amp;").Replace("<", "&lt;").Replace("\"", "&quot;");
                }
                else
                {
                    if (key == text && Gbl.RunTime) throw Gbl.Exception("参数 " + key + " 返回空！" + xml);
                }
                // Replaces every occurrence of that parameter at once.
                xml = xml.Replace("{" + key + "}", val);
            }
            return xml;
        }
        /// <summary>
        /// 译注：复制整个文档，并返回副本中与当前节点位置相同的节点
        /// </summary>
        /// <returns></returns>
        public PkElm CloneDoc()
        {
            // Copies the whole document through DefCreateRoot and rebuilds its root with the same
            // CLR type as this document's root, through a public RootBuilder constructor. It then
            // follows this node's Items path from the new root. BinaryData is not carried over.
            Func<RootBuilder, PkElm> fun = (rb) =>
            {
                Type type = Doc.Root.GetType();
                System.Reflection.ConstructorInfo ci = type.GetConstructor(new Type[] { typeof(RootBuilder) });
                if (ci == null) throw Gbl.Exception($"没有找到类型 {type.Name} 的 RootBuilder 构造函数！");
                return (PkElm)ci.Invoke(new object[] { rb });
            };
            PkElm rt = new RootBuilder(DefCreateRoot).Build<PkElm>(fun);
            // The path stays valid because both trees are built from the same elements in the same
            // order: [1,0] means the root's second child, then that child's first child.
            List<int> path = GetIndexPath();
            PkElm curr = rt;
            foreach (int ix in path)
                curr = curr.ByPos(ix);
            // The copy's document records this node, and IsChanged compares against it.
            curr.Doc.OrgElm = this;
            return curr;
        }

        List<int> GetIndexPath()
        {
            // Collects Items positions from this node up to the root, inserting at the front so
            // the list reads root first; it is empty for a root.
            List<int> rt = new List<int>();
            PkElm child = this, parent;
            for (; ; )
            {
                parent = child.Parent;
                if (parent == null) return rt;
                int pos = parent.Items.IndexOf(child);
                rt.Insert(0, pos);
                child = child.Parent;
            }
        }

        #endregion
        protected virtual void DefCreateRoot(PkDoc doc)
        {
            // Deep-imports the current document's root element into the new document.
            doc.AppendChild(doc.ImportNode(Doc.DocumentElement, true));
        }

        /// <summary>
        /// 译注：当前实现位置看不出，当前方法的实现与调用意图
        /// </summary>
        public bool IsChanged
        {
            get
            {
                // Compares this node's markup with Doc.OrgElm, which CloneDoc sets. Different text
                // counts as a change unless both sides are an empty element in the <X></X> or <X
                // /> form.
                return Doc.OrgElm.OuterXml != OuterXml && (!Doc.OrgElm.OuterXml.In(new[] { "<" + NodeName + "></" + NodeName + ">", "<" + NodeName + " />" })
                    || !OuterXml.In(new[] { "<" + NodeName + "></" + NodeName + ">", "<" + NodeName + " />" }));
            }
        }
        /// <summary>
        /// 与AppendBefore等方法相偶对应，从父节点中移除自身
        /// </summary>
        public virtual void Remove()
        {
            // A root cannot be removed; a child is detached from both Items and the XML through
            // RemoveChild.
            if (Parent == null) throw Gbl.Exception("不允许移除根节点的内容！");
            Parent.RemoveChild(this);
        }

        /// <summary>
        /// 译注：按xpath规则匹配节点并移除
        /// </summary>
        public void RemoveNodes(string nodeName)
        {
            // ToArray takes the matches first, because each Remove changes the Items and XML being
            // searched. Matches deeper in the subtree are removed from their own parents.
            OfPath(nodeName).ToArray().ForEach(e => e.Remove());
        }
        public void RemoveChildren(Func<PkElm, bool> predicate = null)
        {
            // Only direct children are removed, through RemoveChild directly, so an override of
            // Remove is bypassed.
            if (predicate == null)
            {
                Children.ToArray().ForEach(pk => RemoveChild(pk));
            }
            else
            {
                Children.Where(predicate).ToArray().ForEach(pk => RemoveChild(pk));
            }
        }
        /// <summary>
        /// Removes FirstChild through Remove until Items is empty.
        /// </summary>
        [Obsolete("已修改为RemoveChildren")]
        public void Clear() { while (Count > 0) FirstChild.Remove(); }

        protected void RemoveChild(PkElm child)
        {
            // A child missing from Items triggers Gbl.Break and the method continues. The child
            // keeps its own subtree and wrappers.
            if (!Items.Remove(child)) Gbl.Break();
            child.Parent = null;
            E.RemoveChild(child.E);
        }

        #region CommonAPI
        /// <summary>
        /// Builds one-element documents from ElmBuilder text. Err("bad") gives &lt;Err Val="bad"
        /// /&gt;, Pack("X") gives &lt;Pack Cmd="X" /&gt;, and an empty message gives &lt;Err /&gt;,
        /// because ParseLine drops empty values.
        /// </summary>
        public static PkElm Ok() => Load("Ok");
        public static PkElm Ok(string eb) => Load("Ok&" + eb);
        public static PkElm Empty => Load("Empty");
        public static PkElm Pack(string pars) { return Load("Pack&Cmd=" + pars); }
        public static PkElm Err(string msg) => Load(("Err&Val=" + msg));
        #endregion
        [DebuggerDisplay("{ToString()}")]
        public class PkDoc : XmlDocument
        {
            /// <summary>
            /// Set by CloneDoc on the copy's document and read by IsChanged.
            /// </summary>
            public PkElm OrgElm;//克隆源对象: 判断克隆对象是否发生变化
            /// <summary>
            /// RootBuilder sets it to the wrapper of DocumentElement.
            /// </summary>
            public PkElm Root { get; protected internal set; }
            public XmlElement CreateXe(string str)
            {
                // Accepts three forms. A path ending in .xml or .jvg is read from disk with the
                // SVG default namespace declaration stripped; one ending in .csproj has the
                // MSBuild one stripped. Text starting with '<' is parsed as markup; anything else
                // is ElmBuilder text. File content that starts with '<' then takes the markup
                // branch.
                if (str.EndsWith(".xml") || str.EndsWith(".jvg"))
                {
                    str = File.ReadAllText(str)
                        .Replace(@"xmlns=""http://www.w3.org/2000/svg""", "");
                }
                else if (str.EndsWith(".csproj"))
                {
                    str = File.ReadAllText(str)
                    .Replace(@"xmlns=""http://schemas.microsoft.com/developer/msbuild/2003""", "");
                }
                if (str.StartsWith("<"))
                {
                    // Markup that still declares a default namespace throws, since its elements
                    // would not match the unprefixed XPath used by OfPath.
                    if (str.Contains("xmlns=")) throw Gbl.Exception();
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(str);
                    return (XmlElement)ImportNode(doc.DocumentElement, true);
                }
                else
                    return new ElmBuilder(str).CreateElement(this);
            }

            /// <summary>
            /// Takes the same three forms as CreateXe, but markup is loaded as the whole document,
            /// so an xmlns is not refused here. ElmBuilder output is appended as the root.
            /// </summary>
            public void CreateRoot(string str)
            {
                if (str.EndsWith(".xml") || str.EndsWith(".jvg"))
                {
                    str = File.ReadAllText(str)
                        .Replace(@"xmlns=""http://www.w3.org/2000/svg""", "");
                }
                else if (str.EndsWith(".csproj"))
                {
                    str = File.ReadAllText(str)
                    .Replace(@"xmlns=""http://schemas.microsoft.com/developer/msbuild/2003""", "");
                }
                if (str.StartsWith("<"))
                {
                    LoadXml(str);
                }
                else
                    AppendChild(new ElmBuilder(str).CreateElement(this));
            }
            /// <summary>
            /// Shared blob store for SetBinary and GetBinary; attributes hold {offset:count}
            /// references into it.
            /// </summary>
            public byte[] BinaryData = null;
            class ElmBuilder : StrDict
            {
                public string Name;
                public string Text;
                /// <summary>
                /// Attribute-only markup from the parsed pairs, using Pars as the name when none is
                /// set.
                /// </summary>
                public string Xml => "<" + (Name ?? "Pars") + " " + AllKeys.JoinSP(k => k + "=\"" + this[k] + "\"") + " />";
                public string Attr(string name) => this[name];
                public List<ElmBuilder> Children = new List<ElmBuilder>();
                public ElmBuilder(string val)
                {
                    // Tabs count as four spaces. If the second line is not indented, the whole
                    // text goes to ParseLine as one line. Otherwise the first line describes this
                    // element and the indented rest describes its children.
                    string[] lines = val.Replace("\t", "    ").SplitLine();
                    if (lines.Length > 1 && lines[1][0] != ' ') { ParseLine(val); return; }
                    ParseLine(lines[0]);
                    if (lines.Length > 1) ParseChildren(lines.Skip(1).ToArray());
                }
                public XmlElement CreateElement(XmlDocument doc)
                {
                    if (Name == null) throw Gbl.Exception("Pars未定义节点名称！");
                    // An xmlns pair becomes the element's namespace URI instead of an attribute.
                    // Text is set before the children are appended, so it comes first.
                    XmlElement xe = doc.CreateElement(Name, ContainsKey("xmlns") ? this["xmlns"] : string.Empty);
                    foreach (string key in Keys) if (key != "xmlns") xe.SetAttribute(key, this[key]);
                    if (Text != null) xe.InnerText = Text;
                    foreach (var it in Children) xe.AppendChild(it.CreateElement(doc));
                    return xe;
                }
                void ParseChildren(string[] subs)
                {
                    // The first child line's indent is the base, and any shallower line throws.
                    // After the base indent is removed, a line at column 0 starts a new child and
                    // the indented lines after it fold into that child. Base 2 with "  A", "
                    // B", "  C" gives child A with its own child B, then child C.
                    int firstSpace = CountLeadingSpaces(subs[0]);
                    if (subs.Any(s => CountLeadingSpaces(s) < firstSpace))
                        throw Gbl.Exception("Pars子节点前缀空白字符缩进规则错！");
                    for (int i = 0; i < subs.Length; i++) subs[i] = subs[i].Substring(firstSpace);
                    for (int i = 0; ;)
                    {
                        string str = subs[i];
                        for (i++; i < subs.Length && subs[i].StartsWith(" "); i++)
                            str += "\r\n" + subs[i];
                        // A child whose text starts with // is skipped.
                        if (!str.StartsWith("//"))
                        {
                            ElmBuilder b = new ElmBuilder(str);
                            Children.Add(b);
                        }
                        if (i == subs.Length) break;
                    }
                }

                private void ParseLine(string line)
                {
                    // When Gbl.IsDebug is set, '|' is refused.
                    if (Gbl.IsDebug && line.Contains("|")) throw Gbl.Exception("不支持“|”，请修改为“&”");
                    string[] arr = line.Split('&');
                    // The first &-field is the node name. Alone it may be "Name=text" to give
                    // inner text. With more fields, each further field is key=val, with empty
                    // values dropped, or "=text" for inner text; a field without '=' throws.
                    // "Item&W=3&=hello&H=" gives <Item W="3">hello</Item>.
                    Name = arr[0];
                    int pos = Name.IndexOf('=');
                    if (arr.Length == 1)
                    {
                        if (pos > 0)
                        {
                            Text = Name.Substring(pos + 1);
                            Name = Name.Left(pos);
                        }
                        return;
                    }
                    //else
                    if (pos > 0) throw Gbl.Exception("非法节点名称参数！");
                    for (int i = 1; i < arr.Length; i++)
                    {
                        string key = arr[i];
                        int n = key.IndexOf('=');
                        if (n > 0)
                        {
                            string s = key.Substring(n + 1);
                            if (!string.IsNullOrEmpty(s))
                                Add(key.Left(n), s);
                        }
                        else if (n == 0)
                        {
                            Text = key.Substring(1);
                        }
                        else
                        {
                            throw Gbl.Exception("Key/Val组合必须包含等号！");
                        }
                    }
                }
                /// <summary>
                /// Counts spaces only; tabs were already expanded by the constructor.
                /// </summary>
                internal static int CountLeadingSpaces(string line)
                {
                    return line.TakeWhile(c => c == ' ').Count();
                }
            }
        }
        public abstract class Builder
        {
            /// <summary>
            /// Two-phase construction: a PkElm constructor hands itself to RunFirstInit, which
            /// records it as Me and lets the concrete builder attach E, Parent and Items before
            /// that constructor returns.
            /// </summary>
            protected abstract void OnFirstInit();
            protected PkElm Me { get; private set; }
            internal void RunFirstInit(PkElm me) { Me = me; OnFirstInit(); }
            /// <summary>
            /// Finds ELM's public constructor with a single Builder parameter and invokes it with
            /// this builder; when there is none, it throws. Every wrapper type built this way needs
            /// such a constructor.
            /// </summary>
            public ELM BuildCore<ELM>() where ELM : PkElm
            {
                Type type = typeof(ELM);
                ConstructorInfo ci = type.GetConstructor(new Type[] { typeof(Builder) });
                if (ci == null) throw Gbl.Exception($"没有找到类型 {type.Name} 的 Builder 参数的构造函数！");
                return (ELM)ci?.Invoke(new object[] { this });
            }
        }
        public class RootBuilder : Builder
        {
            /// <summary>
            /// Fills the empty PkDoc. When null, OnFirstInit creates a single root named after the
            /// wrapper type by GetDefNodeName.
            /// </summary>
            public Action<PkDoc> CreateRoot;
            PkDoc Doc;
            /// <summary>
            /// The text is handled by PkDoc.CreateRoot as a path, markup or ElmBuilder text. Null
            /// or empty throws at conversion.
            /// </summary>
            public static implicit operator RootBuilder(string str)
            {
                if (string.IsNullOrEmpty(str)) throw Gbl.Exception();
                return new RootBuilder(doc => doc.CreateRoot(str));
            }
            /// <summary>
            /// The stream is read only when the builder runs, inside OnFirstInit.
            /// </summary>
            public static implicit operator RootBuilder(Stream stream) => new RootBuilder(doc => doc.Load(stream));
            public PkElm Build() => new PkElm(this);
            public ELM Build<ELM>(Func<RootBuilder, ELM> constructor) where ELM : PkElm
            {
                // Without a constructor delegate, BuildCore<ELM> is used.
                if (constructor == null) return BuildCore<ELM>();
                return constructor(this);
            }
            public RootBuilder(Action<PkDoc> createRoot)
            {
                CreateRoot = createRoot;
            }
            protected override void OnFirstInit()
            {
                // Order matters. The document comes from the wrapper's DefaultDoc and must be
                // filled before E can take its DocumentElement. E and Doc.Root must be set before
                // InitChildrenCore, because each child builder uses this node's E and adds itself
                // to its Items. A document left empty by CreateRoot throws.
                Doc = Me.DefaultDoc;
                if (CreateRoot == null)
                    CreateRoot = doc => doc.AppendChild(doc.CreateXe(GetDefNodeName(Me.GetType())));
                CreateRoot(Doc);
                if (Doc.DocumentElement == null) throw Gbl.Exception();
                Me.E = Doc.DocumentElement;
                Doc.Root = Me;
                Me.InitChildrenCore();
            }
            /// <summary>
            /// 现仅接受Elm或Mng结尾的类型名称-导出的XML节点名去掉该后缀
            /// </summary>
            /// <param name="type"></param>
            /// <returns></returns>
            internal static string GetDefNodeName(Type type)
            {
                // Type names of up to 3 characters are used as they are. Longer names must end in
                // Elm or Mng, which is removed, so MenuElm gives Menu; anything else throws.
                string elmName = type.Name;
                if (elmName.Length <= 3) return elmName;
                if (StrEx.Right(elmName, 3).In("Elm", "Mng")) return StrEx.Left(elmName, elmName.Length - 3);
                throw Gbl.Exception("不支持的Elm类型命名方式！");
            }
        }
        public class SubBuilder : Builder
        {
            /// <summary>
            /// Xe adopts an existing child element during InitChildrenCore, and Convert adopts
            /// Curr's element. The other kinds create or import a new element and place it relative
            /// to Curr.
            /// </summary>
            public enum InsertKind { Unknown, Append, ToBegin, Before, After, Replace, Convert, Xe }
            public InsertKind Kind;
            /// <summary>
            /// For Append, ToBegin and Xe this is the parent; for Before, After, Replace and
            /// Convert it is the node being placed against or replaced.
            /// </summary>
            public PkElm Curr;
            /// <summary>
            /// ElmBuilder text or markup, turned into an element by Curr.Doc.CreateXe.
            /// </summary>
            public string Str;
            /// <summary>
            /// Source node whose element is deep-imported into Curr's document.
            /// </summary>
            public PkElm Xin;
            /// <summary>
            /// The element to wrap; Build's default creator sets it through GetXe when it is still
            /// null.
            /// </summary>
            public XmlElement XmlElement;
            /// <summary>
            /// Chooses and constructs the wrapper type; when left null, Build and Build&lt;ELM&gt;
            /// supply a default.
            /// </summary>
            public Func<SubBuilder, PkElm> Creator;
            public static implicit operator SubBuilder(string str)
            {
                if (string.IsNullOrEmpty(str)) throw Gbl.Exception();
                return new SubBuilder() { Str = str };
            }
            /// <summary>
            /// Importing copies the source's XML, so the source node stays in its own tree.
            /// </summary>
            public static implicit operator SubBuilder(PkElm xin)
            {
                return new SubBuilder() { Xin = xin };
            }
            /// <summary>
            /// Name, Type and Id read XmlElement, so they are valid only after it is set;
            /// GetAttribute gives "" rather than null when missing.
            /// </summary>
            public string Name { get => XmlElement.Name; }
            public string Type { get => XmlElement.GetAttribute("Type"); }
            public string Id { get => XmlElement.GetAttribute("id"); }
            protected override void OnFirstInit()
            {
                // Parent is Curr for the kinds that add a child and Curr.Parent otherwise. E is
                // resolved, then the node is placed, and only then are its children wrapped.
                Me.Parent = (Kind.In(InsertKind.Append, InsertKind.ToBegin, InsertKind.Xe)) ? Curr : Curr.Parent;
                Me.E = GetXe();
                FirstInit();
                Me.InitChildrenCore();
            }

            private XmlElement GetXe()
            {
                // Xe and Convert return an existing element; for Str and Xin, each call builds a
                // fresh element.
                if (Kind == InsertKind.Xe) return XmlElement;
                if (Kind == InsertKind.Convert) return Curr.E;
                if (Str != null)
                    return Curr.Doc.CreateXe(Str);
                else return (XmlElement)Curr.Doc.ImportNode(Xin.E, true);
            }
            private void FirstInit()
            {
                // Each kind updates the XML and Items at matching positions. With Curr at index 2,
                // Before inserts at 2 and Curr moves to 3, while After inserts at 3. Replace and
                // Convert overwrite Curr's slot; Xe only adds to Items because the element already
                // sits in the XML.
                switch (Kind)
                {
                    case InsertKind.Append:
                        Curr.E.AppendChild(Me.E);
                        Curr.Items.Add(Me);
                        break;
                    case InsertKind.ToBegin:
                        InsertToBegin();
                        break;
                    case InsertKind.Before:
                        Curr.Parent.E.InsertBefore(Me.E, Curr.E);
                        Curr.Parent.Items.Insert(Curr.IndexCore, Me);
                        break;
                    case InsertKind.After:
                        Curr.Parent.E.InsertAfter(Me.E, Curr.E);
                        Curr.Parent.Items.Insert(Curr.IndexCore + 1, Me);
                        break;
                    case InsertKind.Replace:
                        ReplaceCurrent();
                        break;
                    case InsertKind.Convert:
                        Curr.Parent.Items[Curr.IndexCore] = Me;
                        break;
                    case InsertKind.Xe: //Curr此时为父节点
                        Curr.Items.Add(Me);
                        break;
                    default: throw Gbl.Exception();
                }
            }
            /// <summary>
            /// Curr and Kind are set first because GetXe and the parent choice read them. The
            /// default creator lets the parent's BuildSub pick the wrapper type from the element
            /// name; a supplied Creator picks it itself.
            /// </summary>
            public PkElm Build(PkElm curr, InsertKind type)
            {
                Curr = curr; Kind = type;
                if (Creator == null) Creator = bb =>
                {
                    if (XmlElement == null) XmlElement = GetXe();
                    PkElm parent = Kind.In(InsertKind.Append, InsertKind.ToBegin, InsertKind.Xe) ? Curr : Curr.Parent;
                    return parent.BuildSub(bb);
                };
                return Creator(this);
            }
            /// <summary>
            /// Same as Build, but the default creator fixes the type to ELM through BuildCore, and
            /// the result is cast.
            /// </summary>
            public ELM Build<ELM>(PkElm curr, InsertKind type) where ELM : PkElm
            {
                Curr = curr; Kind = type;
                if (Creator == null) Creator = bb =>
                {
                    if (XmlElement == null) XmlElement = GetXe();
                    return bb.BuildCore<ELM>();
                };
                return (ELM)Creator(this);
            }
            private void InsertToBegin()
            {
                // With children present, the new element goes before the first wrapped child's
                // element, so any leading text or comment nodes stay ahead of it. With no children
                // it is appended.
                if (Curr.Count > 0)
                {
                    Curr.E.InsertBefore(Me.E, Curr.Items[0].E);
                    Curr.Items.Insert(0, Me);
                }
                else
                {
                    Curr.E.AppendChild(Me.E);
                    Curr.Items.Add(Me); //无相对位移
                }
            }
            private void ReplaceCurrent()
            {
                // A root cannot be replaced. The new element takes Curr's XML position and Items
                // slot; Curr keeps its own subtree.
                if (Curr.Parent == null) throw Gbl.Exception();
                Curr.Parent.E.ReplaceChild(Me.E, Curr.E);
                Curr.Parent.Items[Curr.IndexCore] = Me;
                // Cleared last because IndexCore on the line above reads Curr.Parent.
                Curr.Parent = null;
            }
        } //class Builder
    }
}
