/*
 * Loads units whose code and configuration are stored as resources listed in a shared root
 * configuration. Each lookup name is built from the unit name, a kind suffix ("Ass" or "Cfg") and
 * a version. Loaded assemblies are cached per resource key, and Create instantiates a type from
 * the cached assembly. GetCsxRoot finds the Csx configuration element for a type. It tries a
 * resource attached to the type, then the unit's configuration, then an embedded Config.xml beside
 * the type, and finally a new element built from the name.
 */
using System.Collections.Generic;
using System.Linq;
using static BelsaVo.Gbl;
using static BelsaVo.ExtendedMethods;
using static BelsaVo.StrEx;
using System.Reflection;

namespace BelsaVo.Wf {
	public class DynUnit { //Dyn
		private static PkElm RootConfig= null;
		/// <summary>
		/// Keyed by the Res8 resource so each assembly payload is unzipped and loaded at most once
		/// per process.
		/// </summary>
		static Dictionary <Res8,Assembly> Assemblies=new Dictionary<Res8,Assembly >();
		public static string GetXmPath(string ns) {
			return @"D:\P15\"+Def.ProductKey+@"\"+ns;
		}
		/// <summary>
		/// Uses the parameterless constructor through Assembly.CreateInstance; if the full name is
		/// not found, CreateInstance returns null and a reference-type DYN receives null.
		/// </summary>
		public static DYN Create<DYN>(string ve,string ns,string jk)	{ 
			Assembly ass=GetOrLoadAss(ve,ns);
			string fullName=Def.Namespace+"."+ns+"."+jk;
			object instance=ass.CreateInstance(fullName);
			return (DYN)instance;
		}
		public static Assembly GetOrLoadAss(string ve,string ns) {
			// A null version becomes "1": ns "Ab" with ve null looks up "AbAss1", and ve "0" looks
			// up "AbAss0".
			PkElm elm=RootConfig.ByName(ns+"Ass"+(ve??"1")); //条件：字母组合+形如"0","32"等
			Res8 res8=(Res8)elm?.Attr("rData");
			if(res8==null)throw Gbl.Exception("未能装载组件方式的动态内容："+ns);
			if( Assemblies.TryGetValue(res8,out Assembly ass))return ass;
			// The stored bytes are compressed, so they are unzipped before Assembly.Load.
			ass=Assembly.Load(UnZip(res8.ReadBytes()));
			Assemblies.Add(res8,ass);
			return ass;
		}
		public static CsxElm GetCsxRoot(System.Type type) { //此为在jkx.xxx.Yyy.Zzz类或csx.Yyy.Zzz类中重写的静态方法，用于寻找csx
			CsxElm root=PkElm.LoadResource<CsxElm>(type);
			if(root!=null)return root;
			// Takes the two namespace segments before the last one, innermost first: for
			// "A.B.C.D", nns is ["C","B"], so no is the immediate namespace and nn its parent.
			var nns=type.FullName.Split('.').Reverse().Skip(1).Take(2 ).ToList();
			string no=nns[0  ];
			string nn=nns[1  ];
			string jk=type.FullName.RightIndex('.');
			if(Def.ProductKey.NotIn("Jk5","Jk6","Jk")) {
				if(Is组件内容(no)) return GetCsxRoot(no,jk);
				if(Is组件内容(nn)) return GetCsxRoot(nn,jk);
			}
			// Replaces the "no.jk" tail with "no.Config.xml", so the embedded configuration is
			// looked for in the type's own namespace.
			string xn=type.FullName.Replace(no+"."+jk,no+".Config.xml");
			System.IO.Stream xs=type.Assembly.GetManifestResourceStream(xn);
			if(xs!=null) {
				RootElm<CsxElm> rEml1=RootElm<CsxElm>.Load(xs);
				CsxElm cEml1=rEml1.ByName(jk) as CsxElm;
				if(cEml1!=null)return cEml1;
			}else{
				// The parent namespace's Config.xml is tried only when the own-namespace resource
				// is missing; if that resource exists but has no jk element, control goes straight
				// to the final fallback.
				string ppp=type.FullName.Replace(nn+"."+no+"."+jk,nn+".Config.xml");
				xs=type.Assembly.GetManifestResourceStream(ppp);
				if(xs!=null) {
					RootElm<CsxElm> rEml2=RootElm<CsxElm>.Load(xs);
					CsxElm cEml2=rEml2.ByName(jk) as CsxElm;
					if(cEml2!=null) return cEml2;
				}
			}
			// Last resort: a new Csx element carrying only the name jk.
			return RootElm<CsxElm>.Load("Csx&Name="+jk);
		}
		public static CsxElm GetCsxRoot(string ns,string jk) { //仅用于新增
			return GetUnitRoot(ns).ByName<CsxElm>(jk) ?? RootElm<CsxElm>.Load("Csx&Name="+jk);
		}
		private static CsxElm GetUnitRoot(string ns) {
			if(Is组件内容(ns)) {
				switch(运行环境) {
				case 运行环境State.开发环境: return PkElm.Load<CsxElm>(System.IO.Path.Combine(GetXmPath(ns),"Config.xml"));
				case 运行环境State.测试环境: return LoadUnitCfg("0",ns);
				case 运行环境State.生产环境: return LoadUnitCfg(null,ns);
				default: throw Exception(null);
				}
			}else{
				System.Reflection.Assembly ass=System.Reflection.Assembly.GetEntryAssembly();
				string suffix="."+ns+".Config.xml";
				string resource=ass.GetManifestResourceNames().SingleOrDefault(s=>s.EndsWith(suffix));
				if(resource==null)return null;
				return RootElm<CsxElm>.Load(ass.GetManifestResourceStream(resource));
			}
		}
		private static CsxElm LoadUnitCfg(string version,string unit) {
			PkElm elm=RootConfig.ByName(unit+"Cfg"+(version??"1")); //条件：字母组合+形如"0","32"等
			Res8 res8=(Res8)elm?.Attr("rData");
			if(res8==null)throw Gbl.Exception("未能装载组件方式的动态内容："+unit);
			return RootElm<CsxElm>.Load(res8.FullPath);
		}
	}
}
