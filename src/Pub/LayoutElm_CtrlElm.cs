/*
 * Defines the control element kinds that emit members of a layout's generated class. Each kind
 * overrides Lines to yield a typed property that fetches its control from Layer by name. Most
 * kinds also add a second property that reads the control's value. GetLines then appends an
 * optional nested Dyn class, whose ILayout.Layout body is taken from the element's inner text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo {
	partial class LayoutElm {
		// child class
		abstract class CtrlElm : LayoutElm {
			protected string GetCtrl() { return Modifiers + NodeName + " " + Name + " { get" + Ctrl + "; } }"; }
			/// <summary>
			/// Member lines come before the nested Dyn class, so LayoutElm.PrefixLines writes each
			/// control's output in that order.
			/// </summary>
			public IEnumerable<string> GetLines() { return Lines().Concat(PrefixLines接口部分); }
			protected virtual IEnumerable<string> Lines() {
				yield break;
			}
			IEnumerable<string> PrefixLines接口部分 {
				get {
					// An element with empty inner text yields no nested class.
					if (!string.IsNullOrEmpty(this.InnerText)) {
						string str = InnerText去掉空格回车;
						yield return "\tprivate class Dyn" + NodeName + " : " + NodeName + ", DynSheet.ILayout {";
						// The test looks for the two characters backslash and n, not a real
						// newline. For example, inner text a();\nb(); becomes a Layout method with
						// two body lines, while text without it stays on a single line.
						if (str.Contains("\\n")) {
							yield return "\t\tvoid ILayout.Layout() {";
							foreach (string s in str.Split("\\n"))
								yield return "\t\t\t" + s;
							yield return "\t\t}";
						} else {
							yield return "\t\tvoid ILayout.Layout() { " + str + " }";
						}
						yield return  "\t}";
					}
				}
			}
			/// <summary>
			/// The leading tab indents every generated member one level inside the generated class.
			/// </summary>
			protected string Modifiers { get { return "\t" + Str.Format("{0} ", Attr("Modifiers")); } }
			protected string Ctrl { get { return "return Layer.GetCtrl<" + NodeName + ">(\"" + Name + "\")"; } }
		}
		class GeneralElm : CtrlElm {
			protected override IEnumerable<string> Lines() {
				yield return Modifiers + NodeName + " " + Name + " { get { " + Ctrl + "; } }";
			}
		}
		class DateFromToElm : CtrlElm {
			protected override IEnumerable<string> Lines() {
				yield return Modifiers + NodeName + " dft" + Name + " { get { " + Ctrl + "; } }";
				// For example, Name Period gives dftPeriod and PeriodWhereText, which passes
				// "Period" to WhereText.
				yield return Modifiers + "string " + Name + "WhereText { get { return dft" + Name + ".WhereText(\"" + Name + "\"); } }";
			}
		}
		class TextBoxElm : CtrlElm {
			protected override IEnumerable<string> Lines() {
				yield return Modifiers + NodeName + " tb" + Name + " { get { " + Ctrl + "; } }";
				yield return Modifiers + "string " + Name + " { get { return tb" + Name + ".TextOrNull(); } }";
			}
		}
		class ComboBoxElm : CtrlElm {
			protected override IEnumerable<string> Lines() {
				yield return Modifiers + NodeName + " cb" + Name + " { get { " + Ctrl + "; } }";
				yield return Modifiers + "string " + Name + " { get { return cb" + Name + ".TextOrNull(); } }";
			}
		}
		class InputBoxElm : CtrlElm {
			/// <summary>
			/// Sb children become SbElm, and any other name goes through LayoutElm.BuildSub, so an
			/// input box accepts the same child kinds as a layout.
			/// </summary>
			protected override PkElm BuildSub(string name) {
				switch (name) {
					case "Sb": return new SbElm();
					default: return base.BuildSub(name);
				}
			}
			protected override IEnumerable<string> Lines() {
				yield return Modifiers + NodeName + " ib" + Name + " { get { " + Ctrl + "; } }";
				yield return Modifiers + "string " + Name + " { get { return ib" + Name + ".TextOrNull(); } }";
				// A missing RegisterClick attribute becomes null through ?., so no third property
				// is written.
				string str = Attr("RegisterClick")?.RightPart(',');
				if (str != null)
					yield return Modifiers + "string " + Name + "号 { get { return Redi.Attr(\"" + str + "\"); } }";
			}
		}
		class CheckBoxElm : CtrlElm {
			protected override IEnumerable<string> Lines() {
				yield return Modifiers + NodeName + " ck" + Name + " { get { " + Ctrl + "; } }";
				yield return Modifiers + "bool Is" + Name + " { get { return ck" + Name + ".Checked; } }";
			}
		}
		class RadioButtonElm : CtrlElm {
			protected override IEnumerable<string> Lines() {
				yield return Modifiers + NodeName + " rb" + Name + " { get { " + Ctrl + "; } }";
				yield return Modifiers + "bool Is" + Name + " { get { return rb" + Name + ".Checked; } }";
			}
		}
		class DateTimePickerElm : CtrlElm {
			protected override IEnumerable<string> Lines() {
				yield return Modifiers + NodeName + " dtp" + Name + " { get { " + Ctrl + "; } }";
				yield return Modifiers + "DateTime " + Name + " { get { return dtp" + Name + ".Value; } }";
			}
		}
	}
}
