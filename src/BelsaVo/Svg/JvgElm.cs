/*
 * Wraps each XmlElement of an SVG-style document in a JvgElm tree whose Items list mirrors the
 * element children, and layers on typed attribute access, editing of the "transform" text,
 * visibility, opacity, mapping to screen bounds and animation setup from sprite property lists.
 * Every wrapper is built through the nested Creator: a caller fills the locked, shared _InitObj
 * with element, document and parent, then runs a constructor, and the protected base constructor
 * takes those values and recursively wraps the children. The Appender, Importer, RkImporter and
 * R8Importer paths each create or import XML, attach it to the parent's XML, wrap it through
 * Creator, then insert the wrapper at the same position in Items, which keeps both trees in step.
 * Transform properties parse and rewrite the attribute text on every access instead of caching
 * numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text.RegularExpressions;

using BelsaVo.Sgf;

namespace BelsaVo.Svg {
	/// <summary>
	/// Abstract base of every element wrapper. Enumerating it yields Items in order. Equality and
	/// hashing are based on the wrapped XmlElement, so two wrapper objects over the same element
	/// are equal.
	/// </summary>
	[DebuggerDisplay("{ToString()}")]
	public abstract class JvgElm : IEnumerable<JvgElm>{
		//根 > doc 方便任何元素获取当前运行中的doc.
		public JvgDoc Doc { get; private set; }
		/// <summary>
		/// One Graphics object shared by every element. TransformHelper.Push saves its state and
		/// then applies transforms to it, so it must be assigned before any Push call.
		/// </summary>
		public static Graphics Gr;

		/// <summary>
		/// Assigned only in Creator.OnFirstInit, during construction.
		/// </summary>
		public XmlElement E { get; private set; } //引用此组件对应的xml
		/// <summary>
		/// Holds the element children of E in document order. Every add, insert, replace and remove
		/// path in this class updates the XML and this list together; Index, NextSibling and
		/// PrevSibling depend on the two agreeing.
		/// </summary>
		public List<JvgElm> Items = new List<JvgElm>();
		/// <summary>
		/// Enumerates Items directly, so changing Items during a foreach over this element throws
		/// the List enumerator's InvalidOperationException.
		/// </summary>
		public IEnumerator<JvgElm> GetEnumerator() { foreach (var e in Items) yield return e; }
		IEnumerator IEnumerable.GetEnumerator() { foreach (var e in Items) yield return e; }
		/// <summary>
		/// Yields the XML attribute names first, then the names of child elements that TypeEx.IsXml
		/// accepts, so those children are listed as if they were attributes.
		/// </summary>
		public IEnumerable<string> AttrNames {
			get {
				System.Xml.XmlAttribute attr;
				foreach (XmlAttribute attr2 in this.E.Attributes) {
					attr = attr2;
					yield return attr.Name;
				}
				foreach (XmlElement e in E.ChildNodes.OfType<XmlElement>().Where(e => TypeEx.IsXml(e.Name)))
					yield return e.Name;
				yield break;
			}
		}
		/// <summary>
		/// Counts the same two sources as AttrNames, so the count matches the number of names it
		/// yields.
		/// </summary>
		public int AttrCount { get { return E.Attributes.Count 
					+ E.ChildNodes.OfType<XmlElement>().Where(e => TypeEx.IsXml(e.Name)).Count(); } }
		/// <summary>
		/// Because "" becomes null, an attribute that is present but empty is treated as absent,
		/// both here and by HasAttr.
		/// </summary>
		public string Attr(string attrName) {//仅XmlElement.GetAttribute将没有属性的情况下返回""，此处将""值返回null，语法上比较合理。
			var r = E.GetAttribute(attrName);
			return r == "" ? null : r;
		}
		/// <summary>
		/// Returns null instead of throwing when E is not set.
		/// </summary>
		public string NodeName { get { return E == null ? null : E.Name; } }
		public string Id { get { return Attr("id"); } }
		public string Class { get { return Attr("class"); } }
		/// <summary>
		/// Reads the "Type" attribute, with a capital T. This is separate from NodeName, and
		/// SetAttr refuses to write it.
		/// </summary>
		public string Type { get { return Attr("Type"); } }
		/// <summary>
		/// Goes through the name indexer: it returns null when there is no defs child, throws if
		/// there is more than one, and the cast throws if that child is not a DefsElm.
		/// </summary>
		public DefsElm Defs { get { return (DefsElm)this["defs"]; } }//使用Defs时一般指向一个类型的引用：<path xlink:href="#arrowLeft"/>
		public bool Bool(string name) { return Parser.ToBool(this.Attr(name)); }
		/// <summary>
		/// Missing attribute gives true. A present attribute is decided by Parser.ToBool, so only
		/// its content can make this false.
		/// </summary>
		public bool BoolDefTrue(string name) { return !HasAttr(name) || Parser.ToBool(Attr(name)); }	  //在不存在指定属性时返回true。
		/// <summary>
		/// Gives 0 when the attribute is missing. Otherwise the text goes to Parser.ToInt with 0 as
		/// the second argument.
		/// </summary>
		public int Int(string name) { return HasAttr(name) ? 
			Parser.ToInt(Attr(name) ,0 ) : 0; }
		/// <summary>
		/// defValue is used only when the attribute is missing. Text that is present but cannot be
		/// parsed still goes to Parser.ToInt with 0 as its second argument, not defValue.
		/// </summary>
		public int Int(string name, int defValue) { var r = Attr(name); return r == null ? defValue : Parser.ToInt(r, 0); }

		public float Float(string name) { return Parser.ToFloat(this.Attr(name), 0); }
		/// <summary>
		/// Same rule as the Int overload: defValue covers only a missing attribute.
		/// </summary>
		public float Float(string name, float defValue) { var r = Attr(name); return r == null ? defValue : Parser.ToFloat(r, 0); }
		/// <summary>
		/// Gives XY.Pass when the attribute is missing.
		/// </summary>
		public XY Xy(string name) { var r = Attr(name); return r == null ? XY.Pass : XY.Parse(r); }
		public ENUM Enum<ENUM>(string name) {
			return Parser.ToEnum<ENUM>(Attr(name), default(ENUM));
		}
		public bool HasAttr(string name) { return this.Attr(name) != null; }
		/// <summary>
		/// Every attribute setter in this class (Opacity, Visible, SupportUI, the transform
		/// helpers) goes through this virtual method. Null or "" removes the attribute. An
		/// unchanged value is not written again, so repeated sets with the same value leave the DOM
		/// alone.
		/// </summary>
		public virtual void SetAttr(string name, string val) {
			if (name == "Type")
				throw Gbl.Exception("应使用SetType方法替代！");
			if (String.IsNullOrEmpty(val)) {
				if (!E.HasAttribute(name)) return;
				E.RemoveAttribute(name);
			}
			else {
				if (E.GetAttribute(name) == val) return;
				E.SetAttribute(name, val);
			}
		}
		/// <summary>
		/// Writes to E directly, so an override of SetAttr does not see this removal.
		/// </summary>
		public void RemoveAttr(string name) { E.RemoveAttribute(name); }
		public JvgElm FirstChild { get { return Items.Count == 0 ? null : this.Items[0]; } }
		/// <summary>
		/// Index is a linear search in Parent.Items. On the root, Parent is null and this throws.
		/// </summary>
		public JvgElm NextSibling { get{ int p = Index + 1; return Parent.Count == p ? null : Parent.Items[p]; } }//指向下一个兄弟节点
		/// <summary>
		/// Gives null for the first child. VisibleFrame and VisibleItem walk backward from
		/// LastChild through this.
		/// </summary>
		public JvgElm PrevSibling { get { int p = Index - 1; return p < 0 ? null : Parent.Items[p]; } }//指向上一个兄弟节点
		public JvgElm LastChild { get { return this.Count == 0 ? null : this.Items[this.Count - 1]; } }
		/// <summary>
		/// Finds a direct child by node name. SingleOrDefault throws if two children share the
		/// name.
		/// </summary>
		public JvgElm this[string name] {
			get {
				return Items.SingleOrDefault(e => e.NodeName == name);
			}
		}
		public JvgElm ByPos(int ptr) { return Items[ptr]; }
		/// <summary>
		/// A dotted id is resolved one level per segment, each among direct children only: "a.b.c"
		/// becomes ById("a.b") then .ById("c"), which in turn is ById("a").ById("b"). A missing
		/// segment returns null through ?., and duplicate sibling ids throw.
		/// </summary>
		public JvgElm ById(string id) {
			int pt = id.LastIndexOf('.');
			return pt < 0 ? Items.SingleOrDefault(e => e.Id == id) : ById(id.Left(pt))?.ById(id.Substring(pt + 1));
		}
		/// <summary>
		/// Null passes through the cast. A wrapper of another type throws InvalidCastException.
		/// </summary>
		public ELM ById<ELM>(string id)where ELM : JvgElm {
			return (ELM)ById(id);
		}

		/// <summary>
		/// List.IndexOf uses the overridden Equals, so it finds the slot holding any wrapper of the
		/// same XmlElement. The replace paths rely on this after they swap XML. Throws on the root.
		/// </summary>
		public int Index { get { return this.Parent.Items.IndexOf(this); } }
		public int Count { get { return this.Items.Count; } }
		public virtual string InnerText {
			// Removes only one leading "\r\n": "\r\nabc" reads as "abc", while "\r\n\r\nabc" reads
			// as "\r\nabc".
			get { return E.InnerText.StartsWith("\r\n")?  E.InnerText.Substring(2) :E.InnerText; }
			set { E.InnerText = value; }
		}
		public string InnerXml {
			// An empty result is returned as null.
			get { var r = E.InnerXml; return r==""? null : r; }
			set {
				// Null is stored as "", which clears all content. Items is then rebuilt from the
				// new children, and the earlier child wrappers are simply dropped from the list.
				this.E.InnerXml = value ?? ""; 
				Creator.InitChildren(this); //InnerXml会对全部的xml元素进行替换，需要调用此函数重新建立其对象模型。
			}
		}
		public string OuterXml {
			get { var r = E.OuterXml;return r==""?null:r; }
		}
		//编辑格式.
		public string AOuterXml编辑格式 { get { return PkElm.Load(OuterXml).AOuterXml编辑格式; } }
		/// <summary>
		/// One line per element, built by aem: the element's own line has no prefix, and each level
		/// deeper adds "=&gt;".
		/// </summary>
		List<string> ADebug类型层次 {
			get {
				List<string> ls = new List<string>();
				aem(this, "", ls);
				return ls;
			}
		}
		/// <summary>
		/// Produces name, then "#id" and ".class". If E has child nodes it adds "(node count)" when
		/// InnerText is empty, "(text)" when there are no wrapped children, and "(count,text)"
		/// otherwise. Then ",Type=…" and up to infoCount attributes. For example, &lt;g id="a"
		/// class="b"&gt; with two empty child elements gives "g#a.b(2):".
		/// </summary>
		public string GetInfo(int infoCount = 10/*返回的串中包含前N个属性*/) {
			string r = E.Name;
			if (Id != null) r += "#" + Id;
			if (Class != null) r += "." + Class;
			if (E.ChildNodes.Count > 0) {
				if (String.IsNullOrEmpty(E.InnerText)) {
					r += "(" + E.ChildNodes.Count + ")";
				} else if (Count == 0) {
					r += "(" + E.InnerText + ")";
				}
				else {
					r += "(" + Count + "," + E.InnerText + ")";
				}
			}
			if (Type != null) r += ",Type=" + Type;
			// infoCount 0 returns the header only, with no attribute list.
			if (E.Attributes.Count == 0 || infoCount == 0) return r;
			r += ":";
			for (int i = 1; i < E.Attributes.Count && i < infoCount; i++) {
				XmlAttribute attr = E.Attributes[i];
				// Skipped because id, class and Type were already shown above.
				if (attr.Name.In("id", "class", "Type"))
					continue;
				r += ", " + attr.Name + "=" + attr.Value;
			}
			return r;
		}
		/// <summary>
		/// Used by the DebuggerDisplay attribute on the class.
		/// </summary>
		public override string ToString() { return GetInfo(10); }

		//编辑器使用.对引用相等的判断.
		public static bool operator ==(JvgElm e1, JvgElm e2) {
			// Casting to Object keeps the null tests from calling this operator again. Both null
			// gives true, exactly one null gives false, otherwise the wrapped XmlElements are
			// compared.
			bool b2 = (Object)e2 == null;
			return (Object)e1 == null ? b2 : !b2 && e1.E == e2.E;
		}
		public static bool operator !=(JvgElm e1, JvgElm e2) {
			// Exact negation of ==, with the same null handling.
			bool b2 = (Object)e2 == null;
			return (Object)e1 == null ? !b2 : b2 || e1.E != e2.E;
		}
		public override bool Equals(Object obj) {
			// Any JvgElm over the same XmlElement is equal. Items.IndexOf, Items.Remove and the ==
			// operator all depend on this.
			return obj is JvgElm && ((JvgElm)obj).E == E;
		}
		/// <summary>
		/// Hashes E so that the hash agrees with Equals.
		/// </summary>
		public override int GetHashCode() { return E.GetHashCode(); }

		public void Sleep(int ms, Action callback) {
			// Creates a SleepManager for this element with the delay and callback; the instance is
			// not kept here.
			new SleepManager(this, ms, callback);
		}
		public void Move(PointF from, PointF to, float duration, Action callback = null) {
			// Writes the start point into the translate token first, so the move begins at from no
			// matter where the element was.
			V2 = from;
			MoveTo(to, duration, callback);
		}
		public void MoveTo(PointF obj, float duration, Action callback = null) {
			new MoveManager(this, obj, duration, callback);
		}
		public void ScaleTo(float obj, float duration, Action callback = null) {
			new ScaleManager(this, obj, duration, callback);
		}
		public void ScaleTo(float src, float obj, float duration, Action callback = null) {
			// Writes the starting scale into the transform before creating the ScaleManager.
			Scale = src;
			ScaleTo(obj, duration, callback);
		}
		#region TransformHelper
		/// <summary>
		/// Finds translate and scale by splitting the transform on spaces and taking the one token
		/// that starts with the keyword. "translate(10,20) scale(2)" works, but "translate(10, 20)"
		/// splits into two tokens. SingleOrDefault throws if two tokens match. Rotate uses a regex
		/// instead, so spaces inside rotate(...) are fine.
		/// </summary>
		protected static class TransformHelper {
			static string[] Split(string val) {//以逗号为分隔符拆分字符串，移除空串。
				return val.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
			}
			static string[] SplitSpace(string val) {//以空格为分隔符拆分字符串，移除空串。
				return val.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
			}
			public static float TranslateX(JvgElm e) {
				var val = e.Attr("transform");
				if (val == null)
					return 0;
				var key = SplitSpace(val).SingleOrDefault(s => s.StartsWith("translate("));
				if (key == null)
					return 0;
				// "translate(" is 10 characters, so Substring(10, Length-11) keeps only the
				// inside: "translate(5,7)" gives "5,7" and then X is 5.
				var vals = Split(key.Substring(10, key.Length - 11));
				if (vals.Length > 2 || vals.Length == 0) {
					Gbl.Break();
					return 0;
				}
				return Parser.ToFloat(vals[0], 0);
			}
			/// <summary>
			/// No transform gives "translate(val,0)". No translate token puts one in front of the
			/// existing text. Otherwise the token text is replaced, and the current Y is read first
			/// so it is kept.
			/// </summary>
			public static void TranslateX(JvgElm e, float val) {
				var src_val = e.Attr("transform");
				if (src_val == null) {
					e.SetAttr("transform", "translate(" + val + ",0)");
					return;
				}
				var src_key = SplitSpace(src_val).SingleOrDefault(s => s.StartsWith("translate("));
				if (src_key == null) {
					// Placing translate first makes it the outermost transform when Push applies
					// the tokens from left to right.
					e.SetAttr("transform", "translate(" + val + ",0) " + src_val);
					return;
				}
				// string.Replace changes every occurrence of the token's text in the attribute,
				// not only the first.
				e.SetAttr("transform", src_val.Replace(src_key, "translate(" + val + "," + TranslateY(e) + ")"));
			}
			public static float TranslateY(JvgElm e) {
				var val = e.Attr("transform");
				if (val == null)
					return 0;
				var key = SplitSpace(val).SingleOrDefault(s => s.StartsWith("translate("));
				if (key == null)
					return 0;
				var vals = Split(key.Substring(10, key.Length - 11));
				if (vals.Length > 2 || vals.Length == 0) {
					Gbl.Break();
					return 0;
				}
				// Takes the last value, so a single-value "translate(5)" gives 5 here as well as
				// for X.
				return Parser.ToFloat(vals.Last(), 0);
			}
			public static void TranslateY(JvgElm e, float val) {
				var src_val = e.Attr("transform");
				if (src_val == null) {
					e.SetAttr("transform", "translate(0," + val + ")");
					return;
				}
				var src_key = SplitSpace(src_val).SingleOrDefault(s => s.StartsWith("translate("));
				if (src_key == null) {
					e.SetAttr("transform", "translate(0," + val + ") " + src_val);
					return;
				}
				// Reads the current X back before replacing the token, so only Y changes.
				e.SetAttr("transform", src_val.Replace(src_key, "translate(" + TranslateX(e) + "," + val + ")"));
			}
			public static PointF TranslateV2(JvgElm e) {
				var val = e.Attr("transform");
				if (val == null)
					return PointF.Empty;
				var key = SplitSpace(val).SingleOrDefault(s => s.StartsWith("translate("));
				if (key == null)
					return PointF.Empty;
				// The token's inside, for example "5,7", goes to Parser.ToPointF.
				return Parser.ToPointF(key.Substring(10, key.Length - 11));
			}
			public static void TranslateV2(JvgElm e, PointF pt) {
				var src_val = e.Attr("transform");
				if (src_val == null) {
					e.SetAttr("transform", "translate(" + pt.X + "," + pt.Y + ")");
					return;
				}
				var src_key = SplitSpace(src_val).SingleOrDefault(s => s.StartsWith("translate("));
				if (src_key == null) {
					e.SetAttr("transform", "translate(" + pt.X + "," + pt.Y + ") " + src_val);
					return;
				}
				// Writes both coordinates into one token, replacing any existing translate values.
				e.SetAttr("transform", src_val.Replace(src_key, "translate(" + pt.X + "," + pt.Y + ")"));
			}
			/// <summary>
			/// Missing transform or missing scale token gives 1, not 0, so an unscaled element
			/// reads as scale 1.
			/// </summary>
			public static float Scale(JvgElm e) {
				var val = e.Attr("transform");
				if (val == null)
					return 1;
				var key = SplitSpace(val).SingleOrDefault(s => s.StartsWith("scale("));
				if (key == null)
					return 1;
				// "scale(" is 6 characters. For "scale(2,3)", Scale and ScaleX give 2 and ScaleY
				// gives 3. For "scale(2)", all three give 2.
				var vals = Split(key.Substring(6, key.Length - 7));
				if (vals.Length > 2 || vals.Length == 0) {
					Gbl.Break();
					return 1;
				}
				return Parser.ToFloat(vals[0], 0);
			}
			/// <summary>
			/// Always writes a single, uniform value: "scale(2,3)" becomes "scale(val)", which
			/// resets the Y factor.
			/// </summary>
			public static void Scale(JvgElm e, float val) {
				var src_val = e.Attr("transform");
				if (src_val == null) {
					e.SetAttr("transform", "scale(" + val + ")");
					return;
				}
				var src_key = SplitSpace(src_val).SingleOrDefault(s => s.StartsWith("scale("));
				if (src_key == null) {
					// Unlike translate, a new scale token is added at the end: "translate(5,0)"
					// plus Scale=2 becomes "translate(5,0) scale(2)".
					e.SetAttr("transform", src_val + " scale(" + val + ")");
					return;
				}
				e.SetAttr("transform", src_val.Replace(src_key, "scale(" + val + ")"));
			}
			public static float ScaleX(JvgElm e) {
				var val = e.Attr("transform");
				if (val == null)
					return 1;
				var key = SplitSpace(val).SingleOrDefault(s => s.StartsWith("scale("));
				if (key == null)
					return 1;
				var vals = Split(key.Substring(6, key.Length - 7));
				if (vals.Length > 2 || vals.Length == 0) {
					Gbl.Break();
					return 1;
				}
				return Parser.ToFloat(vals[0], 0);
			}
			public static void ScaleX(JvgElm e, float val) {
				var src_val = e.Attr("transform");
				if (src_val == null) {
					e.SetAttr("transform", "scale(" + val + ",1)");
					return;
				}
				var src_key = SplitSpace(src_val).SingleOrDefault(s => s.StartsWith("scale("));
				if (src_key == null) {
					e.SetAttr("transform", src_val + " scale(" + val + ",1)");
					return;
				}
				// Reads the current Y factor before the replacement so it is kept: from
				// "scale(2,3)", ScaleX=4 gives "scale(4,3)".
				e.SetAttr("transform", src_val.Replace(src_key, "scale(" + val + "," + ScaleY(e) + ")"));
			}
			public static float ScaleY(JvgElm e) {
				var val = e.Attr("transform");
				if (val == null)
					return 1;
				var key = SplitSpace(val).SingleOrDefault(s => s.StartsWith("scale("));
				if (key == null)
					return 1;
				var vals = Split(key.Substring(6, key.Length - 7));
				if (vals.Length > 2 || vals.Length == 0) {
					Gbl.Break();
					return 1;
				}
				// With a single value this is the same number as ScaleX, so "scale(2)" is uniform.
				return Parser.ToFloat(vals[vals.Length - 1], 0);
			}
			public static void ScaleY(JvgElm e, float val) {
				var src_val = e.Attr("transform");
				if (src_val == null) {
					e.SetAttr("transform", "scale(1," + val + ")");
					return;
				}
				var src_key = SplitSpace(src_val).SingleOrDefault(s => s.StartsWith("scale("));
				if (src_key == null) {
					e.SetAttr("transform", src_val + " scale(1," + val + ")");
					return;
				}
				// Mirror of the ScaleX setter: the X factor is read back and kept.
				e.SetAttr("transform", src_val.Replace(src_key, "scale(" + ScaleX(e) + "," + val + ")"));
			}
			public static string Rotate(JvgElm e) {
				var val = e.Attr("transform");
				if (val == null)
					return null;
				// The lazy match stops at the first ")", so "rotate(30,10,20)" returns "30,10,20".
				var m = Regex.Match(val, "rotate\\((?<val>.*?)\\)");
				return !m.Success ? null : m.Groups["val"].Value;
			}
			public static void Rotate(JvgElm e, string val) {
				var src_val = e.Attr("transform");
				if (src_val == null) {
					e.SetAttr("transform", "rotate(" + val + ")");
					return;
				}
				var m = Regex.Match(src_val, "rotate\\((?<val>.*?)\\)");
				if (!m.Success) {
					e.SetAttr("transform", src_val + " rotate(" + val + ")");
					return;
				}
				// Replaces the whole matched "rotate(...)" text with the new value. A missing
				// rotate token is added at the end, as with scale.
				e.SetAttr("transform", src_val.Replace(m.Groups[0].Value, "rotate(" + val + ")"));
			}
			/// <summary>
			/// Saves the Graphics state before doing anything and returns it even when there is no
			/// transform, so the caller can always restore with it. Tokens are applied in text
			/// order. Graphics transform calls prepend by default, so "translate(10,0) scale(2)"
			/// scales points first and then shifts them, which is SVG composition order.
			/// </summary>
			public static GraphicsState Push(JvgElm e) {
				GraphicsState stat = Gr.Save();

				var val = e.Attr("transform");
				if (val == null)
					return stat;
				var matches = Regex.Matches(val, @"(?<key>(translate|scale|rotate))\((?<val>.*?)\)");
				foreach (Match m in matches) {
					var key = m.Groups["key"].Value;
					var vals = m.Groups["val"].Value.Split(',');
					switch (key) {
						case "translate":
							// When ScaleCenter is set, the translate numbers in the text are
							// ignored and replaced by positions adjusted for the scale origin.
							// float.Parse throws on malformed numbers.
							if (e.HasAttr("ScaleCenter"))
								Gr.TranslateTransform(e.根据缩放原点获取位置X(), e.根据缩放原点获取位置Y());
							else
								Gr.TranslateTransform(float.Parse(vals[0]), float.Parse(vals[1]));
							break;
						case "scale":
							// Using vals.Last makes a single-value scale uniform on both axes.
							Gr.ScaleTransform(float.Parse(vals[0]), float.Parse(vals.Last()));
							break;
						case "rotate":
							// An angle alone rotates about the current origin. "angle,cx,cy"
							// builds a matrix that rotates about that point and multiplies it into
							// the transform.
							if (vals.Length < 3) {
								Gr.RotateTransform(float.Parse(vals[0]));
							}
							else {
								Matrix mtrx = new Matrix();
								mtrx.RotateAt(float.Parse(vals[0]), new PointF(float.Parse(vals[1]), float.Parse(vals[2])));
								Gr.MultiplyTransform(mtrx);
							}
							break;
						default: break;
					}
				}
				return stat;
			}
		}
		#endregion
		/// <summary>
		/// Each of these properties parses the transform text again on every get and rewrites it on
		/// every set.
		/// </summary>
		public virtual float X { get { return TransformHelper.TranslateX(this); } set { TransformHelper.TranslateX(this, value); } }
		public virtual float Y { get { return TransformHelper.TranslateY(this); } set { TransformHelper.TranslateY(this, value); } }
		public virtual PointF V2 { get { return TransformHelper.TranslateV2(this); } set { TransformHelper.TranslateV2(this, value); } }
		/// <summary>
		/// Parsed from the "Size" attribute. ReplaceCore and the resource importers write it as
		/// "width,height" taken from a viewBox.
		/// </summary>
		public virtual SizeF Size { get { return Parser.ToSizeF(this.Attr("Size")); } }
		public virtual float Scale { get { return TransformHelper.Scale(this); } set { TransformHelper.Scale(this, value); } }
		public virtual float ScaleX { get { return TransformHelper.ScaleX(this); } set { TransformHelper.ScaleX(this, value); } }
		public virtual float ScaleY { get { return TransformHelper.ScaleY(this); } set { TransformHelper.ScaleY(this, value); } }
		//缩放原点处理.
		public virtual string ScaleCenter {
			// Stored as raw text. ScaleCenterToPointF interprets it.
			get { return Attr("ScaleCenter"); }
			set { this.SetAttr("ScaleCenter", value); }
		}
		/// <summary>
		/// Returns X when there is no scaling or no X offset. Otherwise an offset at or below 1 is
		/// multiplied by Size.Width and used in X+(ScaleX-1)*offset. For example, X=100, ScaleX=2,
		/// offset 0.5, width 40 gives offset 20 and a result of 120.
		/// </summary>
		protected float OrgX {
			get {
				var org=ScaleCenterToPointF();
				if (ScaleX == 1 || org.X == 0)
					return X;
				float org_x = org.X;
				if (org_x <= 1) 
					org_x *= Size.Width;
				return X + (ScaleX - 1) * org_x;
			}
		}
		/// <summary>
		/// Same rule as OrgX, on the vertical axis, using Size.Height.
		/// </summary>
		protected float OrgY {
			get {
				var org=ScaleCenterToPointF();
				if (ScaleY == 1 || org.Y == 0)
					return Y;
				float org_y = org.Y;
				if (org_y <= 1) 
					org_y *= Size.Height;
				return Y + (ScaleY - 1) * org_y;
			}
		}
		/// <summary>
		/// Accepts three forms. Text with no ',' or '*' is an AlignType name mapped to a point on
		/// Size; unparsable text falls back to 左上, which gives (0,0). "x%*y%" gives percentages of
		/// Size: "50%*25%" on a 40×80 Size gives (20,20). Anything else goes to Parser.ToPointF.
		/// </summary>
		protected PointF ScaleCenterToPointF() {
			if (ScaleCenter == null)
				return new PointF(0, 0);
			int n = ScaleCenter.IndexOfAny(new[] { ',', '*' });
			if (n < 0) {
				var type = Parser.ToEnum<AlignType>(ScaleCenter, AlignType.左上);
				switch (type) {
					case AlignType.左边: return new PointF(0, 0.5f * Size.Height);
					case AlignType.左下: return new PointF(0, 1 * Size.Height);
					case AlignType.上边: return new PointF(0.5f * Size.Width, 0);
					case AlignType.中间: return new PointF(0.5f * Size.Width, 0.5f * Size.Height);
					case AlignType.下边: return new PointF(0.5f * Size.Width, 1 * Size.Height);
					case AlignType.右上: return new PointF(1 * Size.Width, 0);
					case AlignType.右边: return new PointF(1 * Size.Width, 0.5f * Size.Height);
					case AlignType.右下: return new PointF(1 * Size.Width, 1 * Size.Height);
					default: return new PointF(0, 0);
				}
			}
			if (ScaleCenter.Contains("%")) {
				var vals = ScaleCenter.Split('*');
				// A percent form without exactly one '*' gives (0,0).
				if (vals.Length != 2)
					return new PointF(0, 0);
				float x = Parser.ToFloat(vals[0].Replace("%", ""), 0);
				float y = Parser.ToFloat(vals[1].Replace("%", ""), 0);
				x /= 100;
				y /= 100;
				return new PointF(Size.Width * x, Size.Height * y);
			}
			return Parser.ToPointF(ScaleCenter);
		}
		/// <summary>
		/// Writes X as orgX+(1-scale)*offset. For example, orgX=100, ScaleX=2, offset 20 gives
		/// X=80. With no offset or scale 1, X is set to orgX unchanged.
		/// </summary>
		protected void 根据缩放原点调整位置X(float orgX) {//根据测试测得 缩放原点=x - (1-缩放值)*原点偏移，topx = x - (2-S)*O
			var offset = ScaleCenterToPointF().X;
			if (offset == 0) {
				X = orgX;
				return;
			}
			var scale = ScaleX;
			if (scale == 1) {
				X = orgX;
				return;
			}
			// An offset at or below 1 is taken as a fraction of the width. Larger values are
			// pixels.
			if (offset <= 1)
				offset *= Size.Width;
			X = orgX + (1 - scale)*offset;
		}
		/// <summary>
		/// Vertical counterpart: writes Y from orgY, ScaleY and the Y offset, scaling offsets at or
		/// below 1 by Size.Height.
		/// </summary>
		protected void 根据缩放原点调整位置Y(float orgY) {
			var offset = ScaleCenterToPointF().Y;
			if (offset == 0) {
				Y = orgY;
				return;
			}
			var scale = ScaleY;
			if (scale == 1) {
				Y = orgY;
				return;
			}
			if (offset <= 1)
				offset *= Size.Height;
			Y = orgY + (1 - scale)*offset;
		}
		/// <summary>
		/// Same formula as the method that adjusts X, but it returns the value instead of writing
		/// it. Push uses it in place of the stored translate when ScaleCenter is set.
		/// </summary>
		protected float 根据缩放原点获取位置X() {//根据测试测得 缩放原点=x - (1-缩放值)*原点偏移，topx = x - (2-S)*O
			var offset = ScaleCenterToPointF().X;
			if (offset == 0) 
				return X;
			var scale = ScaleX;
			if (scale == 1) 
				return X;
			if (offset <= 1) 
				offset *= Size.Width;
			return X + (1 - scale)*offset;
		}
		/// <summary>
		/// Vertical counterpart used by Push for the translate Y value.
		/// </summary>
		protected float 根据缩放原点获取位置Y() {
			var offset = ScaleCenterToPointF().Y;
			if (offset == 0) 
				return Y;
			var scale = ScaleY;
			if (scale == 1) 
				return Y;
			if (offset <= 1) 
				offset *= Size.Height;
			return Y + (1 - scale)*offset;
		}

		//旋转.
		public virtual string Rotate {//参数? 可为1个角度或为三个角度+OX+OY
			get { return TransformHelper.Rotate(this); }
			set {
				string real_v = value;
				if (value != null) {
					int pt = value.IndexOf(",");
					if (pt >= 0) {
						var org = GetOrigin(value.Substring(pt + 1));
						real_v = value.Substring(0, pt) + "," + org.X + "," + org.Y;
					}
				}
				if (real_v != null && this.Rotate != null) {
					var values = this.Rotate.Split(',');
					var ivalues = real_v.Split(',');
					if (values.Length != 1 && ivalues.Length == 1) {
						TransformHelper.Rotate(this, ivalues[0] + "," + values[1] + "," + values[2]);
						return;
					}
				}
				TransformHelper.Rotate(this, real_v);
			}
		}
		/// <summary>
		/// 返回角度.
		/// </summary>
		public float GetRotate() {
			// Needs an existing rotate token; with none, Rotate is null and Split throws. Returns
			// only the angle part.
			var values = Rotate.Split(',');
			return Parser.ToFloat(values[0], 0);
		}
		/// <summary>
		/// Same alignment-name mapping as ScaleCenterToPointF, without the percent form. Any text
		/// containing ',' or '*' goes to Parser.ToPointF.
		/// </summary>
		protected PointF GetOrigin(string origin) {
			int n = origin.IndexOfAny(new[] { ',', '*' });
			if (n < 0) {
				var type = Parser.ToEnum<AlignType>(origin, AlignType.左上);
				switch (type) {
					case AlignType.左边: return new PointF(0, 0.5f * Size.Height);
					case AlignType.左下: return new PointF(0, 1 * Size.Height);
					case AlignType.上边: return new PointF(0.5f * Size.Width, 0);
					case AlignType.中间: return new PointF(0.5f * Size.Width, 0.5f * Size.Height);
					case AlignType.下边: return new PointF(0.5f * Size.Width, 1 * Size.Height);
					case AlignType.右上: return new PointF(1 * Size.Width, 0);
					case AlignType.右边: return new PointF(1 * Size.Width, 0.5f * Size.Height);
					case AlignType.右下: return new PointF(1 * Size.Width, 1 * Size.Height);
					default: return new PointF(0, 0);
				}
			}
			return Parser.ToPointF(origin);
		}

		//透明度.
		protected float GetTotalOpacity() {//获取总的透明度
			var r = this.Opacity;
			var parent = this.Parent;
			while (parent != null) {
				r *= parent.Opacity;
				parent = parent.Parent;
				if (parent == null) {
					break;
				}
			}
			return r;
		}
		public float Opacity {
			// A missing attribute reads as fully opaque, 1.
			get { var val = Attr("opacity"); return val==null ? 1 : Parser.ToFloat(val, 0); }
			// Setting exactly 1 removes the attribute, so the default is never stored in the XML.
			set { SetAttr("opacity", value == 1 ? null : value.ToString()); }
		}

		//显隐.
		public bool Visible {
			// Only display="none" hides the element. Any other value, or no attribute, counts as
			// visible.
			get { return Attr("display") != "none"; }
			// Showing the element removes the display attribute instead of writing a value. No
			// write happens when the state is unchanged.
			set { if (Visible != value) SetAttr("display", value ? null : "none"); }
		}
		/// <summary>
		/// Frames are counted from the end: 0 is the last child, 1 the one before it. The getter
		/// asserts that exactly one child is visible, then walks backward until it finds it.
		/// </summary>
		public int VisibleFrame {
			get {
				int r = 0;
				Gbl.Assert(this.Count(e => e.Visible) == 1);
				var last=LastChild;
				while (true) {
					if (last.Visible)
						return r;
					++r;
					last = last.PrevSibling;
				}
			}
			// Shows only the child at position value counted from the last, and hides all others.
			// A value outside the child range hides every child.
			set {
				int n = 0;
				for (var x = LastChild; x != null; x = x.PrevSibling)
					x.SetAttr("display", n++ == value ? null : "none");
			}
		}
		public JvgElm VisibleItem {
			// SingleOrDefault throws if more than one child is visible, and gives null if none is.
			get { return Items.SingleOrDefault(e => e.Visible); }
			// Shows the matching child and hides all others, matching by the E-based ==. Null
			// hides every child.
			set {
				for (var x = LastChild; x != null; x = x.PrevSibling)
					x.Visible = value == x;
			}
		}
		public void SetVisibleItem(Func<JvgElm,bool> predicate) {
			// A predicate that matches several children throws. No match leaves visibility
			// unchanged.
			var r = this.SingleOrDefault(predicate);
			if (r != null)
				this.VisibleItem = r;
		}
		public bool HasTips { get { return HasAttr("Tips"); } }

		//层次管理.
		public bool IsRoot { get { return (Parent == null); } }
		/// <summary>
		/// The search starts at Parent and goes up; this element itself is never tested. Returns
		/// null when it reaches the root without a match.
		/// </summary>
		public ELM AncestorElm<ELM>() where ELM : JvgElm {//在父辈层找，包含本身
			return Parent == null ? null 
				: (typeof(ELM).IsAssignableFrom(Parent.GetType()) ? (ELM)Parent : Parent.AncestorElm<ELM>());
		}
		public bool DrawDisplayManagement() {
			// More than one DisplayManagement in the list makes SingleOrDefault throw. Returns
			// false when there is none.
			var m = (DisplayManagement)this.Managements.OfType<DisplayManagement>().SingleOrDefault();
			if (m == null)
				return false;
			m.OnDraw();
			return true;
		}
		public void ClearManagements() {
			// Disposes the managers that implement IDisposable, then empties the list, including
			// the managers that were not disposed.
			foreach (IDisposable m in Managements.OfType<IDisposable>())
				m.Dispose();
			Managements.Clear();
		}

		//获取监视器的真实坐标和大小.
		public virtual RectangleF ParentBounds {
			// X and Y come from the translate token. The width and height are Size multiplied by
			// the scale factors, all in the parent's coordinates.
			get {
				var size = Size;
				return new RectangleF(X, Y, size.Width * ScaleX, size.Height * ScaleY);
			}
		}//坐标与输入的未经过处理的坐标是同一坐标系，理解为父亲的坐标系.
		/// <summary>
		/// The root's bounds are its own translate plus its Width and Height. Any other element
		/// sends its ParentBounds up through its ancestors.
		/// </summary>
		public RectangleF ScrnBounds {
			get {
				RootElm root = this as RootElm;
				if (root != null)
					return new RectangleF(X, Y, root.Width, root.Height);
				return Parent.GetScrnBounds(ParentBounds);
			}
		}
		//以下将指定区域按缩放要求获取ScrnBounds的区域
		RectangleF GetScrnBounds(RectangleF r) {
			RootElm root = this as RootElm;
			if (root == null) {
				var s = ScaleX;
				var ss = ScaleY;
				r.X = r.X * s + X;
				r.Y = r.Y * ss + Y;
				r.Width *= s;
				r.Height *= ss;
				return Parent.GetScrnBounds(r);
			}
			// -1 marks "attribute missing", because Float returns the given default only when the
			// attribute is absent.
			var w = Float("width", -1);
			if (w == -1) {
				w = Doc.BindingControl == null ? root.ViewBox.Width : Doc.BindingControl.ClientSize.Width;
			}
			var h = Float("height", -1);
			if (h == -1) {
				h = Doc.BindingControl == null ? root.ViewBox.Height : Doc.BindingControl.ClientSize.Height;
			}
			var s1 = w / root.ViewBox.Width;
			var s2 = h / root.ViewBox.Height;
			switch (root.PreserveAspectRatio) {
				case PreserveAspectRatioType.none:
					return new RectangleF(r.X * s1, r.Y * s2, r.Width * s1, r.Height * s2);
			}
			if (s1 == s2) {
				return new RectangleF(r.X * s1, r.Y * s2, r.Width * s1, r.Height * s2);
			}
			if (s1 < s2) {
				var t = 0.5f * (h - s1 * root.ViewBox.Height);
				return new RectangleF(r.X * s1, r.Y * s1 + t, r.Width * s1, r.Height * s1);
			}
			var t2 = 0.5f * (w - s2 * root.ViewBox.Width);
			return new RectangleF(r.X * s2 + t2, r.Y * s2, r.Width * s2, r.Height * s2);
		}

		//组件背景动画相关处理.
		public List<ActionManagement> Managements = new List<ActionManagement>();

		/// <summary>
		/// A prop with no SubSpriteName applies to this element. Otherwise the target is looked up
		/// by id, and dotted paths are allowed. The first missing target stops processing, so the
		/// remaining props are not applied. The manager returned by SetAnimationProp is not kept
		/// here.
		/// </summary>
		public void SetSgf(SgfPic.Sprite sgf) {
			foreach (var p in sgf) {
				JvgElm e = p.SubSpriteName == null ? this : ById(p.SubSpriteName);
				if (e == null) {
					Gbl.Break仅提示("未找到指定的元素：" + p.SubSpriteName);
					return;
				}
				if (p.IsAnimation)
					e.SetAnimationProp(p);
				else
					e.SetStaticProp(p);
			}
		}
		/// <summary>
		/// Each key letter sets one property at once. "L" takes "x*y", and a missing y gives 0. "V"
		/// with 0 hides; any other value shows and sets opacity. "A" pauses when its value is "0",
		/// "P" pauses when it is "1". "F" selects a frame counted from the end, and "Z" shows the
		/// child whose id matches. Unknown keys throw SgfException.
		/// </summary>
		void SetStaticProp(SgfPic.Sprite.Prop p) {
			switch (p.Name) {
				case "X": X = p.ToF; break;
				case "Y": Y = p.ToF; break;
				case "L":
					var xy = p.To.Split('*');
					V2 = new PointF(Parser.ToFloat(xy[0], 0), xy.Length == 1 ? 0 : Parser.ToFloat(xy[1], 0)); break;
				case "S":
					// A scale of 0 is ignored entirely, including any centre parameter.
					if (p.ToF != 0) {
						Scale = p.ToF;
						if (p.Pars.Length > 1) ScaleCenter = p.Pars[1];//为空串时将不执行，万一此命令在s=0时执行了是不对的。>>注意此功能对SGFP(SGFPC)的底层没有测试，但顶层已支持。
					}
					break;
				case "R":
					var val = p.ToF.ToString();
					// The optional second parameter goes through the Rotate setter, which turns an
					// alignment name or a point into pixel coordinates.
					if (p.Pars.Length > 1) val += "," + p.Pars[1];//旋转方式与sgfp不同，将sgf1原旋转方式换为 角度+OX,OY，使能覆盖全面.
					Rotate = val;
					break;
				case "V":
					if (p.ToF == 0)
						Visible = false;
					else {
						Visible = true;
						this.Opacity = p.ToF;
					}
					break;
				case "A":
					IsPause = p.To == "0";
					break;
				case "P":
					IsPause = p.To == "1";
					break;
				case "F":
					VisibleFrame = Parser.ToInt(p.To, 0);
					break;
				case "Z":
					SetVisibleItem(e => e.Id == p.To);
					break;
				case "T": InnerText = p.To; break;
				default: throw new SgfException("不支持的关键字：" + p.Name);
			}
		}
		/// <summary>
		/// When From is present it is written immediately as the start value. A manager is then
		/// created that moves toward To over DurF, copying IsLoop for every key except "V". Pars[2]
		/// is a centre or origin unless it is the literal "Loop". "V" always makes the element
		/// visible first, and the fade direction comes from comparing ToF with FromF.
		/// </summary>
		ActionManagement SetAnimationProp(SgfPic.Sprite.Prop p) {
			switch (p.Name) {
				case "X":
					// Only the chosen axis moves: the target keeps the current Y, read after any
					// From has been applied.
					if (p.From != null) X = p.FromF; return new MoveManager(this, new PointF(p.ToF, Y), p.DurF) { IsLoop = p.IsLoop };
				case "Y":
					if (p.From != null) Y = p.FromF; return new MoveManager(this, new PointF(X, p.ToF), p.DurF) { IsLoop = p.IsLoop };
				case "L":
					if (p.From != null) V2 = Parser.ToPointF(p.From); return new MoveManager(this, Parser.ToPointF(p.To), p.DurF) { IsLoop = p.IsLoop };
				case "S":
					if (p.From != null) Scale = p.FromF;
					if (p.Pars.Length > 2 && p.Pars[2]!="Loop") ScaleCenter = p.Pars[2];//为空串时将不执行，万一此命令在s=0时执行了是不对的。>>注意此功能对SGFP(SGFPC)的底层没有测试，但顶层已支持。
					return new ScaleManager(this, p.ToF, p.DurF) { IsLoop = p.IsLoop };
				case "R":
					// The start angle, plus an optional origin, is written through the Rotate
					// setter before the RotateManager is created toward ToF.
					var val = p.FromF.ToString();
					if (p.Pars.Length > 2 && p.Pars[2]!="Loop")
						val += "," + p.Pars[2];//旋转方式与sgfp不同，将sgf1原旋转方式换为 角度+OX,OY，使能覆盖全面.
					Rotate = val;
					return new RotateManager(this, p.ToF, p.DurF) { IsLoop = p.IsLoop };
				case "V": Visible = true;
					if (p.From != null) this.Opacity = p.FromF;
					FadeType type = p.ToF > p.FromF ? FadeType.透明渐显 : FadeType.透明渐隐;
					return new FadeManager(this, type, p.DurF);
				default: throw Gbl.Exception();
			}
		}

		/// <summary>
		/// Unlike the SgfPic overload, every prop applies to this element itself. There is no
		/// per-prop sub-sprite lookup.
		/// </summary>
		public void SetSgf(SgfP.Sprite sgf) {
			foreach (var p in sgf.Props) {
				if (p.IsAnimation)
					SetAnimationProp(p);
				else
					SetStaticProp(p);
			}
		}
		/// <summary>
		/// Same key mapping as the SgfPic version. Changes to one should be made to the other so
		/// both formats behave alike.
		/// </summary>
		void SetStaticProp(SgfP.Sprite.Prop p) {
			switch (p.Name) {
				case "X": X = p.ToF; break;
				case "Y": Y = p.ToF; break;
				case "L":
					var xy = p.To.Split('*');
					V2 = new PointF(Parser.ToFloat(xy[0], 0), xy.Length == 1 ? 0 : Parser.ToFloat(xy[1], 0)); break;
				case "S":
					if (p.ToF != 0) {
						Scale = p.ToF;
						if (p.Pars.Length > 1) ScaleCenter = p.Pars[1];//为空串时将不执行，万一此命令在s=0时执行了是不对的。
					}
					break;
				case "R":
					var val = p.ToF.ToString();
					if (p.Pars.Length > 1) val += "," + p.Pars[1];//旋转方式与sgfp不同，将sgf1原旋转方式换为 角度+OX,OY，使能覆盖全面.
					Rotate = val;
					break;
				case "V":
					if (p.ToF == 0)
						Visible = false;
					else {
						Visible = true;
						this.Opacity = p.ToF;
					}
					break;
				case "A":
					IsPause = p.To == "0";
					break;
				case "P":
					IsPause = p.To == "1";
					break;
				case "F":
					VisibleFrame = Parser.ToInt(p.To, 0);
					break;
				case "Z":
					SetVisibleItem(e => e.Id == p.To);
					break;
				case "T": InnerText = p.To; break;
				default: throw new SgfException("不支持的关键字：" + p.Name);
			}
		}
		/// <summary>
		/// Same mapping as the SgfPic animation method; the returned manager is ignored by SetSgf.
		/// </summary>
		ActionManagement SetAnimationProp(SgfP.Sprite.Prop p) {
			switch (p.Name) {
				case "X":
					if (p.From != null) X = p.FromF; return new MoveManager(this, new PointF(p.ToF, Y), p.DurF) { IsLoop = p.IsLoop };
				case "Y":
					if (p.From != null) Y = p.FromF; return new MoveManager(this, new PointF(X, p.ToF), p.DurF) { IsLoop = p.IsLoop };
				case "L":
					if (p.From != null) V2 = Parser.ToPointF(p.From); return new MoveManager(this, Parser.ToPointF(p.To), p.DurF) { IsLoop = p.IsLoop };
				case "S":
					if (p.From != null) Scale = p.FromF;
					if (p.Pars.Length > 2 && p.Pars[2]!="Loop") ScaleCenter = p.Pars[2];//为空串时将不执行，万一此命令在s=0时执行了是不对的。
					return new ScaleManager(this, p.ToF, p.DurF) { IsLoop = p.IsLoop };
				case "R":
					var val = p.FromF.ToString();
					if (p.Pars.Length > 2 && p.Pars[2]!="Loop")
						val += "," + p.Pars[2];//旋转方式与sgfp不同，将sgf1原旋转方式换为 角度+OX,OY，使能覆盖全面.
					Rotate = val;
					return new RotateManager(this, p.ToF, p.DurF) { IsLoop = p.IsLoop };
				case "V": Visible = true;
					if (p.From != null) this.Opacity = p.FromF;
					FadeType type = p.ToF > p.FromF ? FadeType.透明渐显 : FadeType.透明渐隐;
					return new FadeManager(this, type, p.DurF);
				default: throw Gbl.Exception();
			}
		}

		/// <summary>
		/// Holds the running fade toward 0.25 that was started by setting EnableWith遮罩动画 to false.
		/// Its completion callback clears it, and re-enabling during the fade clears it too.
		/// </summary>
		FadeManagerEx 正在隐藏遮罩的动画 = null;

		/// <summary>
		/// The setter acts only when the paused state contradicts the request; enabled means not
		/// paused. Disabling starts a 0.3-second fade toward 0.25 and pauses when it completes.
		/// Enabling unpauses and fades toward 1.
		/// </summary>
		public bool EnableWith遮罩动画 {
			set {
				// Re-enabled before the hide fade finished: the fade is completed at once, and
				// IsPause is cleared after OnActionReached, which undoes any pause its callback
				// set. A new fade then starts from the opacity captured before.
				if (value && 正在隐藏遮罩的动画 != null) {
					float 当前透明度 = Opacity;
					正在隐藏遮罩的动画.OnActionReached();
					正在隐藏遮罩的动画 = null;
					IsPause = false;
					new FadeManagerEx(this, 当前透明度, 1, 0.3f);
					return;
				}
				if (IsPause != value)
					return;
				if (value) {
					IsPause = false;
					new FadeManagerEx(this, 1, 0.3f);
					return;
				}
				正在隐藏遮罩的动画 = new FadeManagerEx(this, 0.25f, 0.3f, () => {
					if (正在隐藏遮罩的动画 != null) {
						正在隐藏遮罩的动画 = null;
						IsPause = true;
					}
				});
			}
		}
		/// <summary>
		/// Instant form of EnableWith遮罩动画: opacity jumps to 1 or 0.25 with no fade. It also acts
		/// only when the paused state contradicts the request.
		/// </summary>
		public bool EnableWith遮罩 {
			set {
				if (IsPause != value)
					return;
				if (value) {
					IsPause = false;
					Opacity = 1;
				}
				else {
					Opacity = 0.25f;
					IsPause = true;
				}
			}
		}
		/// <summary>
		/// Update skips this element's managers and whole subtree while set, and the mask setters
		/// above use it as their enabled flag.
		/// </summary>
		public bool IsPause;//动画暂停.
		/// <summary>
		/// 获取元素是否被鼠标位置处于选中状态.
		/// </summary>
		public bool MouseOn { get { return Cursor.BindingSprite == this; } }
		/// <summary>
		/// 获取或设置【元素的鼠标事件将是否代理按钮事件】.
		/// </summary>
		public bool? SupportUI {
			// Three states: "none" gives null, a missing attribute gives true, and any other text
			// goes through Parser.ToBool.
			get { return Attr("SupportUI") == "none" ? (bool?)null : BoolDefTrue("SupportUI"); }
			// Writes "T", "F" or "none", and skips the write when the value is unchanged.
			set {
				if (SupportUI == value) return;
				if (value == null) {
					SetAttr("SupportUI", "none");
					return;
				}
				SetAttr("SupportUI", value.Value ? "T" : "F");
			}
		}

		/// <summary>
		/// Set by Creator during construction. Null only for the root, or after Dispose.
		/// </summary>
		public JvgElm Parent;
		public Point GetCursorPos() {
			var pt = GetCursorV2();
			// Rounds the local cursor position with Gbl.Round.
			return new Point(Gbl.Round(pt.X), Gbl.Round(pt.Y));
		}

		/// <summary>
		/// Converts the cursor into this element's local space: subtract its screen position, then
		/// divide by its total scale. For example, cursor X 150, element screen X 100 and total
		/// scale 2 give 25.
		/// </summary>
		PointF GetCursorV2() {
			var x = (Cursor.X - Scrn.GetX(this)) / Scrn.GetTotalScaleX(this);
			var y = (Cursor.Y - Scrn.GetY(this)) / Scrn.GetTotalScaleY(this);
			return new PointF(x, y);
		}

		public BelsaVo.Wf.PageMng Page { get { return Doc.Page; } }
		/// <summary>
		/// Lazily filters children by Visible, so it reflects visibility at the time of
		/// enumeration.
		/// </summary>
		public virtual IEnumerable<JvgElm> VisibleItems { get { foreach (var e in this.Where(s => s.Visible)) yield return e; } }
		public virtual void Update(float elapsed) {
			// Both loops iterate over array copies, so managers and children may add or remove
			// entries during an update. A manager runs only while unfinished and while its own
			// Comp is visible, unpaused and not disposed.
			foreach (var m in Managements.ToArray())
				if (!m.IsActionReached && m.Comp.Visible && !m.Comp.IsPause && !m.Comp.IsDisposed) m.OnUpdateCore(elapsed);
			var ls = Items.ToArray();
			// Children are recursed into whether or not they are visible; only disposed or paused
			// children are skipped.
			foreach (var s in ls)
				if (!s.IsDisposed && !s.IsPause) s.Update(elapsed);
		}
		public virtual void Draw() { }
		/// <summary>
		/// Handlers are stored in Doc.ClickedHandler keyed by this element. Removing deletes this
		/// element's whole entry, whatever delegate was passed.
		/// </summary>
		public event Action<JvgElm> Clicked { add { Doc.ClickedHandler.Add(this, value); } remove { Doc.ClickedHandler.Remove(this); } }//此实现虽不够简洁，但效率第一决定>则此实现即可。
		public virtual void OnMouseEnter() { }
		public virtual void OnMouseLeave() { }
		public virtual void OnMouseDown() { }
		public virtual void OnMouseUp() { }
		public virtual void OnMouseMove() { }

		public bool IsDisposed {
			// Stored as the attribute "IsDisposed" with "T" or "F", so the flag lives in the XML
			// and shows in OuterXml.
			get { return Bool("IsDisposed"); }
			private set { SetAttr("IsDisposed", value ? "T" : "F"); }
		}
		/// <summary>
		/// Order matters. Managers are disposed first, then children last-to-first over a snapshot
		/// (each child removes itself from Items). Only then is this element detached from its
		/// parent and its click entry dropped, and finally it is marked disposed.
		/// </summary>
		public virtual void Dispose() {
			//先于子辈节点执行清理动画.
			foreach (ActionManagement m in Managements.ToArray())
				((object)m).IsType<IDisposable>(d => d.Dispose());
			foreach (var e in this.ToArray().Reverse())
				e.Dispose();
			if (Parent != null) {
				Remove();
				Parent = null;
			}
			if (Doc.ClickedHandler.ContainsKey(this))
				Clicked -= Doc.ClickedHandler[this];
			IsDisposed = true;
		}

		/// <summary>
		/// The default does nothing. Subclasses call OnLayoutCore with their own width and anchor.
		/// </summary>
		public virtual void OnLayout(int delta) {}
		/// <summary>
		/// The anchor picks a horizontal shift and a scale factor. Running MoveManager targets and
		/// ScaleManager end scales get the same change, so animations in progress finish in the new
		/// layout. For example, "左放" with delta 20 and width 200 shifts X by 20 and multiplies
		/// ScaleX by 0.9. delta/2 is integer division: 5 becomes 2.
		/// </summary>
		protected void OnLayoutCore(int delta,float width,string anchor) {
			float delta_x = 0;
			float delta_scale = 0;
			switch (anchor) {
				case "左边":
					delta_x = delta;
					break;
				case "左中":
					delta_x = delta/2;
					break;
				case "左放":
					delta_x = delta;
					delta_scale = Math.Max(0, width - delta)/width;
					break;
				case "放大":
					delta_x = delta;
					delta_scale = Math.Max(0, width - delta*2)/width;
					break;
				case "右中":
					delta_x = -delta/2;
					break;
				case "右边":
					delta_x = -delta;
					break;
				case "右放":
					delta_scale = Math.Max(0, width - delta)/width;
					break;
				default:
					Gbl.Break();
					break;
			}
			if (delta_x != 0) {
				X += delta_x;
				foreach (var m in this.Managements.OfType<MoveManager>())
					m.objPoint.X += delta_x;
			}
			if (delta_scale != 0) {
				ScaleX *= delta_scale;
				foreach (var m in this.Managements.OfType<ScaleManager>())
					m.endScale.X *= delta_scale;
			}
		}
		/// <summary>
		/// Snapshot of the children for viewing in the debugger.
		/// </summary>
		List<JvgElm> _DebugItems { get { return new List<JvgElm>(this); } }

		//以下为添加功能时使用的帮助函数.
		protected JvgElm() { Creator.OnFirstInit(this); }
		/// <summary>
		/// Imports xin's XML deeply into this document, swaps it into the parent's XML, copies the
		/// id and transform across, and puts a new ELM wrapper in this element's slot. Index still
		/// finds the slot because Items still holds this wrapper, whose E is unchanged.
		/// </summary>
		public ELM Replace<ELM>(JvgElm xin)where ELM:JvgElm, new() {
			var outE=(XmlElement)Doc.ImportNode(xin.E,true);
			Parent.E.ReplaceChild(outE, E);
			ReplaceCore(outE);
			var elm = Creator.NewElm<ELM>(Parent, outE, ()=>new ELM());
			Parent.Items[Index] = elm;
			return elm;
		}
		/// <summary>
		/// Builds the new element from the builder. ReplaceCore runs before the swap and before
		/// wrapping, so the wrapper sees the copied id and transform.
		/// </summary>
		public ELM Replace<ELM>(ElmBuilder eb) where ELM :JvgElm, new() {
			var ne = Doc.CreateBuilder(eb);
			ReplaceCore(ne);
			Parent.E.ReplaceChild(ne, E);
			var elm = Creator.NewElm<ELM>(Parent, ne, ()=>new ELM());
			Parent.Items[Index] = elm;
			return elm;
		}
		/// <summary>
		/// ReplaceCore is applied to the freshly loaded resource element before it is imported, so
		/// the imported copy carries the id and transform.
		/// </summary>
		public JvgElm ReplaceRk(ResKey rk) {
			var xe = new XmlDocument();
			xe.LoadXml(GblRes2.ReadText(rk));
			ReplaceCore(xe.DocumentElement);
			return Importer.Replace(this, xe.DocumentElement);
		}
		/// <summary>
		/// Same as the non-generic overload, but the replacement wrapper is made by creator.
		/// </summary>
		public ELM ReplaceRk<ELM>(ResKey rk, Func<ELM> creator) where ELM :JvgElm {
			var xe = new XmlDocument();
			xe.LoadXml(GblRes2.ReadText(rk));
			ReplaceCore(xe.DocumentElement);
			return Importer.Replace(this, xe.DocumentElement, creator);
		}

		/// <summary>
		/// Copies the id. The first replacement records the current transform as Org_transform;
		/// later replacements reuse Org_transform, so repeated swaps restore that first-recorded
		/// transform instead of any later edits. A nested svg, where this element is not the root,
		/// gets its viewBox width and height as Size and loses the viewBox.
		/// </summary>
		void ReplaceCore(XmlElement e) {
			if(Id!=null)
				e.SetAttribute("id", Id);
			var org = Attr("Org_transform");
			if (org != null) {
				e.SetAttribute("Org_transform", org);
				e.SetAttribute("transform", org);
			} else {
				var v = Attr("transform");
				if (v != null) {
					e.SetAttribute("Org_transform", v);
					e.SetAttribute("transform", v);
				}
			}
			if (e.Name == "svg" && !this.IsRoot) {
				var rect = Parser.ToRectF(e.GetAttribute("viewBox"));
				e.SetAttribute("Size", rect.Width + "," + rect.Height);
				e.RemoveAttribute("viewBox");
			}
		}
		/// <summary>
		/// Namespace URI constants for XML namespace declarations, SVG and XLink.
		/// </summary>
		public static string XML_NS = "http://www.w3.org/2000/xmlns";
		public static string SVG_NS = "http://www.w3.org/2000/svg";
		public static string XLINK_NS = "http://www.w3.org/1999/xlink";
		
		/// <summary>
		/// Handoff protocol: fields are set under the lock and then a constructor runs, whose base
		/// constructor reads and clears them. Monitor is re-entrant, so the nested NewElm calls
		/// made while wrapping children on the same thread take the lock again without blocking.
		/// </summary>
		internal class Creator {
			public static void OnFirstInit(JvgElm elm) {
				lock (InitObj) {
					// A JvgElm constructed outside Creator finds the handoff empty and throws.
					if (InitObj.Doc == null || InitObj.Elm == null)throw Gbl.Exception();
					// Each field is cleared right after it is read. NewElm asserts this afterward
					// to confirm that its creator built exactly one wrapper.
					elm.E = InitObj.Elm;															   InitObj.Elm = null;
					elm.Doc = InitObj.Doc;															   InitObj.Doc = null;
					elm.Parent = InitObj.Parent;														InitObj.Parent = null;
				}
				InitChildren(elm);
			}

			/// <summary>
			/// Parent is never set, so it stays null from the previous handoff and the new root has
			/// no parent.
			/// </summary>
			public static RootElm NewRoot(JvgDoc doc) {
				lock (InitObj) {
					InitObj.Doc = doc;
					InitObj.Elm = doc.DocumentElement;
					RootElm r;
					doc.Root = r = new RootElm();
					return r;
				}
			}
			/// <summary>
			/// Same as NewRoot, but the root's type comes from creator; it must construct its root
			/// inside this lock.
			/// </summary>
			public static ROOT NewRoot<ROOT>(JvgDoc doc, Func<ROOT> creator) where ROOT : RootElm {
				lock (InitObj) {
					InitObj.Doc = doc;
					InitObj.Elm = doc.DocumentElement;
					var r = creator();
					doc.Root = r;
					return r;
				}
			}
			/// <summary>
			/// The asserts before and after creator() check that the handoff was empty at the start
			/// and consumed at the end.
			/// </summary>
			public static ELM NewElm<ELM>(JvgElm parent, XmlElement e, Func<ELM> creator) where ELM : JvgElm {
				ELM r;
				lock (InitObj) {
					Gbl.Assert(InitObj.Elm == null);
					InitObj.Elm = e;
					InitObj.Doc = parent.Doc;
					InitObj.Parent = parent;
					r = creator();
					Gbl.Assert(InitObj.Elm == null);
				}
				return r;
			}
			/// <summary>
			/// With no id (GetAttribute gives "" for a missing attribute), the default type mapping
			/// is used. With an id, the parent's BuildById is tried first, then Doc.BuildByType,
			/// then the default. Each factory constructs inside this lock so that the base
			/// constructor receives the handoff.
			/// </summary>
			public static JvgElm NewElm(JvgElm parent, XmlElement xe) {
				var type = xe.TypeOrName();
				var id = xe.GetAttribute("id");
				JvgElm elm;
				lock (InitObj) {
					Gbl.Assert(InitObj.Elm == null);
					InitObj.Elm = xe;
					InitObj.Doc = parent.Doc;
					InitObj.Parent = parent;
					if (id == "")  {
						elm = parent.BuildDefault(type);
					} else	{
						elm = parent.BuildById(id) ?? InitObj.Doc.BuildByType(type) ?? parent.BuildDefault(type);
					}
					Gbl.Assert(InitObj.Elm == null);
				}
				return elm;
			}
			/// <summary>
			/// Clears Items, then wraps each child XmlElement in document order; text and comment
			/// nodes get no wrapper.
			/// </summary>
			public static void InitChildren(JvgElm elm) {
				elm.Items.Clear();
				foreach (var x in elm.E.OfType<XmlElement>())
					elm.Items.Add(NewElm(elm, x));
			}

			/// <summary>
			/// A single static instance shared by all documents. The lock keeps one thread at a
			/// time in the handoff.
			/// </summary>
			static _InitObj InitObj = new _InitObj();
			class _InitObj {
				public JvgDoc Doc;
				public XmlElement Elm;
				public JvgElm Parent;
			}			
		}
		/// <summary>
		/// Creates the builder's element, appends it as the last child, and returns it wrapped as
		/// ELM.
		/// </summary>
		public ELM Append<ELM>(ElmBuilder eb) where ELM : JvgElm,new() {
			return Appender.Add(this, eb, () => new ELM());
		}
		public ELM AppendToBegin<ELM>(ElmBuilder eb) where ELM :JvgElm,new() {
			return Appender.ToBegin<ELM>(this, eb, ()=>new ELM());
		}
		public ELM AppendBefore<ELM>(ElmBuilder eb)where ELM :JvgElm,new() {
			return Appender.Before<ELM>(this, eb, ()=>new ELM());
		}
		public ELM AppendAfter<ELM>(ElmBuilder eb) where ELM : JvgElm, new() {
			return Appender.After(this, eb, () => new ELM());
		}

		/// <summary>
		/// Each method creates the XML from the builder, places it, wraps it, and then updates
		/// Items at the matching position.
		/// </summary>
		class Appender : Creator {
			public static ELM Add<ELM>(JvgElm parent, ElmBuilder eb, Func<ELM> creator) where ELM : JvgElm{
				var e = parent.Doc.CreateBuilder(eb);
				parent.E.AppendChild(e);
				var r = Creator.NewElm<ELM>(parent, e, creator);
				parent.Items.Add(r);
				return r;
			}
			public static ELM ToBegin<ELM>(JvgElm parent, ElmBuilder eb, Func<ELM> creator) where ELM : JvgElm {
				var e = parent.Doc.CreateBuilder(eb);
				parent.E.InsertBefore(e, parent.E.FirstChild);
				var r = Creator.NewElm<ELM>(parent, e, creator);
				parent.Items.Insert(0, r);
				return r;
			}
			/// <summary>
			/// The new element takes elm's current position, which shifts elm one place right.
			/// </summary>
			public static ELM Before<ELM>(JvgElm elm, ElmBuilder eb, Func<ELM> creator)where ELM :JvgElm {
				var e = elm.Doc.CreateBuilder(eb);
				elm.Parent.E.InsertBefore(e, elm.E);
				var r = Creator.NewElm<ELM>(elm.Parent, e, creator);
				elm.Parent.Items.Insert(elm.Index, r);
				return r;
			}
			/// <summary>
			/// Inserting at Index + 1 puts the new wrapper directly after elm in Items, matching
			/// the XML.
			/// </summary>
			public static ELM After<ELM>(JvgElm elm, ElmBuilder eb, Func<ELM> creator) where ELM :JvgElm {
				var e = elm.Doc.CreateBuilder(eb);
				elm.Parent.E.InsertAfter(e, elm.E);
				var r = Creator.NewElm<ELM>(elm.Parent, e, creator);
				elm.Parent.Items.Insert(elm.Index + 1, r);
				return r;
			}
			/// <summary>
			/// After ReplaceChild, elm.Index still resolves, because Items still holds elm and
			/// comparison is by its unchanged E.
			/// </summary>
			public static ELM Replace<ELM>(JvgElm elm, ElmBuilder eb, Func<ELM> creator)where ELM :JvgElm {
				var e = elm.Doc.CreateBuilder(eb);
				elm.Parent.E.ReplaceChild(e, elm.E);
				var r = Creator.NewElm<ELM>(elm.Parent, e, creator);
				elm.Parent.Items[elm.Index] = r;
				return r;
			}
		}
		public JvgElm Import(JvgElm xin) { return Importer.Add(this, xin); }
		/// <summary>
		/// 扩充此元素的子XML节点.
		/// </summary>
		/// <param name="xin">指定的JvgComponent实例.</param>
		/// <returns>到添加字符串元素的第一级子元素上的指针.</returns>
		public ELM Import<ELM>(JvgElm xin,Func<ELM>creator)where ELM :JvgElm,new() {
			return Importer.Add<ELM>(this, xin, creator);
		}
		public JvgElm ImportToBegin(JvgElm xin) { return Importer.ToBegin(this, xin); }
		public JvgElm ImportBefore(JvgElm xin) { return Importer.Before(this, xin); }
		//在此元素后面添加子对象.
		public JvgElm ImportAfter(JvgElm xin) { return Importer.After(this, xin); }
		/// <summary>
		/// 扩充此元素的子XML节点.
		/// </summary>
		/// <param name="rk">指定的Rk识别码.</param>
		/// <param name="id">要导入的SVG元素的id，为空时将导入整张Svg.</param>
		/// <returns>到添加字符串元素的第一级子元素上的指针.</returns>
		public JvgElm ImportRk(ResKey rk, string id = null) { return RkImporter.Add(this, rk, id); }
		/// <summary>
		/// 扩充此元素的子XML节点.
		/// </summary>
		/// <param name="rk">指定的Rk识别码.</param>
		/// <param name="id">要导入的SVG元素的id，为空时将导入整张Svg.</param>
		/// <returns>到添加字符串元素的第一级子元素上的指针.</returns>
		public ELM ImportRk<ELM>(ResKey rk, Func<ELM> creator, string id = null) where ELM : JvgElm { return RkImporter.Add(this, rk, creator,id); }
		/// <summary>
		/// 扩充此元素的子XML节点.从R8加载XML结构.
		/// </summary>
		/// <param name="r8">指定的R8资源.</param>
		/// <returns>到添加字符串元素的第一级子元素上的指针.</returns>
		public JvgElm ImportR8(Res8 r8) { return R8Importer.Add(this, r8); }

		/// <summary>
		/// ImportNode deep-copies the source XML into this document, and the source element is left
		/// unchanged. The new wrapper's type follows Creator.NewElm's rules, not xin's runtime
		/// type.
		/// </summary>
		class Importer : Creator {
			public static JvgElm Add(JvgElm parent, JvgElm xin) {
				var e = (XmlElement)parent.Doc.ImportNode(xin.E, true);
				parent.E.AppendChild(e);
				xin = Creator.NewElm(parent, e);
				parent.Items.Add(xin);
				return xin;
			}
			public static ELM Add<ELM>(JvgElm parent, JvgElm elm,Func<ELM>creator) where ELM :JvgElm{
				var e = (XmlElement)parent.Doc.ImportNode(elm.E, true);
				parent.E.AppendChild(e);
				var r = Creator.NewElm<ELM>(parent, e, creator);
				parent.Items.Add(r);
				return r;
			}
			public static JvgElm ToBegin(JvgElm parent, JvgElm xin) {
				var e = (XmlElement)parent.Doc.ImportNode(xin.E, true);
				parent.E.InsertBefore(e, parent.E.FirstChild);
				xin = Creator.NewElm(parent, e);
				parent.Items.Insert(0, xin);
				return xin;
			}
			public static JvgElm Before(JvgElm elm, JvgElm xin) {
				var e = (XmlElement)elm.Doc.ImportNode(xin.E, true);
				elm.Parent.E.InsertBefore(e, elm.E);
				xin = Creator.NewElm(elm.Parent, e);
				elm.Parent.Items.Insert(elm.Index, xin);
				return xin;
			}
			public static JvgElm After(JvgElm elm, JvgElm xin) {
				var e = (XmlElement)elm.Doc.ImportNode(xin.E, true);
				elm.Parent.E.InsertAfter(e, elm.E);
				xin = Creator.NewElm(elm.Parent, e);
				elm.Parent.Items.Insert(elm.Index + 1, xin);
				return xin;
			}
			/// <summary>
			/// deep=false copies only the element and its attributes, without children.
			/// </summary>
			public static JvgElm Replace(JvgElm elm, XmlElement xin,bool deep=true) {
				var outE = (XmlElement)elm.Doc.ImportNode(xin, deep);
				elm.Parent.E.ReplaceChild(outE, elm.E);
				JvgElm outCom = Creator.NewElm(elm.Parent, outE);
				elm.Parent.Items[elm.Index] = outCom;
				return outCom;
			}
			public static ELM Replace<ELM>(JvgElm elm, XmlElement xin,Func<ELM> creator) where ELM :JvgElm{
				var outE = (XmlElement)elm.Doc.ImportNode(xin, true);
				elm.Parent.E.ReplaceChild(outE, elm.E);
				ELM outCom = Creator.NewElm<ELM>(elm.Parent, outE, creator);
				elm.Parent.Items[elm.Index] = outCom;
				return outCom;
			}
		}

		/// <summary>
		/// Loads an SVG resource, optionally selects one element by id, and appends it as a child.
		/// </summary>
		class RkImporter : Creator {
			public static JvgElm Add(JvgElm parent,ResKey rk, string id) {
				var xe=Core(parent, rk, id);
				parent.E.AppendChild(xe);
				JvgElm e = Creator.NewElm(parent, xe);
				parent.Items.Add(e);
				return e;
			}
			public static ELM Add<ELM>(JvgElm parent, ResKey rk,Func<ELM> creator, string id)where ELM :JvgElm {
				var xe=Core(parent, rk, id);
				parent.E.AppendChild(xe);
				ELM r = Creator.NewElm<ELM>(parent, xe,creator);
				parent.Items.Add(r);
				return r;
			}
			/// <summary>
			/// "defs:a.b" looks in the root's defs child and then walks the dotted ids through
			/// direct children. A plain id selects a direct child of the root. An svg result is
			/// turned into a g: the viewBox becomes translate(x,y) plus Size, other attributes
			/// except xmlns are copied, and the literal default SVG namespace declaration is
			/// stripped from the inner markup.
			/// </summary>
			private static XmlElement Core(JvgElm parent, ResKey rk, string id) {
				var doc = new XmlDocument();
				doc.LoadXml(GblRes2.ReadText(rk));
				XmlElement xe = doc.DocumentElement;
				if (id != null) {
					if (id.StartsWith("defs:")) {
						id = id.Substring(5);
						var parent2 = xe["defs"];
						while (true) {
							int pt = id.IndexOf(".");
							if (pt < 0) {
								xe = (XmlElement)parent2.SelectSingleNode("*[@id='" + id + "']");
								break;
							}
							parent2 = (XmlElement)parent2.SelectSingleNode("*[@id='" + id.Left(pt) + "']");
							id = id.Substring(pt + 1);
						}
					}
					else {
						xe = (XmlElement)xe.SelectSingleNode("*[@id='" + id + "']");
					}
					// A selected id that matches nothing fails this assert.
					Gbl.Assert(xe != null);
				}
				if (xe.Name == "svg") {
					var ne = doc.CreateElement("g");
					foreach (XmlAttribute attr in xe.Attributes) {
						if (attr.Name == "viewBox") {
							var viewBox = Parser.ToRectF(attr.Value);
							ne.SetAttribute("transform", "translate(" + viewBox.X + "," + viewBox.Y + ")");
							ne.SetAttribute("Size", viewBox.Width + "," + viewBox.Height);
						}
						else if (attr.Name != "xmlns") {
							ne.SetAttribute(attr.Name, attr.Value);
						}
					}
					ne.InnerXml = xe.InnerXml.Replace(" xmlns=\"http://www.w3.org/2000/svg\"", "");
					xe = ne;
				}
				// The import is required because xe belongs to the temporary XmlDocument.
				return (XmlElement)parent.Doc.ImportNode(xe, true);
			}
		}
		/// <summary>
		/// Same as RkImporter, but the whole document read from the Res8 is used, with no id
		/// selection.
		/// </summary>
		class R8Importer : Creator {
			public static JvgElm Add(JvgElm parent, Res8 r8) {
				var xe = Core(parent, r8);
				parent.E.AppendChild(xe);
				JvgElm e = Creator.NewElm(parent, xe);
				parent.Items.Add(e);
				return e;
			}
			public static ELM Add<ELM>(JvgElm parent, Res8 r8, Func<ELM> creator, string id) where ELM :JvgElm {
				var xe = Core(parent, r8);
				parent.E.AppendChild(xe);
				ELM r = Creator.NewElm<ELM>(parent, xe, creator);
				parent.Items.Add(r);
				return r;
			}
			/// <summary>
			/// Same svg-to-g conversion as RkImporter.Core.
			/// </summary>
			private static XmlElement Core(JvgElm parent, Res8 r8) {
				var doc = new XmlDocument();
				doc.LoadXml(r8.ReadText());
				XmlElement xe = doc.DocumentElement;
				if (xe.Name == "svg") {
					var ne = doc.CreateElement("g");
					foreach (XmlAttribute attr in xe.Attributes) {
						if (attr.Name == "viewBox") {
							var viewBox = Parser.ToRectF(attr.Value);
							ne.SetAttribute("transform", "translate(" + viewBox.X + "," + viewBox.Y + ")");
							ne.SetAttribute("Size", viewBox.Width + "," + viewBox.Height);
						}
						else if (attr.Name != "xmlns") {
							ne.SetAttribute(attr.Name, attr.Value);
						}
					}
					ne.InnerXml = xe.InnerXml.Replace(" xmlns=\"http://www.w3.org/2000/svg\"", "");
					xe = ne;
				}
				return (XmlElement)parent.Doc.ImportNode(xe, true);
			}
		}

		//简洁编码.
		public void Remove() { Parent.RemoveChild(this); }
		/// <summary>
		/// Removes the XML node and the wrapper together; Items.Remove matches by E. It neither
		/// disposes the child nor clears the child's Parent field; Dispose does both.
		/// </summary>
		public void RemoveChild(JvgElm child) {
			this.E.RemoveChild(child.E);  this.Items.Remove(child);
		}
		/// <summary>
		/// Removes the first child until none are left, without disposing anything.
		/// </summary>
		public void Clear() { while (Count > 0) FirstChild.Remove(); }
		/// <summary>
		/// Wraps the same XmlElement in a new type and puts it in this wrapper's slot, found by
		/// E-based Index. The children are wrapped again for the new wrapper. The old wrapper stays
		/// equal to the new one because both share E.
		/// </summary>
		public ELM SetType<ELM>() where ELM :JvgElm,new() {
			var elm = Creator.NewElm<ELM>(Parent, E, () => new ELM());
			Parent.Items[Index] = elm; 
			Creator.InitChildren(elm);
			return elm;
		}

		/// <summary>
		/// True if any ancestor of the given XML element is named "defs".
		/// </summary>
		bool IsDefsElm(XmlElement e) {
			if (e.ParentNode == null)
				return false;
			while (e.ParentNode != null) {
				if (e.ParentNode.Name == "defs")
					return true;
				e = e.ParentNode as XmlElement;
				if (e == null)
					break;
			}
			return false;
		}

		/// <summary>
		/// Depth-first walk that adds one line per element, with "=&gt;" repeated once per level.
		/// </summary>
		static void aem(JvgElm parent, string prefix, List<string> lst) {
			lst.Add(prefix + parent.GetType().Name + ": " + parent.NodeName + "," + parent.Id);
			foreach (var e in parent)
				aem(e, prefix + "=>", lst);
		}
		/// <summary>
		/// By default no element is built from its id. A DefsElm passes the lookup to its own
		/// parent, so children of defs are resolved by the container above it.
		/// </summary>
		protected virtual JvgElm BuildById(string id) {
			if (this is DefsElm) { return Parent.BuildById(id); }
			return null;
		}
		/// <summary>
		/// Maps a type name to a wrapper class. "Frame" gives GElm, "Image" gives ImageElm like
		/// "image", and unknown names throw.
		/// </summary>
		protected JvgElm BuildDefault(string type) {//以下类型全部是转换类型，不是实际类型.
			switch (type) {
					//以下类型来自SVG标准
				case "svg": return new RootElm();
				case "image": return new ImageElm();
				case "g": return new GElm();
				case "text": return new TextElm();
				case "metadata": return new MetadataElm();
				case "defs": return new DefsElm();
				//以下类型来源于JVG自定义类型
				case "Button": return new ButtonElm();
				case "FrameButton": return new FrameButtonElm();
				//以下类型将在未来升级中移除
				case "Animat": return new AnimatElm();
				case "Frame": return new GElm();
				case "Status": return new StateElm();
				case "Image": return new ImageElm();
				default: throw Gbl.Exception("不支持此类型的元素：" + type);
			}
		}

		/// <summary>
		/// When the loaded root starts with defs, it must be the only child. Its content becomes
		/// this element's content, and every child except the last is then hidden. Otherwise the
		/// root's whole content is copied in. Both paths rebuild Items through the InnerXml setter.
		/// </summary>
		public void Load故事内容(Res8 r8) {
			var root = Doc.Page.ReadSvgR8(r8);
			if (root.FirstChild.NodeName == "defs") {
				Gbl.Assert(root.Count == 1);
				InnerXml = root.FirstChild.InnerXml;
				foreach (var e in this.TakeWhile(x => x.NextSibling != null))
					e.Visible = false;
			}
			else InnerXml = root.InnerXml;
		}
		/// <summary>
		/// For the root, the tag names in OuterXml are rewritten as text and the whole Doc is
		/// reloaded, so every existing wrapper is replaced by a new tree. For other elements, a new
		/// element gets copies of the attributes and the element children are moved into it; text
		/// nodes are not moved.
		/// </summary>
		public JvgElm Rename(string newName) {
			if (Parent == null) {
				var xml = OuterXml;
				int len = NodeName.Length;
				// The text rewrite needs an explicit closing tag; a self-closing root fails this
				// assert.
				Gbl.Assert(xml.StartsWith("<" + NodeName) && xml.EndsWith("</" + NodeName + ">"));
				xml = "<" + newName + xml.Substring(len + 1); 
				xml = xml.LeftMinus(-len - 1) + newName + ">";
				Doc.LoadXml(xml);
				var newComp2 = Creator.NewRoot(Doc);
				Creator.InitChildren(newComp2);
				return newComp2;
			}
			//这里不能复用任意传入的XmlElement.
			var newE = Doc.CreateElement(newName);
			foreach (XmlAttribute old_attr in E.Attributes)
				newE.SetAttribute(old_attr.Name, old_attr.Value);
			// ToList is needed because AppendChild moves each child out of E while the loop is
			// running.
			foreach (XmlElement child in this.E.OfType<XmlElement>().ToList())
				newE.AppendChild(child);
			Parent.E.ReplaceChild(newE, E);
			var newComp = Creator.NewElm(Parent, newE);
			Parent.Items[Index] = newComp;
			// NewElm already wrapped the moved children once during construction; this builds
			// Items for the new element again.
			Creator.InitChildren(newComp);
			return newComp;
		}
	}
}
