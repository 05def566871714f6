/*
 * Resources are found by ResKey, a Prefix plus a Name, through one of two static layers. GblRes2
 * is used when Is使用新资源方式 holds: its static constructor loads ResConfig.xml once into a tree of
 * Prefix and Data elements. Otherwise GetPath and ReadText pass through to GblRes. GblRes must be
 * filled by InitializeDocuments first; it splits the top-level elements of the embedded XML into
 * Parts and GlobalItems. In both layers a null or "*" prefix searches the global items, and any
 * other prefix searches the parts whose Prefix attribute matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

using Microsoft.Win32;
using BelsaVo.Wf;



namespace BelsaVo {
	public static class GblRes2 {
		/// <summary>
		/// This is worked out again on every access, but the static constructor reads it only once,
		/// so ResRoot is loaded only if the key matched when the type was first initialised.
		/// </summary>
		public static bool Is使用新资源方式 { get { return Def.ProductKey.In("Dt", "Ds", "Jk4", "Wn" ,"Cy", "Gl2"); } }
		public static ResConfigElm ResRoot { get; private set; }
		static GblRes2() {
			if (Is使用新资源方式) {
				ResRoot = PkElm.LoadResource<ResConfigElm>("ResConfig.xml");
			}
		}

		public static DataElm FindRk(ResKey rk) {
			var elm = (DataElm)ResRoot.ByName(rk.Prefix)?.ByName(rk.Name);
			if (elm == null)
				throw Gbl.Exception("没有找到系统资源：" + rk);
			return elm;
		}

		public static string GetPath(ResKey rk) {
			if (!Is使用新资源方式)
				return GblRes.GetPath(rk);

			// FindData returns null when the prefix or name is missing, where FindRk throws
			// instead, so a missing entry fails here on the FullPath access.
			return ResRoot.FindData(rk).FullPath; 
		}

		//把rk转换为rid进行检索
		public static string ReadText(ResKey rk) {
			if (!Is使用新资源方式) return GblRes.FindRk(rk).ReadText();
			// In debug builds the text is read straight from disk at FullPath rather than through
			// Rid.ReadText.
			if (Gbl.IsDebug) return File.ReadAllText(ResRoot.FindData(rk).FullPath);

			return ResRoot.FindData(rk).Rid.ReadText();
		}

		public static Bitmap ReadBitmap(ResKey rk) {
			// Goes through GetPath, so it works under both resource layers.
			return (Bitmap)Bitmap.FromFile(GetPath(rk));
		}

		public static SoundItem ReadSnd(ResKey rk) {
			throw new NotSupportedException();
		}

		public static SoundItem ReadSndR8(Res8 r8) {
			throw new NotSupportedException();
		}

		// rk的Name或Prefix可能是*,代表多项
		public static IEnumerable<DataElm> FromMultiple(ResKey rk) {
			// Only the "*" name form is handled here, yielding every DataElm under the given
			// prefix.
			Gbl.Assert(rk.IsMultiple && rk.Name == "*");
			foreach (var x in ResRoot.ByName<PrefixElm>(rk.Prefix).OfType<DataElm>())
				yield return x;
		}

		#region ResConfigElm

		public class ResConfigElm : PkElm {
			public ResConfigElm(Builder bb) : base(bb) { }
			protected override PkElm BuildSub(SubBuilder bb) {
				if (bb.Name == "Prefix")
					return new PrefixElm(bb);

				return null;
			}

			public DataElm FindData(ResKey rk) {
				// SingleOrDefault throws if two Prefix elements, or two Data elements in one
				// prefix, share a name.
				var record = this.OfType<PrefixElm>().SingleOrDefault(p => p.Name == rk.Prefix);
				return record == null ? null : record.OfType<DataElm>().SingleOrDefault(d => d.Name == rk.Name);
			}
		}

		public class PrefixElm : PkElm {
			public PrefixElm(Builder bb) : base(bb) { }
			protected override PkElm BuildSub(SubBuilder bb) {
				if (bb.Name == "Data")
					return new DataElm(bb);

				return null;
			}
		}

		public class DataElm : RootElm<DataElm> {
			public DataElm(Builder bb) : base(bb) { }
			public string Prefix { get { return Parent.Name; } }
			public Res8 Rid { get { return (Res8)Attr("Rid"); } }
			/// <summary>
			/// The "Prefix.Name" string is returned as a ResKey through the string conversion that
			/// ResKey provides.
			/// </summary>
			public ResKey Rk { get { return Prefix + "." + Name; } }

			public string FullPath { get { return Rid.FullPath; } }
		}

		#endregion ResConfigElm
	}

	public static class GblRes {
		public static List<ResElm> Parts;
		public static List<ResElm> GlobalItems;

		/// <summary>
		/// Clears and rebuilds both lists, so it can be called again. Enum, FindRk and FromMultiple
		/// read the lists and need this call first.
		/// </summary>
		public static void InitializeDocuments() {
			Parts = new List<ResElm>();
			GlobalItems = new List<ResElm>();
			var asm = Assembly.GetEntryAssembly();
			if (asm == null) {
				// With no entry assembly this throws only when Gbl.RunTime is set; otherwise both
				// lists stay empty.
				if (Gbl.RunTime)
					throw new Exception("GetEntryAssembly is null");
				return;
			}
			var prefix = Def.Namespace + ".R.";
			// With Def.Namespace "X", a resource named "X.R.Foo.xml" is loaded and "X.Foo.xml" is
			// skipped.
			var names = asm.GetManifestResourceNames().Where(s => s.StartsWith(prefix) && s.EndsWith(".xml"));
			foreach (var n in names) {
				var ms = asm.GetManifestResourceStream(n);
				var node = PkElm.Load<ResElm>(ms);
				foreach (ResElm r in node) {
					// Top-level elements named Part go to Parts; every other element goes to
					// GlobalItems.
					if (r.NodeName != "Part")
						GlobalItems.Add(r);
					else
						Parts.Add(r);
				}
			}
		}

		public static IEnumerable<ResElm> Enum(Func<ResElm, bool> partPredicate, Func<ResElm, bool> itemPredicate) {
			foreach (var elm in Parts.Where(partPredicate)) {
				foreach (ResElm r in elm.OfType<ResElm>().Where(itemPredicate))
					yield return r;
			}
		}

		public static IEnumerable<ResElm> Enum(string prefix, Func<ResElm, bool> itemPredicate) {
			if (prefix == null) {
				foreach (var r in GlobalItems.Where(itemPredicate))
					yield return r;
			}
			else {
				Func<ResElm, bool> partPredicate = part => part.Attr("Prefix") == prefix;
				foreach (var r in Enum(partPredicate, itemPredicate))
					yield return r;
			}
		}

		public static string GetPath(ResKey rk) {
			// FindRk returns null only when Gbl.RunTime is false and throws for a missing key, so
			// the Break branch is reached only outside run time.
			if (FindRk(rk) == null) { Gbl.Break(); return null; }
			return FindRk(rk).FullPath;
		}

		public static ResElm FindRk(String rk) {
			return FindRk(ResKey.From(rk));
		}

		public static ResElm FindRk(ResKey rk) {
			if (!Gbl.RunTime)
				return null;
			ResElm result;

			#region 在GlobalItems或Parts里寻找元素
			// Global lookups use SingleOrDefault, so duplicate names throw. Prefixed lookups take
			// the first match in Parts load order.
			if (rk.Prefix == null || rk.Prefix == "*") {
				result = GlobalItems.SingleOrDefault(e => e.Name == rk.Name);
			}
			else {
				result = Enum(part => part.Attr("Prefix") == rk.Prefix, item => item.Name == rk.Name).FirstOrDefault();
			}
			if (result != null)
				return result;
			#endregion

			throw Gbl.Exception("没有找到系统资源：" + rk);
		}

		// 舍弃前缀，在GlobalItems或Parts里寻找元素
		public static ResElm FindRID(Res8 rid) {
			ResElm result = null;
			// The prefix is ignored. GlobalItems is searched before Parts, and a missing RID gives
			// null rather than an exception.
			result = GlobalItems.SingleOrDefault(e => e.RID == rid);
			if (result != null)
				return result;
			foreach (var part in Parts) {
				result = part.OfType<ResElm>().FirstOrDefault(e => e.RID == rid);
				if (result != null) {
					return result;
				}
			}
			return null;
		}

		#region ContainsRk

		public static bool ContainsRk(String rk) {
			return ContainsRk(ResKey.From(rk));
		}

		public static bool ContainsRk(ResKey rk) {
			if (rk.Prefix == null || rk.Prefix == "*")
				return Gbl.RunTime && GlobalItems.Any(e => e.Name == rk.Name);
			return Enum(part => part.Attr("Prefix") == rk.Prefix, item => item.Name == rk.Name).Any();
		}

		#endregion ContainsRk

		// rk的Name或Prefix可能是*,代表多项
		public static IEnumerable<ResElm> FromMultiple(ResKey rk) {
			Gbl.Assert(rk.IsMultiple);
			var list = Parts.Where(part => part.Attr("Prefix") == rk.Prefix);
			// If no part has the prefix, this breaks into the debugger and yields nothing.
			if (!list.Any()) {
				Gbl.Break();
				yield break;
			}
			if (rk.Name == "*") {
				foreach (var elm in list)
					foreach (var sub in elm)
						yield return sub;
			}
			else if (rk.Name.Contains('.')) {
				// The name "a.b" yields children whose Name is "a" and whose NodeName is "b".
				var a = rk.Name.Split('.');
				foreach (ResElm elm in list)
					foreach (ResElm sub in elm)
						if (sub.NodeName == a[1])
							if (sub.Name == a[0])
								yield return sub;
			}
			else {
				// Any other name has its first character dropped and is matched on NodeName, so
				// "xData" yields every child whose NodeName is "Data".
				var nodeName = rk.Name.Substring(1);
				foreach (var elm in list)
					foreach (ResElm sub in elm)
						if (sub.NodeName == nodeName)
							yield return sub;
			}
		}
	}
}
