/*
 * Turns a layout XML tree into lines of C# source. BuildSub maps each node name to a CtrlElm
 * subclass. Each subclass's Lines emits a property that fetches the control through Layer.GetCtrl,
 * usually with a prefixed name, plus a value property under the plain Name. PrefixLines gathers
 * these lines together with any Dyn layout class. It then appends an OnCreateLayout override that
 * attaches Click handlers to buttons and setting buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Wf
{
    public class LayoutElm : RootElm<LayoutElm>
    {
        /// <summary>
        /// Exact names are checked first. Any name containing ListView, TreeView or ListBox falls
        /// back to GeneralElm, and every other name goes to the base builder.
        /// </summary>
        protected override PkElm BuildSub(PkElm.SubBuilder sb)
        {
            switch (sb.Name)
            {
                case "Layout": return new LayoutElm(sb);
                case "DateFromTo": return new DateFromToElm(sb);
                case "TextBox": return new TextBoxElm(sb);
                case "ComboBox": return new ComboBoxElm(sb);
                case "InputBox": return new InputBoxElm(sb);
                case "CheckBox": return new CheckBoxElm(sb);
                case "RadioButton": return new RadioButtonElm(sb);
                case "DateTimePicker": return new DateTimePickerElm(sb);
                case "Label": return new GeneralElm(sb);
                case "Button": return new GeneralElm(sb);
            }
            if (sb.Name.Contains("ListView") || sb.Name.Contains("TreeView") || sb.Name.Contains("ListBox")) return new GeneralElm(sb);
            return base.BuildSub(sb);
        }

        public LayoutElm(PkElm.Builder bb) : base(bb) { }

        /// <summary>
        /// Lines are emitted in the order the CtrlElm elements are enumerated. The OnCreateLayout
        /// block appears only when at least one element is a Button or has IsSettingButton set.
        /// </summary>
        public IEnumerable<string> PrefixLines()
        {
            foreach (var s in this.OfType<CtrlElm>().SelectMany(c => c.GetLines())) yield return s;
            var btns = this.OfType<CtrlElm>().Where(e => e.NodeName == "Button" || e.Bool("IsSettingButton"));
            if (btns.Any())
            {
                yield return "\tprotected override void OnCreateLayout() {";
                yield return "\t\tbase.OnCreateLayout();";
                foreach (var btn in btns)
                {
                    if (btn.NodeName == "Button")
                    {
                        // Buttons are GeneralElm properties named exactly Name, so the generated
                        // line can reference Name.Click directly.
                        yield return "\t\t" + btn.Name + ".Click += " + GetClickFunc(btn);
                    }
                    else
                    {
                        // A setting button is looked up as a SettingButton control named "btn"
                        // plus Name, not through a generated property.
                        yield return "\t\tLayer.GetCtrl<SettingButton>(\"btn" + btn.Name + "\").Click += " + GetClickFunc(btn);
                    }
                }
                    
                yield return "\t}";
            }
        }


        /// <summary>
        /// The Click attribute names the handler and defaults to "On" plus Name. Name "Save" with
        /// no Click attribute gives "(s, e) =&gt; OnSave();", and Click="DoIt" gives "(s, e) =&gt;
        /// DoIt();".
        /// </summary>
        internal static string GetClickFunc(PkElm pk)
        {
            return "(s, e) => " + (pk.Attr("Click") ?? "On" + pk.Name) + "();";
        }
        abstract class CtrlElm : LayoutElm
        {
            public IEnumerable<string> GetLines()
            {
                return Lines().Concat(PrefixLines接口部分);
            }

            /// <summary>
            /// Produces nothing when InnerText带格式 is null. Otherwise it wraps the text in a nested
            /// class Dyn&lt;NodeName&gt; that derives from the control type and implements
            /// DynSheet.ILayout.
            /// </summary>
            IEnumerable<string> PrefixLines接口部分
            {
                get
                {
                    var s = InnerText带格式;
                    if (s == null) yield break;
                    yield return $"\tprivate class Dyn{this.NodeName} : {NodeName}, DynSheet.ILayout {{";
                    // The verbatim @"\n" is the two characters backslash and n, not a newline.
                    // Text containing them is split into one generated line per piece inside a
                    // block body; otherwise the body stays on one line.
                    if (s.Contains(@"\n"))
                    {
                        yield return "\t\tvoid ILayout.Layout() {";
                        foreach (var s0 in s.Split(@"\n")) yield return $"\t\t\t{s0}";
                        yield return "\t\t}";
                    }
                    else
                    {
                        yield return $"\t\tvoid ILayout.Layout() {{ {s} }}";
                    }
                    yield return "\t}";
                }
            }
            protected string GetCtrl()
            {
                return Modifiers + NodeName + " " + Name + " { get" + Ctrl + "; } }";
            }

            protected virtual IEnumerable<string> Lines()
            {
                yield break;
            }

            protected string Modifiers { get { return "\t" + Str.Format("{0} ", Attr("Modifiers")); } }
            /// <summary>
            /// For NodeName "TextBox" and Name "Qty" this yields: return
            /// Layer.GetCtrl&lt;TextBox&gt;("Qty").
            /// </summary>
            protected string Ctrl { get { return "return Layer.GetCtrl<" + NodeName + ">(\"" + Name + "\")"; } }
            public CtrlElm(PkElm.Builder bb) : base(bb) { }
        }
        class GeneralElm : CtrlElm
        {
            public GeneralElm(PkElm.Builder bb) : base(bb) { }

            protected override IEnumerable<string> Lines()
            {
                yield return Modifiers + NodeName + " " + Name + " { get { " + Ctrl + "; } }";
            }
        }

        class DateFromToElm : CtrlElm
        {
            public DateFromToElm(PkElm.Builder bb) : base(bb) { }

            protected override IEnumerable<string> Lines()
            {
                // The control property takes a "dft" prefix so that the plain Name is free for the
                // filter text property built from WhereText.
                yield return Modifiers + NodeName + " dft" + Name + " { get { " + Ctrl + "; } }";
                yield return Modifiers + "string " + Name + "WhereText { get { return dft" + Name + ".WhereText(\"" + Name + "\"); } }";
            }
        }
        class TextBoxElm : CtrlElm
        {
            public TextBoxElm(PkElm.Builder bb) : base(bb) { }

            protected override IEnumerable<string> Lines()
            {
                // With Name "Qty" this emits tbQty, returning the TextBox found under the name
                // "Qty", and Qty, returning its text or null when blank.
                yield return Modifiers + NodeName + " tb" + Name + " { get { " + Ctrl + "; } }";
                yield return Modifiers + "string " + Name + " { get { return tb" + Name + ".TextOrNull(); } }";
            }
        }
        class ComboBoxElm : CtrlElm
        {
            public ComboBoxElm(PkElm.Builder bb) : base(bb) { }
            protected override IEnumerable<string> Lines()
            {
                yield return Modifiers + NodeName + " cb" + Name + " { get { " + Ctrl + "; } }";
                yield return Modifiers + "string " + Name + " { get { return cb" + Name + ".TextOrNull(); } }";
            }
        }
        class InputBoxElm : CtrlElm
        {
            /// <summary>
            /// A child named Sb is built as SbElm; every other name goes through the normal
            /// LayoutElm mapping.
            /// </summary>
            protected override PkElm BuildSub(PkElm.SubBuilder sb)
            {
                switch (sb.Name)
                {
                    case "Sb": return new SbElm(sb);

                }
                return base.BuildSub(sb);
            }
            public InputBoxElm(PkElm.Builder bb) : base(bb) { }
            protected override IEnumerable<string> Lines()
            {
                yield return Modifiers + NodeName + " ib" + Name + " { get { " + Ctrl + "; } }";
                yield return Modifiers + "string " + Name + " { get { return ib" + Name + ".TextOrNull(); } }";
                // The id is the part of the RegisterClick attribute that RightPart returns for
                // ','. The extra "号" property is emitted only when that part is non-null, and it
                // reads the id attribute from Redi.
                var id = Attr("RegisterClick")?.RightPart(',');
                if (id != null)
                {
                    yield return Modifiers + "string " + Name + "号 { get { return Redi.Attr(\"" + id + "\"); } }";
                }
            }
        }
        class CheckBoxElm : CtrlElm
        {
            public CheckBoxElm(PkElm.Builder bb) : base(bb) { }

            protected override IEnumerable<string> Lines()
            {
                yield return Modifiers + NodeName + " ck" + Name + " { get { " + Ctrl + "; } }";
                yield return Modifiers + "bool Is" + Name + " { get { return ck" + Name + ".Checked; } }";
            }
        }
        class RadioButtonElm : CtrlElm
        {
            public RadioButtonElm(PkElm.Builder bb) : base(bb) { }

            protected override IEnumerable<string> Lines()
            {
                yield return Modifiers + NodeName + " rb" + Name + " { get { " + Ctrl + "; } }";
                yield return Modifiers + "bool Is" + Name + " { get { return rb" + Name + ".Checked; } }";
            }
        }
        class DateTimePickerElm : CtrlElm
        {
            public DateTimePickerElm(PkElm.Builder bb) : base(bb) { }

            protected override IEnumerable<string> Lines()
            {
                yield return Modifiers + NodeName + " dtp" + Name + " { get { " + Ctrl + "; } }";
                yield return Modifiers + "DateTime " + Name + " { get { return dtp" + Name + ".Value; } }";
            }
        }
    }
}
