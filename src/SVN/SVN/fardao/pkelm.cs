/*
 * The embedded AreaList XML is loaded once, in the static constructor, into AreaListRoot as a tree
 * of ProvinceElm entries. Their "Area" and "City" children are built as AreaElm. Lookups go by
 * short name, full name or the 代码 attribute, and Get省份地区 decodes a number into province and area
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Management;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml.Schema;


namespace BelsaVo {
	/// <summary>
	/// 管理缩略词
	/// </summary>
	public class ProvinceElm : RootElm<ProvinceElm> {
		public static ElmList<ProvinceElm> AreaListRoot;

		protected override PkElm BuildSub(string name) {
			switch (name) {
				case "Area":
				case "City":
					return new AreaElm();
				default:
					return base.BuildSub(name);
			}
		}

		static ProvinceElm() {
			var asm = typeof(ProvinceElm).Assembly; //当前命名空间
			// The first resource ending in ".AreaList" or ".AreaList.xml" is used. If none is
			// found, the exception surfaces as a TypeInitializationException on first use of the
			// type.
			var res地址 = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".AreaList") || n.EndsWith(".AreaList.xml"));
			if (res地址 == null) throw new Exception("未能找到嵌入的XML文件：AreaList.xml");
			var strm1 = asm.GetManifestResourceStream(res地址);
			AreaListRoot = PkElm.LoadStream<ElmList<ProvinceElm>>(strm1, null);
		}
		public static string AreaListRootVersion {
			get { return AreaListRoot.Attr("Version"); }
		}

		public static ProvinceElm Find(string 全称或简称) {
			// Matches either 简称 or 全称. It returns null when nothing matches and throws when more
			// than one matches.
			return AreaListRoot.OfType<ProvinceElm>().SingleOrDefault(p => 全称或简称.In(p.简称, p.全称));
		}

		public IEnumerable<AreaElm> Areas { get { return this.OfType<AreaElm>(); } }
		public string 简称 { get { return Name; } }
		public string 全称 { get { return Attr("全称"); } }
		public string 代码 { get { return Attr("代码"); } }
		public bool Is直辖市 { get { return NodeName == "Province" && 代码.In("21", "22", "23", "24"); } }
		public string 所属区域 { get { return Attr("所属区域"); } }
		public static void Get省份地区(string 编号, out string sf, out string dq) {
			// Characters 2–3 give the province code. For "xx2100", code "21" starts with '2', so
			// only sf is set. For "xx3105", province "31" and area "05" are looked up. Single
			// throws when a code is absent.
			var code省份 = 编号.Substring(2, 2);
			if (code省份[0] == '2') {
				sf = AreaListRoot.Single(e => e.代码 == code省份).Name;
				dq = null;
			}
			else {
				var code地区 = 编号.Substring(4, 2);
				var p省份 = AreaListRoot.Single(e => e.代码 == code省份);
				sf = p省份.Name;
				dq = p省份.Areas.Single(e => e.代码 == code地区).Name;
			}
		}
	}

	/// <summary>
	/// 管理缩略词中的子元素
	/// </summary>
	public class AreaElm : PkElm {
		public string 简称 { get { return Name; } }
		public string 全称 { get { return Attr("全称"); } }
		public string 代码 { get { return Attr("代码"); } }
		/// <summary>
		/// An area counts as 省会 only when its code is exactly "20".
		/// </summary>
		public bool Is省会 { get { return 代码 == "20"; } }
		public string 所属省份 { get { return Parent.Name; } }
	}
}
