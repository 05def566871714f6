/*
 * Splits a pipe-separated spec such as "img|src=a.png|w=10" into the element name "img" and
 * attribute pairs, and renders them back as one self-closing XML tag.
 */
#region 引用命名空间

using System.Collections.Generic;

#endregion

namespace BelsaVo {
	public class ElmBuilder : NameCollection<string> {
		public static implicit operator ElmBuilder(string val) { return new ElmBuilder(val); }

		public string Name { get; private set; }

		public string Xml { get { return "<"+Name+" "+AllKeys.Join((k) => k+"=\""+this[k]+"\"", " ")+" />"; } }

		ElmBuilder(string val) {
			var left = new List<string>(val.Split('|'));
			Name = left[0];
			for(int i=1;i<left.Count;i++) {
				string s = left[i];
				int index = s.IndexOf('=');
				if(index<0) throw Gbl.Exception("参数必须使用等号分隔！");
				// A pair with nothing after the equals sign, such as "w=", is dropped rather than
				// stored as an empty value.
				if(index<s.Length-1) Add(s.Left(index), s.Substring(index+1));
			}
		}
	}
}
