/*
 * Holds a resource key as a prefix and a name joined by a dot, with implicit conversions to and
 * from the "prefix.name" string. Static helpers derive the prefix, the name and the base folder
 * from a backslash-separated file path.
 */
using System;
using System.IO;

namespace BelsaVo {
	public class ResKey {
		public string Name;

		public string Prefix;

		/// <summary>
		/// A name starting with "*" marks a key as multiple.
		/// </summary>
		public bool IsMultiple { get { return Name.StartsWith("*"); } }

		public static implicit operator ResKey(string rk) { return From(rk); }

		public static implicit operator string(ResKey rk) { return rk.ToString(); }

		public System.Drawing.Bitmap ReadBitmap() { return GblRes2.ReadBitmap(this); }

		public static ResKey From(string rk) {
			if(rk == null) throw Gbl.Exception();
			int index = rk.IndexOf('.');
			if(index < 0) throw Gbl.Exception("非系统rid资源应改为使用Res8进行操作！");
			// The split is at the first dot: "Effect.Ef05" gives prefix "Effect" and name "Ef05".
			// A leading dot, as in ".Icon", gives a null prefix.
			return new ResKey(index == 0 ? null : rk.Substring(0, index), rk.Substring(index + 1));
		}

		public ResKey(string prefix, string name) {
			Prefix = prefix;
			Name = name;
		}

		public static string GetPrefix(string path) {
			string[] parts = path.Split('\\');
			// Returns the folder that holds the file: "C:\r\Effect\a.wav" gives "Effect".
			return parts[parts.Length - 2];
		}

		public static string GetName(string path) {
			// Returns the file name without its last extension: "a.b.wav" gives "a.b".
			string file = path.Substring(1 + path.LastIndexOf('\\'));
			int index = file.LastIndexOf('.');
			return index < 0 ? file : file.Substring(0, index);
		}

		public static string GetSitu(string path) {
			return new FileInfo(path).Directory.Parent.FullName;
		}

		public override string ToString() { return Prefix + "." + Name; }
	}
}
