/*
 * Binds a template element tree to an owner object and its data. ReBuild clones the original
 * template and removes every child whose "Case" attribute evaluates to false. GetAttr resolves a
 * name in this order: the owner's string or int field or property, the current record, the full
 * data, then this element's own attributes; the owner step applies only once Root exists. Sql
 * builds query selectors from "Sb" elements, filling their values through GetAttr. The constructor
 * links owner and page, copies Pf and Jk from the template, runs initAction, and then rebuilds.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace BelsaVo {
	public class RediMng : RediElm {
		public CsxElm Root;

		/// <summary>完整数据</summary>
		public PkElm Data;

		/// <summary>当前记录，如果Data为Root似乎没什么用了 ，只有Data是Collection类型才还有意义</summary>
		public PkElm Curr;

		readonly CsxElm OrgCsx;

		public readonly object Owner;

		public static void Create(RediElm elm, CsxElm orgCsx, IDyn owner,Wf.PageMng page, Action initAction) {
			LoadXml(elm.OuterXml, () => new RediMng(orgCsx, owner, page, initAction));
		}

		public Wf.PageMng Page { get; private set; }

		public AsyncSql Asql { get { return Page.Asql; } }

		protected RediMng(CsxElm orgCsx, object owner, Wf.PageMng pageMng, Action initAction) {
			OrgCsx = orgCsx;
			Owner = owner;
			Page = pageMng;
			// When the instance is itself a Wf.PageMng, it becomes its own Page and is assigned to
			// an IPage owner.
			var page = this as Wf.PageMng;
			if(page != null) {
				Page = page;
				var iPage = owner as IPage;
				if(iPage != null) iPage.Page = page;
			}
			var dyn = owner as IDyn;
			if(dyn != null) dyn.Redi = this;
			// Pf is inherited from the template only when this element lacks it.
			if(!HasAttr("Pf")) SetAttr("Pf", OrgCsx?.Attr("Pf"));
			string jk = OrgCsx?.Attr("Jk");
			if(jk != null) Jk = jk;
			// initAction runs before ReBuild, whose Case checks read attributes through GetAttr.
			initAction?.Invoke();
			if(OrgCsx != null) ReBuild(null);
		}

		public void ReBuild(PkElm data) {
			Data = data;
			Root = OrgCsx.Clone<CsxElm>((Func<string, string>)null);
			// Failing elements are collected into an array first and removed afterwards.
			Root.EnumAllChildren().Where(Case失败).ToArray().ForEach(e => e.Remove());
			Curr = Data?.FirstChild;
		}

		bool Case失败(PkElm elm) { return !Case条件(elm); }

		/// <summary>
		/// An empty Case keeps the element. "#" tests the data for the Name attribute. Any other
		/// value ending in "#" keeps it. "X" keeps it when X has a value, or when that value parses
		/// as true if X starts with "Is". "!X" negates that test. "K=V" compares for equality, with
		/// "K=" meaning null. "K!=V" negates the comparison. For example, "Mode!=Edit" splits to
		/// key "Mode!" and "Edit", so the element is kept unless Mode is "Edit".
		/// </summary>
		bool Case条件(PkElm elm) {
			string cond = elm.Attr("Case");
			if(string.IsNullOrEmpty(cond)) return true;
			if(cond == "#") return 井号条件(elm.Attr("Name"));
			if(cond.EndsWith("#")) return true;
			bool negate = false;
			string[] parts = cond.Split('=');
			if(parts.Length == 1) {
				if(cond[0] == '!') {
					cond = cond.Substring(1);
					negate = true;
				}
				string value = GetAttr(cond);
				if(cond.StartsWith("Is")) return Parser.ToBool(value) ^ negate;
				return (value != null) ^ negate;
			}
			string key = parts[0];
			string expected = parts[1];
			if(expected == "") expected = null;
			if(key.EndsWith("!")) {
				key = key.Left(key.Length - 1);
				negate = true;
			}
			return (GetAttr(key) == expected) ^ negate;
		}

		bool 井号条件(string name) {
			// With no data every element is kept, and an empty name drops the element. Otherwise
			// the element is kept if any data child has that attribute.
			if(Data == null) return true;
			if(string.IsNullOrEmpty(name)) return false;
			return Data.Children.Any(e => e.HasAttr(name));
		}

		public string GetAttr(string name) {
			if(Root != null) {
				string value = GetOwnerValue(name);
				if(value != null) return value;
			}
			// The first non-null value wins: current record, then full data, then this element.
			return Curr?.Attr(name) ?? Data?.Attr(name) ?? Attr(name);
		}

		/// <summary>
		/// Only string and int members are read, and any other type gives null. When a field with
		/// the name exists, properties are not checked.
		/// </summary>
		string GetOwnerValue(string name) {
			var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			Type type = Owner.GetType();
			FieldInfo field = type.GetField(name, flags);
			if(field != null) {
				if(field.FieldType == typeof(string)) return (string)field.GetValue(Owner);
				if(field.FieldType == typeof(int)) return field.GetValue(Owner).ToString();
			} else {
				PropertyInfo prop = type.GetProperty(name, flags);
				if(prop != null) {
					if(prop.PropertyType == typeof(string)) return (string)prop.GetValue(Owner, null);
					if(prop.PropertyType == typeof(int)) return prop.GetValue(Owner, null).ToString();
				}
			}
			return null;
		}

		public SqlSelecter Sql(string name = null) {
			// A null name selects the child at path "Sb". Otherwise the lookup is by name.
			SbElm sb = name == null ? Root.ByPath<SbElm>("Sb") : Root.ByName<SbElm>(name);
			if(sb == null) {
				Error("未定义Sb:" + name);
				return null;
			}
			return new SqlSelecter(Asql, sb.Clone<SbElm>(new Func<string, string>(GetAttr)));
		}

		public SqlSelecter Sql(string name, Func<string, string> get参数) {
			SbElm sb = name == null ? Root.ByPath<SbElm>("Sb") : Root.ByName<SbElm>(name);
			if(sb == null) {
				Error("未定义Sb:" + name);
				return null;
			}
			// The caller's getter is tried first, falling back to GetAttr when it returns null.
			Func<string, string> getValue = key => get参数(key) ?? GetAttr(key);
			return new SqlSelecter(Asql, sb.Clone<SbElm>(getValue));
		}

		[Conditional("DEBUG")]
		public void Debug(string msg) { }

		public void Prompt(string msg) { Page.Prompt(msg); }

		public void Error(string msg) { Page.Error(msg); }

		public void Error(Exception ex) { Error(Gbl.GetExceptionMsg(ex)); }
	}
}
