/*
 * Builds lines of C# source from a layout element tree. Each child element's name decides which
 * element class is built, and PrefixLines gathers every control's generated members. When buttons
 * are present, it adds an OnCreateLayout override that wires their Click handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo {
	public partial class LayoutElm : RootElm<LayoutElm> {
		protected override PkElm BuildSub(string name) {
			switch (name) {
				case "Layout": return new LayoutElm();
				case "DateFromTo": return new DateFromToElm();
				case "TextBox": return new TextBoxElm();
				case "ComboBox": return new ComboBoxElm();
				case "InputBox": return new InputBoxElm();
				case "CheckBox": return new CheckBoxElm();
				case "RadioButton": return new RadioButtonElm();
				case "DateTimePicker": return new DateTimePickerElm();
				case "Label": return new GeneralElm();
				case "Button": return new GeneralElm();
				default: 
					// Any other name containing ListView, TreeView or ListBox, such as
					// OrderListView, gets a plain accessor element. Names matching none of these
					// fall back to the base builder.
					if ((name.Contains("ListView") || name.Contains("TreeView")) || name.Contains("ListBox"))
						return new GeneralElm();
					return base.BuildSub(name);
			}
		}

		public IEnumerable<string> PrefixLines() {
			IEnumerable<CtrlElm> ctrlElms = this.OfType<CtrlElm>();
			foreach (CtrlElm c in ctrlElms) {
				foreach(var l in c.GetLines())
					yield return l;
			}

			IEnumerable<CtrlElm> buttonElms = ctrlElms.Where(e=> e.NodeName == "Button" || e.Bool("IsSettingButton"));
			// The override is written only when at least one Button or IsSettingButton element
			// exists; otherwise no OnCreateLayout lines appear.
			if (buttonElms.Any()) {
				yield return "\tprotected override void OnCreateLayout() {";
				yield return "\t\tbase.OnCreateLayout();";
				foreach (PkElm e in buttonElms) {
					if (e.NodeName == "Button") {
						yield return "\t\t" + e.Name + ".Click += " + acx(e);
					} else {
						yield return "\t\tLayer.GetCtrl<SettingButton>(\"btn" + e.Name + "\").Click += " + acx(e);
					}
				}
				yield return "\t}";
			}
		}
		/// <summary>
		/// For example, Name Save with no Click attribute gives "(s, e) =&gt; OnSave();", and
		/// Click="Reload" gives "(s, e) =&gt; Reload();".
		/// </summary>
		internal static string acx(PkElm pk) { return "(s, e) => " + (pk.Attr("Click") ?? "On" + pk.Name) + "();"; }
	}
}
