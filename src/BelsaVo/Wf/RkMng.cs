/*
 * Keeps resource configuration roots, each loaded from the embedded RmConfig.xml of a given
 * assembly. A root holds Prefix elements that contain Data elements, and a ResKey is resolved by
 * its Prefix and Name. Lookups scan roots in Initialize order and return the first match.
 */
using System.Collections.Generic;
using static BelsaVo.Gbl;
using static BelsaVo.ExtendedMethods;
using static BelsaVo.StrEx;
using System.IO;
using System.Reflection;
using System.Linq;

namespace BelsaVo.Wf {
	public static class RkMng {
		public class ConfigElm : PkElm {
			protected override PkElm BuildSub(SubBuilder bb) {
				// Only Prefix children are allowed under a root, and only Data under a Prefix;
				// anything else throws.
				if(bb.Name!="Prefix")throw Exception(null);
				return new PrefixElm(bb);
			}
			public ConfigElm(Builder bb) : base(bb) { }
			public DataElm GetData(ResKey rk) {
				string pp=rk.Prefix;
				string nn=rk.Name;
				PrefixElm p=this.OfType<PrefixElm>().SingleOrDefault(p1=>p1.Name==pp);
				// SingleOrDefault throws if two prefixes or two data elements share a name.
				return p?.OfType<DataElm>().SingleOrDefault(d=> d.Name==nn);
			}
		}
		public class PrefixElm : PkElm {
			protected override PkElm BuildSub(SubBuilder bb) {
				if(bb.Name!="Data")throw Exception(null);
				return new DataElm(bb);
			}
			public PrefixElm(Builder bb) : base(bb) {}
		}
		public class DataElm : PkElm {
			public string Prefix=> Parent.Name;
			public Res8 Rid => (Res8)Attr("Rid");
			public ResKey Rk => (ResKey)(Prefix+"."+Name);
			public string Path => Attr("Path");
			public string Text => Attr("Text");
			public string FullPath => Rid.FullPath;
			public DataElm(Builder bb) : base(bb) { }
			public string ReadText() {
				// In debug mode the text is read from the file at FullPath, otherwise through the
				// Res8 resource.
				if(IsDebug) {
					return File.ReadAllText(FullPath);
				} else {
					return Rid.ReadText();
				}
			}
		}
		private static List<ConfigElm> Roots=new List<ConfigElm>();
		[BelsaVoConfig]
		public static void Initialize(params System.Type[] typeAssemblies) {
			foreach(Assembly ass in typeAssemblies.Select(t => t.Assembly)) { 
				string prjName=ass.GetName().Name;
				// A three-character name ending in a digit loses that digit: "Ab5" gives "Ab",
				// while "Abcd" stays unchanged.
				string nn=prjName.Length==3 && char.IsDigit(prjName.Last())? prjName.LeftMinus(-1) : prjName;
				ConfigElm r=PkElm.Load<ConfigElm>( ass.GetManifestResourceStream("BelsaVo.Wf."+nn+".RmConfig.xml")); //根据名称组成绝对URI：编码与namespace相同，\==.
				// The root's name must equal the full assembly name, such as "Ab5", even though
				// the resource path used the trimmed form.
				if(r.Name!=prjName)throw Exception(null);
				Roots.Add(r);
			}
		}
		public static DataElm GetData(ResKey rk) {
			foreach(var r in Roots) {
				DataElm e=r.GetData(rk);
				if(e!=null)return e;
			}
			return null;
		}
		public static DataElm Get声音文本资源(string text) { //按照文本查找
			foreach(var r in Roots) {
				foreach(PrefixElm p in r){
					foreach(DataElm d in p){
						// Matches on TextOrName and returns the first hit in root, prefix and data
						// order.
						if(d.TextOrName==text)return d;
					}
				}
			}
			return null;
		}
	}
}
