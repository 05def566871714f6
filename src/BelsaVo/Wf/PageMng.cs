/*
 * RediMng ties a Csx configuration tree to an owner object, a page and the current data, and
 * resolves placeholders in that tree. RediBuilder runs at first initialization: it finds the
 * source Csx, picks the page and stores a clone. FilterCase rebuilds Csx from the original
 * document and drops elements whose Switch is off. It then removes elements whose Case fails
 * against the new Data. ReplacePars then fills {name} placeholders in every attribute. Attribute
 * lookups cascade from the owner instance to Curr, then Data, then the base manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using BelsaVo;
using System.Windows.Forms;

using System.Diagnostics;

namespace BelsaVo.Wf {
	public class RediMng:RediElm {
		protected class RediBuilder : PkElm.RootBuilder {
			protected object Owner;
			protected PageMng Page;
			protected CsxElm OrgCsx;
			/// <summary>
			/// With no RediElm given, the owner's type supplies one through FromType, so owner must
			/// then be non-null.
			/// </summary>
			public RediBuilder(object owner,PageMng page,RediElm elm,CsxElm orgCsx) :base(doc=>doc.LoadXml((elm??RediElm.FromType(owner.GetType())).OuterXml)) {
				Owner=owner;
				Page=page;
				OrgCsx=orgCsx;
			}
			protected override void OnFirstInit() {
				base.OnFirstInit();
				RediMng me=(RediMng)Me;
				if(OrgCsx==null) {
					// Without an owner the default "Csx" element is loaded; otherwise the owner's
					// type is resolved through DynUnit.GetCsxRoot.
					OrgCsx=Owner==null ? PkElm.Load<CsxElm>("Csx") : DynUnit.GetCsxRoot(Owner.GetType());
				}

				if(Page==null) {
					if(me is PageMng mgr) {
						Page=mgr;
					}
					if(Page==null && Owner is Control ctrl) {
						throw Gbl.Exception("待完善");
					}
				}
				me.Owner=Owner;
				me.Page=Page;
				// Cloned so later filtering and placeholder replacement never alter OrgCsx.
				me.Csx=OrgCsx.CloneDoc();

				if(me.Csx.Jk is string jk)me.Jk=jk;
				if(me.Csx.Pf is string pf)me.Pf=pf;
			}
		}
		private PkElm curr;
		public object Owner {get;private set;}
		public CsxElm Csx {get;private set;} //首次C=Model，继m渲染过程中不变
		public PkElm Data {get;set;} //data，csx
		public event Action<PkElm> CurrChanged;
		public PkElm Curr {
			get=>curr; 
			set {
				// CurrChanged fires only when the reference actually changes.
				if(curr!=value) {
					curr=value;
					CurrChanged?.Invoke(curr);
				}
			}
		}
		
		public PageMng Page {get;set;}
		public AsyncSql Asql => Page.Asql;
		
		public PrintElm GetPrint(string name=null) { //wf
			try {
				// Is保留括号 is true only while the element is cloned and is reset in finally even
				// when Clone替换 throws; the other Get methods follow the same pattern.
				SetBool("Is保留括号",true);
				return Csx.ByPath("Print"+(name).Fmt("[@Name='#']"))?.Clone替换<PrintElm>(this);
			}finally {
				SetBool("Is保留括号",false);
			}
		}
		public PrintElm GetExcel() { //wf
			try {
				SetBool("Is保留括号",true);
				// Excel output falls back to the Print element when no Excel element exists.
				return (Csx["Excel"]??Csx["Print"]).Clone替换<PrintElm>(this);
			}finally {
				SetBool("Is保留括号",false);
			}
		}
		public QrElm GetQr(string name=null) { //wf
			try {
				SetBool("Is保留括号",true);
				PkElm a=name==null ? Csx["Qr"] : Csx.ByPath("Qr[@Name='"+name+"']");
				return a?.Clone替换<QrElm>(this);
			}finally {
				SetBool("Is保留括号",false);
			}
		}
		public TsElm GetTs(string name=null) { //wf
			try {
				SetBool("Is保留括号",true);
				PkElm a=name==null ? Csx["Ts"] : Csx.ByPath("Ts[@Name='"+name+"']");
				return a?.Clone替换<TsElm>(this);
			}finally {
				SetBool("Is保留括号",false);
			}
		}
		public PkElm GetFb(string name=null) { //wf
			try {
				SetBool("Is保留括号",true);
				PkElm a=name==null ? Csx["Fb"] : Csx.ByPath("Fb[@Name='"+name+"']");
				return a?.Clone替换(this);
			}finally {
				SetBool("Is保留括号",false);
			}
		}
		public RediMng(object owner,PageMng page,RediElm elm=null,CsxElm orgCsx=null) : base(new RediBuilder(owner,page,elm,orgCsx)) { 
		}
		protected RediMng(RediBuilder rb) : base(rb) { 
		}
		public void FilterSwitch() {
			// Always restarts from the document's original element, so repeated calls do not
			// compound earlier removals.
			Csx=(CsxElm)Csx.Doc.OrgElm.CloneDoc();
			// ToArray materializes the matches before removal so the tree is not changed while it
			// is being enumerated.
			Csx.EnumAllChildren().Where(elm=> !IsSwitchOn(elm)).ToArray().ForEach(e=>e.Remove());
		}
		public void FilterCase(PkElm data) {
			Data=data;
			// Resetting Curr raises CurrChanged if Curr was set, before the tree is rebuilt for
			// the new Data.
			Curr=null;
			FilterSwitch();

			var list=new List<PkElm>();
			CollectCaseFailed(Csx,list);
			// Removal happens after collection; children of a failed element were never visited,
			// since its subtree goes with it.
			list.ToArray().ForEach(e=>e.Remove());
		}
		public void ReplacePars() {
			ReplaceParsTree(Csx);
		}
		public override string GetAttr(string name) { 
			//先取instance属性
			string p1;
			if(Csx!=null) {
				// The owner's value wins only when Csx is set and the value is a string.
				if(Gbl.GetInstanceAttr(Owner,name,out p1) && p1 is string p)return p;
			}
			//再级联取Curr,Data属性
			string g;		//由于属性会保证上下对引用的一致性，只需要单独赋值，不需要保证上下对一致。
			g=Curr?.Attr(name) ?? Data?.Attr(name);
			if(g!=null)return g;
			//再用管理器属性
			return base.GetAttr(name);
		}
		public override bool GetCond(string name,out bool b) {
			//先判断Is都在Data中出现的情况
			if(Data!=null && name.StartsWith("Is") && Data.Bool(name)) {
				b=true;return true;
			}
			//取instance条件
			if(Gbl.GetInstanceCond(Owner,name,out b))return true;
			//最后取默认条件
			return base.GetCond(name,out b);
		}
		public SbElm Sb {
			get {
				SbElm e=Csx.ByType<SbElm>();
				if(e==null) {
					Asql.Error("未定义Sb语句");
					return null;
				}
				return e.Clone替换<SbElm>(this);
			}
		}
		public SbElm GetSb(RediElm redi) { //wf
			SbElm e=redi.Name==null ? Csx.ByType<SbElm>() : Csx.ByName<SbElm>(redi.Name);
			if(e==null) {
				Page.Error("未定义Sb:"+redi.Name);
				return null;
			}
			PkElm org=Data;
			// Data is swapped to redi so its attributes fill the Sb placeholders, and is restored
			// in finally.
			Data=redi;
			try {
				return e.Clone替换<SbElm>(this);
			}finally {
				Data=org; //只能退回，因为sql中含有{}参数
			}
		}
		public override string GetXpath(string pars) {
			// For pars "A,B*" with A="1" and B undefined, the result is @A="1" and not (@B); an
			// undefined name without "*" throws.
			return pars.Split(',').Join(key=> {
				string k=key.EndsWith("*") ? key.LeftMinus(-1) : key;
				string attr=GetAttr(k);
				if(attr!=null) {
					return "@"+k+"=\""+attr+"\"";
				}else{
					if(key==k) throw Gbl.Exception("未定义参数："+key);
					return "not (@"+k+")";
				}
			}," and ");
		}
		private string ADebugCsx=>Csx?.AOuterXml编辑格式;
		private bool IsSwitchOn(PkElm elm) { //wf
			string name=elm.Attr("Switch");
			if(string.IsNullOrEmpty(name))return true;
			return GetSwitchCond(name);
		}
		private bool GetSwitchCond(string name) { //wf代码分合规则
			bool b;
			// Switch is resolved only by base conditions, ignoring Data and the owner; an
			// unresolved name counts as off.
			return base.GetCond(name,out b) ? b : false; //找不到配置参数和规则，缺省为false
		}
		private void CollectCaseFailed(PkElm parent,List<PkElm> list) { //wf代码分合规则
			foreach(PkElm elm in parent) { //系统根中引用上级根时，配置路径必须相同
				if(!IsCaseOk(elm)) {
					list.Add(elm); continue;
				}
				CollectCaseFailed(elm,list);
			}
		}
		private bool IsCaseOk(PkElm elm) { //wf代码分合规则
			string a4=elm.Attr("Case");
			if(string.IsNullOrEmpty(a4))return true; //没有条件：判断通过
			// "#" passes when any child of Data has an attribute named by the element's Name; with
			// no Data it always passes.
			if(a4=="#")return DataHasAttr(elm.Attr("Name")); //'name#'：数据中存在属性名相同的子节点（表示列名是属性名），其子节点（column）关心data参数；
			if(a4.EndsWith("#"))throw Gbl.Exception("不再支持Case#的方式："+a4);
			bool b;
			// An unresolved Case counts as failed, so the element is removed.
			return GetCond(a4,out b) ? b : false; //找不到配置参数和规则，缺省为false
		}
		private bool DataHasAttr(string name) { //wf代码分合规则
			if(Data==null)return true;
			if(string.IsNullOrEmpty(name))return false; //若attr的值为空，表示传入对象不对
			return Data.Children.Any(e=>e.HasAttr(name));
		}
		private void ReplaceParsTree(PkElm parent) { //wf通用
			foreach(PkElm child in parent) {
				ReplaceParsAttrs(child);		//根
				ReplaceParsTree(child);		//子树
			}
		}
		private void ReplaceParsAttrs(PkElm pk) { //wf
			foreach(string kn in pk.AttrNames) {
				string va=pk.Attr(kn);
				if(ReplaceBraces(ref va))pk.SetAttr(kn,va);
			}
		}
		private bool ReplaceBraces(ref string text) { //仅有括号变量
			// "{Id}-{X*}" with Id="5" and X undefined becomes "5-"; an undefined name without "*"
			// throws. Returns true whenever a placeholder was found, so the attribute is
			// rewritten.
			var us=Regex.Match大括号参数(text).ToList();
			if(us.Count==0)return false;
			foreach(string u in us) {
				string k=u.EndsWith("*") ? u.LeftMinus(-1) : u;
				string attr=GetAttr(k);
				if (attr != null) {
					text = text.Replace("{" + u + "}", attr);
				} else if (k!=u) {
					text = text.Replace("{" + u + "}", "");
				} else {
					throw Gbl.Exception("未定义参数：" + u);
				}
			}
			return true;
		}
	}
}
