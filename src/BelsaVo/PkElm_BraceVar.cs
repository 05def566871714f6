/*
 * Expands brace placeholders in the XML of a PkElm tree by looking up each placeholder's name in a
 * "Para" element. The nested BraceVar base class holds a shared regex loop, Replace, that swaps
 * each distinct brace match for whatever the subclass's GetBraceText returns, and keeps going
 * until a pass changes nothing. Def rewrites the root's inner XML in place, leaving out the Para
 * element, and then replaces every Par element with the XML looked up for its name. Rpt works on a
 * clone instead: it resolves names against data attributes first and renders Para entries such as
 * Grd, Tbl, Lst, Caption and Foot into HTML table markup inside Body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BelsaVo
{
    public partial class PkElm
    {
        /// <summary>
        /// The constructor is private, so only the classes nested here can derive from BraceVar.
        /// </summary>
        public abstract class BraceVar
        {
            /// <summary>
            /// 替换DD编辑中常见的大括号
            /// </summary>
            /// <param name="elm"></param>
            public static void 替换系统参数(PkElm elm)
            {
                // The returned root is discarded, because Def changes the given element in place.
                替换大括号内容Def(elm);
            }
            protected abstract string GetBraceText(string text);
            private BraceVar() { }
            /// <summary>
            /// Returns null when the first pass finds nothing to replace, so callers treat null or
            /// empty as "leave unchanged". Each pass matches again against the updated text, so a
            /// replacement that itself contains braces is expanded on a later pass.
            /// </summary>
            private string Replace(string text)
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(Regex.大括号参数_支持嵌套);
                string rt = null;
                for (; ; )
                {
                    MatchCollection matches = regex.Matches(text);
                    bool replaceTrue = false;
                    // Identical placeholders are looked up only once, since string.Replace already
                    // swaps every occurrence of that match.
                    foreach (Match match in matches.OfType<Match>().DistinctBy(m => m.Value))
                    {
                        //按{xx}式样
                        string val = match.Groups["Val"].Value;
                        string newVal = GetBraceText(val);//按DD编辑方式被用户解析出的编辑字符串，展开替换成XML
                        // A null lookup means the name is unknown, and that placeholder stays in
                        // the text as written.
                        if (newVal != null)
                        {
                            rt = text = text.Replace(match.Value, newVal);
                            replaceTrue = true;
                        }
                    }
                    if (!replaceTrue) return rt;
                }
            }
            #region 1-替换大括号内容
            /// <summary>
            /// 替换定义类原型：目前仅使用此方法
            /// </summary>
            /// <param name="root"></param>
            /// <returns></returns>
            public static PkElm 替换大括号内容Def(PkElm root)
            {
                // The Def constructor does all the work, and the same root object comes back.
                Def def = new Def(root);
                return def.Root;
            }
            /// <summary>
            /// 替换表格类原型
            /// </summary>
            /// <param name="root"></param>
            /// <returns></returns>
            public static PkElm 替换大括号内容Rpt(PkElm root)
            {
                // Rpt cloned the root in its constructor, so the element passed in here is never
                // changed; Clone performs the expansion.
                Rpt def = new Rpt(root);
                return def.Clone();
            }
            public class Def : BraceVar
            {
                public PkElm Root;
                public PkElm Para;
                public Def(PkElm root)
                {
                    Root = root;
                    Para = Root.ByPath("Para");
                    // Without a Para child there is nothing to look up, so the root is left as it
                    // is.
                    if (Para == null) return;
                    // Para's markup is cut out before expansion so its own content is not
                    // expanded; once any replacement happens, the rewritten root no longer
                    // contains Para.
                    string xml = root.InnerXml.Replace(Para.OuterXml, null);
                    string str = Replace(xml);
                    if (!string.IsNullOrEmpty(str))
                        Root.InnerXml = str;
                    // Para was captured before the rewrite, so Par lookups still use it; a Par
                    // name with no definition throws instead of being left in place.
                    foreach (PkElm e in Root.OfPath("//Par"))
                    {
                        string key = e.Name;
                        string xml2 =
                            GetBraceText(key);
                        if (xml2 == null) throw Gbl.Exception("未能找到Par内容：" + key);
                        e.Replace(PkElm.Load(xml2));
                    }
                }

                /// <summary>
                /// Returns null when Para has no element with that name. A Txt element yields its
                /// value, a Fld element yields "name=value", an Inn element yields its inner XML,
                /// and any other element yields its whole outer XML.
                /// </summary>
                private static string GetKeyText(PkElm para, string key)
                {
                    PkElm e = para.ByName(key);
                    if (e == null) return null;
                    switch (e.NodeName)
                    {
                        case "Txt": return e.Val;
                        case "Fld": return e.Name + "=" + e.Val;
                        case "Inn": return e.InnerXml;
                    }
                    return e.OuterXml;
                }
                /// <summary>
                /// An attribute on Para whose name is the whole text, parentheses included, wins
                /// first. Otherwise "Msg(a,b)" splits into key "Msg" and arguments ["a","b"], and
                /// if Msg's text is "{0} to {1}" the result is "a to b". A '(' at position 0 does
                /// not count as an argument list.
                /// </summary>
                public static string GetBraceText(PkElm para, string text)
                {
                    if (para == null) return null;
                    if (para.HasAttr(text)) return para.Attr(text);
                    int ptr = text.IndexOf('(');
                    string[] paras = null;
                    string key = ptr > 0 ? text.Substring(0, ptr) : text;
                    if (ptr > 0)
                    {
                        // LastIndexOf keeps any inner parentheses inside the arguments; ptr1 is -1
                        // when there is no ')', which also fails the check below.
                        int ptr1 = text.LastIndexOf(')');
                        if (ptr1 < ptr) throw Gbl.Exception("未能找到匹配的括号！");
                        paras = text.Substring(ptr + 1, ptr1 - ptr - 1).Split(',');
                    }
                    string rt = GetKeyText(para, key);
                    if (!string.IsNullOrEmpty(rt) && paras != null)
                    {
                        for (int i = 0; i < paras.Length; i++)
                            rt = rt.Replace("{" + i + "}", paras[i]);
                    }
                    return rt;
                }
                protected override string GetBraceText(string text) { return GetBraceText(Para, text); }
            }
            class Rpt : BraceVar
            {
                PkElm Root;
                PkElm Para, Data, Body;
                /// <summary>
                /// "A=B" compares attribute A with "B"; "A=" matches only when A resolves to null;
                /// a bare name is read as a boolean with Parser.ToBool.
                /// </summary>
                bool IsTrue(string cond, PkElm data)
                {
                    int ptr = cond.IndexOf('=');
                    if (ptr < 0) return Bool(cond, data);
                    else
                    {
                        string v=(ptr == cond.Length - 1) ? null : cond.Substring(ptr + 1);
                        return (Attr(cond.Substring(0, ptr), data) == v);
                    }
                }
                /// <summary>
                /// Walks from the given node up through its parents, stops after reaching Data, and
                /// then falls back to Para's attribute of the same name.
                /// </summary>
                string Attr(string name, PkElm data)
                {
                    for (; data != null; data = data.Parent)
                    {
                        string val = data.Attr(name);
                        if (val != null) return val;
                        if (data == Data) break;
                    }
                    return Para.Attr(name);
                }
                bool Bool(string name, PkElm data)
                {
                    return Parser.ToBool(Attr(name, data));
                }
                /// <summary>
                /// Picks a renderer by element name; unknown elements go out as their raw outer
                /// XML.
                /// </summary>
                string GetParaText(PkElm para, PkElm data)
                {
                    switch (para.NodeName)
                    {
                        case "Inn": return para.InnerXmlOrNull;
                        case "Grd": return GrdText(para, data);
                        case "Tbl": return TblText(para, data);
                        case "Cap": return CapText(para, data);
                        case "Lst": return LstText(para, data);
                        case "Caption": return CaptionText(para, data);
                        case "Foot": return FootText(para, data);
                    }
                    return para.OuterXml;
                }
                /// <summary>
                /// Rows are the nodes at the Data path relative to data. Columns come from the
                /// Fields list, or else from the distinct Enum中文属性 values of data's children. Each
                /// cell recurses into GetBraceTextCore with the row node as data, so a field
                /// resolves to that row's attributes first. No columns yields null.
                /// </summary>
                string GrdText(PkElm para, PkElm data)
                {
                    if (data == null) return null;
                    string dataXPath = para.Attr("Data") ?? "."; //指定源数据相对路径，未指定则仍为当前节点
                    string[] fields = para.HasAttr("Fields") ?
                                            para.Attr("Fields").Split(',').ToArray() :
                                            data.Children.SelectMany(e => e.Enum中文属性()).Distinct().ToArray(); //指定字段，未指定则源节点中文属性
                    if (fields.Length == 0) return null;
                    string txt = data.OfPath(dataXPath).Merge(d => "<tr>" + fields.Merge(s => "<td>" + GetBraceTextCore(s, d) + "</td>") + "</tr>");
                    string cls=@para.Attr("Class");
                    cls = " class='" + (cls ?? "g0") + "'";
                    return $"<table{cls}>{txt}</table>";
                }
                /// <summary>
                /// Children before the first Foot or tfoot form the head, the grid fills the
                /// middle, and the children from that Foot onward form the foot. A Foot child is
                /// rendered by FootText through GetParaText.
                /// </summary>
                string TblText(PkElm para, PkElm data)
                {
                    if (data == null) return null;
                    string for_head = para.Children.TakeWhile(e => !e.NodeName.In("Foot", "tfoot")).Merge(e => GetParaText(e, data));
                    string for_data = GrdText(para, data);
                    string for_foot = para.Children.SkipWhile(e => !e.NodeName.In("Foot", "tfoot")).Merge(e => GetParaText(e, data));
                    string cls=@para.Attr("Class");
                    cls=" class='"+(cls??"t0")+"'";
                    return $"<table{cls}>{for_head}{for_data}{for_foot}</table>";
                }
                string CapText(PkElm para, PkElm data)
                {
                    return null;
                }
                /// <summary>
                /// The row template is built once from the list element and the outer data; only
                /// the item index differs between rows.
                /// </summary>
                string LstText(PkElm para, PkElm data)
                {
                    if (data == null) return null;
                    string dataXPath = para.Attr("Data"); //指定源数据相对路径
                    string cls=@para.Attr("Class");
                    string for_td_icon = LstIconText(para.Attr("Icon"),cls);
                    string for_td_right = lstRightText(para, data);
                    string for_td = "<table><tbody><tr>" + for_td_icon + for_td_right + "</tr></tbody></table>";
                    cls = " class='" + (cls ?? "r0") + "'";
                    for_td = "<div" + cls + " onclick='OnItemClick({Xpath})'>" + for_td + "</div>";
                    // The index is 1-based, so the third node for Data="Item" gets '(Item)[3]'
                    // wrapped in &apos; entities for the click handler.
                    int n = 0; //第n项的相对路径，使点击处理得知所点击的项
                    string rt = data.OfPath(dataXPath).Merge(e => {
                        string forTyId=for_td.Replace("{Xpath}","&apos;("+dataXPath+")["+ ++n +"]&apos;");

                        return forTyId;
                    });
                    return rt;
                }
                string LstIconText(string png,string cls)
                {
                    if (png == null) return null;
                    string src = "https://assets.example/Images/" + png;
                    // Class "r1" selects the icon1 style, and any other class or none selects
                    // icon0; the caption and menu cells below follow the same rule.
                    cls = " class='" + (cls == "r1" ? "icon1" : "icon0") + "'";
                    return $"<td{cls}><img alt='' src='{src}' /></td>";
                }
                string LstCaptionText(string txt,string cls)
                {
                    if (txt == null) return null;
                    cls = " class='" + (cls == "r1" ? "caption1" : "caption0") + "'";
                    return $"<td{cls}><div>{txt}</div></td>";
                }
                string LstMenuText(string vals,string cls)
                {
                    if (vals == null) return null;
                    cls = " class='" + (cls == "r1" ? "menu1" : "menu0") + "'";
                    // The doubled braces give the literal {Menu} and {Xpath}; {Menu} is filled in
                    // here, and {Xpath} is left for LstText to fill per item.
                    string rt=$"<td{cls} onclick='OnCreateMenu(event,{{Menu}},{{Xpath}})'><img alt='' src='https://assets.example/Images/选项.png' /></td>";
                    return rt.Replace("{Menu}","&apos;"+vals+"&apos;");
                }
                string LstDetailText(PkElm para, PkElm data)
                {
                    // Each child is rendered against the same data, and the result is wrapped as a
                    // details row only when there is text.
                    string txt=para.Children.Merge(e => GetParaText(e, data));
                    if (txt != null) txt = "<tr class='" + (para.Attr("Class") == "r1" ? "details1" : "details0") + "'><td>" + txt + "</td></tr>";
                    return txt;
                }
                string LstTitleText(PkElm para, PkElm data)
                {
                    string cls = para.Attr("Class");
                    string for_caption = LstCaptionText(para.Attr("Caption"),cls);
                    string for_menu = LstMenuText(para.Attr("Menu"),cls);
                    // Returns null when there is neither a Caption nor a Menu attribute, so no
                    // empty title row is emitted.
                    if (for_caption==null && for_menu == null) return null;
                    return "<tr><td><table><tbody><tr>" + for_caption + for_menu + "</tr></tbody></table></td></tr>";

                }
                string lstRightText(PkElm para, PkElm data)
                {
                    string for_title = LstTitleText(para, data);
                    string for_detail = LstDetailText(para, data);
                    // Returns null when there is neither a title nor details, so lstRightText adds
                    // no empty cell.
                    if (for_title == null && for_detail == null) return null;
                    return "<td><table><tbody>"+for_title+for_detail+"</tbody></table></td>";
                }
                string CaptionText(PkElm para, PkElm data)
                {
                    string subTxt = CaptionSubText(para, data);
                    string val = para.Val;
                    // A missing value drops the heading, leaving only the Sub text.
                    if (val != null) val = "<h2>" + val + "</h2>";
                    return val + subTxt;
                }
                string CaptionSubText(PkElm para, PkElm data)
                {
                    // Each Sub becomes a left-floated Val and a right-floated RVal, and the
                    // entries are joined with commas.
                    string txt = para.OfPath("Sub").Join(e => {
                        string v = e.Val;
                        string r = e.Attr("RVal");
                        if (v != null) v = "<div style='float:left'>" + v + "</div>";
                        if (r != null) r = "<div style='float:right'>" + r + "</div>";
                        return v + r;
                    }, ",");
                    return txt;
                }
                string FootText(PkElm para, PkElm data)
                {
                    string vals = para.Attr("Sum");
                    // A foot with no Sum attribute renders nothing.
                    if (vals == null) return null;
                    string[] sums = vals.Split(',');
                    // The row count uses the parent table's Data path, defaulting to the current
                    // node as GrdText does.
                    string dataXPath = para.Parent.Attr("Data") ?? ".";
                    vals = "<td>合计(" + data.OfPath(dataXPath).Count().ToString()+"行)</td>";
                    Dict<decimal> sumList = new Dict<decimal>();
                    vals += sumList.AllKeys.Skip(1).Merge(key=> "<td>"+
                        (sums.Contains(key)?sumList[key].ToString():null)+"</td>"
                    );
                    return "<tfoot><tr>" + vals + "</tr></tfoot>";
                }
                /// <summary>
                /// Para entries named here are removed after Body is expanded.
                /// </summary>
                List<string> UsedKeys = new List<string>();
                public Rpt(PkElm root)
                {
                    // The clone keeps the caller's tree intact; Data is the clone's first child,
                    // and all three parts must exist.
                    Root = root.Clone();
                    Para = Root["Para"];
                    Data = Root.FirstChild;
                    Body = Root["Body"];
                    Gbl.Assert(Para != null && Data != null && Body != null);
                }
                #region Element Dependent
                public PkElm Clone()
                {
                    // Only Body is expanded; if nothing was replaced, the clone is returned
                    // unchanged.
                    string xml = Replace(Body.InnerXml);
                    if (string.IsNullOrEmpty(xml)) return Root;
                    Body.InnerXml = xml;
                    foreach (string key in UsedKeys)
                        if (Para.ByName(key) != null) Para.ByName(key).Remove();
                    return Root;
                }
                /// <summary>
                /// 按DD编辑方式被用户解析出的编辑字符串，展开替换成XML
                /// </summary>
                /// <param name="text"></param>
                /// <returns></returns>
                protected override string GetBraceText(string text) { return GetBraceTextCore(text, Data); }
                /// <summary>
                /// Text containing '?' reads as "default?cond1?val1?cond2?val2", so the count of
                /// parts must be odd. "N/A?Paid?Yes" yields "Yes" when Paid is true and "N/A"
                /// otherwise. An empty chosen value becomes null, which leaves the placeholder in
                /// place.
                /// </summary>
                private string GetBraceTextCore(string text, PkElm data)
                {
                    int ptr = text.IndexOf('?');
                    if (ptr >= 0) //  text为表达式
                    {
                        string[] conds = text.Split('?');
                        Gbl.Assert(conds.Length % 2 == 1); // true/false 成对
                        string s = conds[0];
                        for (int i = 1; i < conds.Length; i += 2) //if ... 是偶数项
                        {
                            string exp = conds[i];
                            if (IsTrue(exp, data))
                            {
                                s = conds[i + 1]; //返回字段
                                break;
                            }
                        }
                        return (s == "") ? null : s;
                    }
                    ptr = text.IndexOf('(');
                    string[] paras = null;
                    string key = ptr > 0 ? text.Substring(0, ptr) : text;
                    if (ptr > 0)
                    {
                        // Unlike Def, the first ')' ends the arguments here, so a nested
                        // parenthesis cuts the argument list short.
                        int ptr1 = text.IndexOf(')');
                        if (ptr1 < ptr) throw Gbl.Exception("未能找到匹配的括号！");
                        paras = text.Substring(ptr + 1, ptr1 - ptr - 1).Split(',');
                    }
                    string rt = GetKeyText(key, data);
                    if (rt != null && paras != null)
                    {
                        for (int i = 0; i < paras.Length; i++)
                            rt = rt.Replace("{" + i + "}", paras[i]);
                    }
                    return rt;
                }

                /// <summary>
                /// A data or Para attribute with this name wins over a Para element of the same
                /// name.
                /// </summary>
                private string GetKeyText(string key, PkElm data)
                {
                    string user = Attr(key, data);
                    if (user != null) return user;

                    PkElm e = Para.ByName(key);
                    if (e == null) return null;
                    else return GetParaText(e, data);
                }
                #endregion 
            }
            #endregion
        }
    }
}
