/*
 * Ties WinForms controls to attributes of a `PkElm`, so edits write back to the element and raise
 * a modification event. A binder adds each binding, reads the current value into the control and
 * only then hooks change events; a `Reading` flag suppresses writes caused by that read. An
 * updatable binder edits a clone and compares it with the original to build SQL SET text or named
 * parameters for changed fields. Also defines a base form with a stack of open dialogs and debug
 * system-menu items, and a `ListViewItem` refresh from its tagged element.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;

using BelsaVo;

namespace BelsaVo.Wf
{
    /// <summary>
    /// Base two-way binding: `ReadData` pushes the attribute into the control and subclass handlers
    /// push control changes back.
    /// </summary>
    public abstract class Binding : IBinding
    {
        public Control Ctrl;
        /// <summary>
        /// Assigned in `Init`; stays null until a binder calls it.
        /// </summary>
        public PkElm Elm { get; protected set; }
        public string Key { get; private set; }
	public event Action<string> Modifying;
        /// <summary>
        /// True while the element's value is being copied into the control, so the control's own
        /// change events are ignored.
        /// </summary>
        protected bool Reading;
        public void OnModifying() { Modifying?.Invoke(Key); }

        protected Binding(string attrName, Control ctrl) { Key = attrName; Ctrl = ctrl; }

        /// <summary>
        /// The read happens before events are attached, so the initial fill cannot write back or
        /// raise `Modifying`.
        /// </summary>
        public virtual void Init(PkElm elm)
        {
            Elm = elm;
            this.ReadData();
            this.BindEvent();
        }

        public virtual void ReadData()
        {
            Reading = true;
            try {
            // A string shows another attribute named by that string, a function transforms this
            // key's value, and null shows the key's value directly. Any other type throws.
            switch (DispFunc)
            {
                case string s:
                    Ctrl.Text = Elm.Attr(s);
                    break;
                case Func<string, string> f:
                    Ctrl.Text = f(Elm.Attr(Key));
                    break;
                case null:
                    Ctrl.Text = Elm.Attr(Key);
                    break;
                default:
                    throw Gbl.Exception();
            }
            } finally { Reading = false; }
        }

        protected abstract void BindEvent();
        public abstract void UnbindEvent();
        public object DispFunc { get; set; }

        public override string ToString() { return Key + "<=>" + Ctrl.Name + ":" + Elm?.ToString(); }
    }


    /// <summary>
    /// A list of bindings that all share one element; any binding's change sets `Modified`, which
    /// raises the binder's own `Modifying` event.
    /// </summary>
    public class CtrlBinder<ELM> : List<IBinding> where ELM : PkElm
    {
        public Func<string, string> DispFunc;
        public ELM Elm { get; set; }
        public string Key { get; protected set; }
	public event Action<string> Modifying;
        private bool modified;
	/// <summary>
	/// The setter raises the event on every assignment, even when the value is unchanged.
	/// </summary>
	public virtual bool Modified { get { return modified; } set { modified = value; Modifying?.Invoke(Key); } }

        protected CtrlBinder() { }
        public CtrlBinder(ELM elm) { Elm = elm; }

        public void Bind(IBinding binding)
        {
            base.Add(binding);
            // Init runs before the `Modifying` subscription, so the initial read never marks the
            // binder modified.
            binding.Init(Elm);
            binding.Modifying += key => Modified = true;
        }
        public void ReadData() { foreach (var b in this) b.ReadData(); }

        /// <summary>
        /// `Single` throws if no binding, or more than one binding, has that key.
        /// </summary>
        public void ReadData(string attrName) { this.OfType<IBinding>().Single(b => b.Key == attrName).ReadData(); }

        public void Bind(string name, Control ctrl) { Bind(GetBinding(name, ctrl)); }
        public void Unbind()
        {
            Modifying = null;
            // Only bindings deriving from `Binding` are unhooked; other `IBinding` implementations
            // keep their handlers.
            this.OfType<Binding>().ForEach(b => b.UnbindEvent());
        }

        public void BindAsDispFunc(string name, Control ctrl, Func<string, string> dispFunc)
        {
            IBinding ibinding = GetBinding(name, ctrl);
            ibinding.DispFunc = dispFunc;
            Bind(ibinding);
        }

        public void BindAsDispMember(string name, Control ctrl, string dispMember)
        {
            IBinding ibinding = GetBinding(name, ctrl);
            // Makes the control show the attribute named `dispMember`, while edits still write to
            // `name`.
            ibinding.DispFunc = dispMember;
            Bind(ibinding);
        }

        public void BindCheckBox(string name, CheckBox chk, bool is未选状态使用null = true) { Bind(new CheckBoxBinding(name, chk, is未选状态使用null)); }
        public void BindGroupBox(string attrName, GroupBox gb, Action<string> initMothod, Func<RadioButton, string> checkedFunc) { Bind(new GroupBoxBinding(attrName, gb, initMothod, checkedFunc)); }

        private IBinding GetBinding(string name, Control ctrl)
        {
            // A control that creates its own binding takes precedence; then `DateTimePicker`; any
            // other control gets a text binding.
            if (ctrl is ICreateBinding cb) return cb.CreateBinding(name);
            else if (ctrl is DateTimePicker dtp) return new DateTimePickerBinding(name, dtp);
            return new TextBinding(name, ctrl);
        }

        /// <summary> TextBox,ComboBox,NumericUpDown</summary>
        public class TextBinding : Binding
        {
            public TextBinding(string attrName, Control ctrl) : base(attrName, ctrl) { }
            protected override void BindEvent() { Ctrl.TextChanged += TextBinding_TextChanged; }
            public override void UnbindEvent() { Ctrl.TextChanged -= TextBinding_TextChanged; }


            protected void TextBinding_TextChanged(object sender, EventArgs e)
            {
                if (Reading) return;
                // Writes the converted text and raises `Modifying` on each text change.
                Elm.SetAttr(Key, cng(sender));
                OnModifying();
            }
            static string cng(object sender)
            {
                switch (sender) {
                    case TextBox tbx: return tbx.TextOrNull();
                    case ComboBox cbx: return cbx.TextOrNull();
                    // Empty text becomes null; text that parses as a float is re-serialized, so
                    // "3.50" is stored as "3.5"; unparseable text becomes null.
                    case NumericUpDown nud: return nud.Text == "" ? null : float.TryParse(nud.Text, out float v) ? v.ToString() : null;
                    // Controls other than the three handled types throw here on their first edit.
                    default: throw Gbl.Exception();
                };
            }
        }

        private class CheckBoxBinding : Binding
        {
            private bool is未选状态使用null;
            private CheckBox Chk { get { return (CheckBox)Ctrl; } }

            public CheckBoxBinding(string attrName, CheckBox cb, bool is未选状态使用null = true) : base(attrName, cb) { this.is未选状态使用null = is未选状态使用null; }
            public override void ReadData() { Reading = true; Chk.Checked = this.Elm.Bool(Key); Reading = false; }
            protected override void BindEvent() { Chk.CheckedChanged += this.CheckBoxHandler; }
            public override void UnbindEvent() { Chk.CheckedChanged -= this.CheckBoxHandler; }

            private void CheckBoxHandler(object sender, EventArgs e)
            {
                if (Reading) return;
                if (Chk.ThreeState) {
                    // In three-state mode the indeterminate state stores null, otherwise "T" or
                    // "F".
                    Elm.SetAttr(Key, Chk.CheckState == CheckState.Indeterminate ? null : Chk.Checked ? "T" : "F");
                } else {
                    // In two-state mode an unchecked box stores null by default, or "F" when
                    // `is未选状态使用null` is false.
                    Elm.SetAttr(Key, Chk.Checked ? "T" : !is未选状态使用null ? "F" : null);
                }
                this.OnModifying();
            }
        }

        private class DateTimePickerBinding : Binding
        {
            private DateTimePicker Dtp { get { return (DateTimePicker)Ctrl; } }
            public DateTimePickerBinding(string attrName, DateTimePicker dtp) : base(attrName, dtp) { }
            //外部准备数据、绑定控件数据，可以设定 ShowCheckBox，但 Init 放弃 Key 不存在的属性，认为该控件无束缚
            public override void Init(PkElm elm)
            {
                base.Init(elm);
                // Runs after the base read, so a missing attribute leaves the picker unchecked
                // with its check box shown.
                if (!Elm.HasAttr(Key)) Dtp.ShowCheckBox = true;
            }
            public override void ReadData()
            {
                Reading = true;
                try {
                if (!Elm.HasAttr(Key)) {
                    Dtp.Checked = false;
                } else {
                    Dtp.Checked = true;
                    // Checking the picker before setting its value lets an existing attribute
                    // display as a live date.
                    Dtp.Value = Elm.Attr(Key).ToDateTime();
                }
                } finally { Reading = false; }
            }
            protected override void BindEvent() { Dtp.ValueChanged += DateTimePickerHandler; }
            public override void UnbindEvent() { Dtp.ValueChanged -= DateTimePickerHandler; }

            private void DateTimePickerHandler(object sender, EventArgs e)
            {
                if (Reading) return;
                DateTimePicker dtp = (DateTimePicker)sender;
                // An unchecked picker clears the attribute rather than storing a date.
                if (!dtp.Checked) {
                    Elm.SetAttr(Key, null);
                } else {
                    // `CustomFormat`, when set, wins; otherwise keys ending in "时间" keep the time
                    // of day and other keys store only the date.
                    Elm.SetAttr(Key, dtp.CustomFormat != null ? dtp.Value.ToString(dtp.CustomFormat) : Key.EndsWith("时间") ? dtp.Value.yyyyMMdd_HHmmss() : dtp.Value.yyyyMMdd());
                }
                this.OnModifying();
            }
        }

        private class GroupBoxBinding : Binding
        {
            private Action<string> _ReadData;
            private Func<RadioButton, string> WriteData;

            public GroupBoxBinding(string attrName, GroupBox gb, Action<string> readData, Func<RadioButton, string> writeData) : base(attrName, gb) { _ReadData = readData; WriteData = writeData; }
            /// <summary>
            /// Selecting the right radio button is left entirely to the supplied callback, which
            /// receives the attribute value.
            /// </summary>
            public override void ReadData() { Reading = true; try { _ReadData?.Invoke(Elm.Attr(Key)); } finally { Reading = false; } }
            /// <summary>
            /// Only radio buttons directly inside the group box are hooked; nested ones are not.
            /// </summary>
            protected override void BindEvent() { foreach (RadioButton rdo in Ctrl.Controls.OfType<RadioButton>()) rdo.CheckedChanged += this.RadioButtonHandler; }
            public override void UnbindEvent() { foreach (RadioButton rdo in Ctrl.Controls.OfType<RadioButton>()) rdo.CheckedChanged -= this.RadioButtonHandler; }

            private void RadioButtonHandler(object sender, EventArgs e)
            {
                RadioButton rdo = (RadioButton)sender;
                // Selecting one radio button also fires `CheckedChanged` on the one being cleared;
                // acting only on the checked sender writes the attribute once.
                if (rdo.Checked && !Reading) {
                    Elm.SetAttr(Key, WriteData(rdo));
                    this.OnModifying();
                }
            }
        }
    }

    /// <summary>
    /// Edits run on a clone of the element, and `Org` keeps the untouched original for comparison.
    /// </summary>
    public class CtrlBinderUpdatable<ELM> : CtrlBinder<ELM> where ELM : PkElm
    {
        public ELM Org;
        private bool IsChanged(IBinding b) { return IsChanged(b.Key); }
        /// <summary>
        /// "o杂项" is compared as the whole `Misc` XML; every other key is compared as an attribute
        /// string.
        /// </summary>
        public bool IsChanged(string name) { return name == "o杂项" ? Org.Misc.OuterXml != Elm.Misc.OuterXml : Org.Attr(name) != Elm.Attr(name); }
        public override bool Modified
        {
            // Derived from the data on each read rather than stored, so undoing an edit by hand
            // clears it.
            get { return this.Any(IsChanged); }
            set { base.Modified = value; }
        }

        public CtrlBinderUpdatable(ELM elm) : base((ELM)elm.CloneDoc()) { Org = elm; }

        public string SqlSetFields
        {
            get
            {
                List<string> changed = new List<string>();
                // Keys without '/' produce "key=value" directly. Keys with '/' are grouped by the
                // part before the slash, so a whole XML child is written once.
                string ret = this.Where(IsChanged).Join(b =>
                {
                    if (!b.Key.Contains('/'))
                        return b.Key + "=" + (b.Key == "o杂项" ? "'" + Elm.Misc.OuterXml.Replace("'", "''") + "'" : Elm.SqlVal(b.Key));
                    string name = b.Key.LeftPart('/');
                    if (!changed.Contains(name)) changed.Add(name);
                    return null;
                }, ",");
                if (changed.Count == 0) return ret;

                for (int i = 0; i < changed.Count; i++) //要使用1个 for 来修改元素，不能放在 foreach 中。并且每个形参都要取出一个副本来处理。
                {
                    // Example: keys "Addr/City" and "Addr/Zip" both collect "Addr", which produces
                    // one "oAddr='…'" entry holding that child's `OuterXml`. "Misc" maps to "o杂项".
                    string name = changed[i] == "Misc" ? "o杂项" : "o" + changed[i];
                    // Single quotes are doubled so the XML can sit inside a SQL string literal.
                    changed[i] = name + "='" + Elm[changed[i]].OuterXml.Replace("'", "''") + "'";
                }
                return (ret == null ? null : ret + ",") + changed.Join(null, ",");
            }
        }

        /// <summary>
        /// Adds only changed bindings, and sends "o杂项" as the `Misc` XML text.
        /// </summary>
        public void Add修改内容到命名参数(SqlUpdater su) { this.Where(IsChanged).ForEach(b => su.Add字段(b.Key, b.Key == "o杂项" ? Elm.Misc.OuterXml : Elm.Attr(b.Key))); }
    }

    public class Form : System.Windows.Forms.Form, IPage
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        protected static extern bool InsertMenu(IntPtr hMenu, Int32 wPosition, Int32 wFlags, Int32 wIDNewItem, string lpNewItem);

        public const int WM_SYSCOMMAND = 0x0112;
        public const int MF_SEPARATOR = 0x00000800;
        public const int MF_BYPOSITION = 0x400;
        public const int MF_STRING = 0x0;
        public const int MF_REMOVE = 0x1000;
        public const int IDM_查看运行参数 = 1000;

        /// <summary>
        /// Null unless `Gbl.RunTime` was true at construction; `Asql` dereferences it.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] public PageMng Page { get; set; }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] public AsyncSql Asql { get { return Page.Asql; } }
        public object Rd => Page;
        public bool IsActive { get; private set; }
        public bool IsModified
        {
            get => this.Text.StartsWith("*");
            // The guard stops a second '*' from being added, and stops a non-starred title from
            // losing its first character.
            set { if (IsModified != value)  this.Text = value ? "*" + this.Text : this.Text.Substring(1); }
        }
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Set after closing so a form that changed data reports OK; `RunDialog` then returns
            // true.
            if (IsDataChanged) DialogResult = DialogResult.OK;
        }
        public new AutoScaleMode AutoScaleMode
        {
            get => base.AutoScaleMode;
            set
            {
                // Font scaling is always replaced with no scaling.
                if (value == AutoScaleMode.Font) value = AutoScaleMode.None;
                base.AutoScaleMode = value;
            }
        }
        public Form() : this(null, null) { } //主要由设计器调用。 
        public bool IsDataChanged = false;
        List<RediMng> InvokeObjects = new List<RediMng>();

        protected Form(RediElm redi, CsxElm orgCsx)
        {
            if (Gbl.RunTime) {
                // Missing arguments are resolved from the concrete form type before the page
                // manager is built and initialised.
                if (redi == null) redi = RediElm.FromType(this.GetType());
                if (orgCsx == null) orgCsx = DynUnit.GetCsxRoot(this.GetType());
                Page = new PageMng(this, redi, orgCsx);
                Page.RunInit(this);
            }
            this.Font = Fonts.StandardDefault;
            this.Activated += (a, b) => IsActive = true;
            this.Deactivate += (a, b) => IsActive = false;
        }
        static List<System.Windows.Forms.Form> Dialogs = new List<System.Windows.Forms.Form>();
        /// <summary>
        /// Top of the stack of forms opened through `RunDialog`.
        /// </summary>
        public static System.Windows.Forms.Form CurrentDialogForm { get { return  Dialogs.Count == 0 ? null : Dialogs[Dialogs.Count - 1]; } }

        public bool RunDialog()
        {
            // The previous top dialog becomes the owner, so nested dialogs stack over each other
            // rather than over the main window.
            var mainForm = CurrentDialogForm;
            Dialogs.Add(this);
            // Removes the form when it closes, keeping the stack matched to the open dialogs.
            this.FormClosed += (s, e) => Dialogs.Remove(this);
            return this.ShowDialog(mainForm) == System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>VS的设计器不支持其它参数类型。</summary>
        public void CloseOK()
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Gbl.IsDebug) Debug添加系统菜单();
        }

        private void Debug添加系统菜单()
        {
            // Position 5 receives the separator; the items follow it at consecutive positions.
            int i1 = 5, i2 = 0;
            IntPtr sysMenu = GetSystemMenu(this.Handle, false);
            InsertMenu(sysMenu, i1++, MF_SEPARATOR | MF_BYPOSITION, 0, string.Empty);
            foreach (RediMng e in EnumDebug添加系统菜单())
            {
                InvokeObjects.Add(e);
                string text = "Debug查看运行参数" + (i2 == 0 ? null : i2.ToString());
                // Example: two page managers give items at positions 6 and 7 with ids 1000 and
                // 1001, titled "Debug查看运行参数" and "Debug查看运行参数1". `InvokeObjects` holds them at
                // indexes 0 and 1, matching id minus `IDM_查看运行参数`.
                InsertMenu(sysMenu, i1, MF_BYPOSITION, IDM_查看运行参数 + i2, text); ++i1; ++i2;
            }
        }
        /// <summary>
        /// Subclasses override this to list more page managers in the debug menu.
        /// </summary>
        protected virtual IEnumerable<RediMng> EnumDebug添加系统菜单() { yield return Page; }
    }

    /// <summary>主要用于对话框的幕后处理</summary>
    public static class FormEx
    {
        public static FORM FindForm<FORM>(this Control ctrl) where FORM : System.Windows.Forms.Form { return ctrl.FindForm() as FORM; }

    }

    public static class ListViewExt
    {
        /// <summary>
        /// Rebuilds the item's cells from its tagged element and does nothing if the tag is not a
        /// `PkElm`.
        /// </summary>
        public static void Fresh(this ListViewItem lvi)
        {
            PkElm elm = lvi.Tag as PkElm; if (elm == null) return;
            ListView lv = (ListView)lvi.ListView;

            lvi.SubItems.Clear();

            string txt;
            for (int i = 0; i < lv.Columns.Count; i++)
            {
                string key = lv.Columns[i].Name;
                // The column's `Name` is the attribute key; an unnamed column falls back to its
                // header text.
                if (string.IsNullOrEmpty(key)) key = lv.Columns[i].Text;
                txt = lv.GetTextCore(elm, key);
                if (i == 0)
                {
                    lvi.SubItems[0].Text = txt;
                }
                else if (key.IsBool())
                {
                    // Boolean keys display "是" or "否" instead of the raw value.
                    lvi.SubItems.Add(txt.ToBool() ? "是" : "否");
                }
                else
                {
                    lvi.SubItems.Add(txt);
                }
            }
            
            // Optional per-list hooks: each runs only if registered under that exact key.
            if (lv.RegFuncs.ContainsKey("ImageKey")) lvi.ImageKey = lv.RegFuncs["ImageKey"](elm);
            if (lv.RegFuncs.ContainsKey("ToolTipText")) lvi.ToolTipText = lv.RegFuncs["ToolTipText"](elm);
            if (lv.RegFuncs.ContainsKey("Color"))
            {
                var ssClr = lv.RegFuncs["Color"](elm);
                if (ssClr != null)
                {
                    Color clr;
                    // An integer is taken as a packed ARGB value, for example -65536 gives opaque
                    // red; any other text is looked up as a color name.
                    if (Int32.TryParse(ssClr, out int ifClr))
                        clr = Color.FromArgb(ifClr);
                    else
                        clr = Color.FromName(ssClr);
                    lvi.ForeColor = clr;
                }
            }
        }
    }
}
