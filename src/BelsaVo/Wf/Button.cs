/*
 * Defines the project's WinForms button-like controls and small subclasses of standard controls.
 * SettingButton and HelpButton paint their own glyphs. HelpButton keeps its caption hidden and
 * uses it as a tooltip and click popup. InputBox pairs a read-only TextBox with a SettingButton:
 * it forwards their events, writes user edits back through a binding, and builds a context menu
 * whose choices go to registered actions before the text is re-read. FlatButton, ImageButton,
 * DateTimePicker and ComboBox adjust look, checked imagery, hour rollover and selection
 * respectively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace BelsaVo.Wf;

public class Button : System.Windows.Forms.Button
{
    public Button() { }
}
public class SettingButton : System.Windows.Forms.Button
{
    public SettingButton()
    {
        Size = new Size(25, 25);
    }

    /// <summary>
    /// With no caption, draws three short vertical strokes. With Width 25 and Height 25: dis is
    /// 6.25, top is 12.5 and size is 3.125, so strokes sit at x 6.25, 12.5 and 18.75 and run from y
    /// 12.5 to 15.625. A "+" caption instead draws a cross spanning the middle half of each axis,
    /// with pen width Width/10.
    /// </summary>
    protected override void OnPaint(PaintEventArgs ea)
    {
        base.OnPaint(ea);
        if (Text == "")
        {
            var dis = Width / 4f;
            var top = Height / 2f;
            var size = dis / 2;
            Pen p = new Pen(Color.Black, size.Round());//创建一个画笔
            float x = dis;
            for (int i = 0; i < 3; i++)
            {
                ea.Graphics.DrawLine(p, x, top, x, top + size);//绘制直线
                x += dis;
            }
        }
        else if (Text == "+")
        {
            Pen p2 = new Pen(Color.Black, (Width / 10f).Round());//创建一个画笔
            ea.Graphics.DrawLine(p2, Width / 4f, Height / 2f, Width * 3 / 4f, Height / 2f);//绘制直线
            ea.Graphics.DrawLine(p2, Width / 2f, Height / 4f, Width / 2f, Height * 3 / 4f);//绘制直线
        }
    }
}
public class HelpButton : System.Windows.Forms.Button
{
    public HelpButton()
    {
        Size = new Size(21, 23);
    }
    /// <summary>
    /// The getter always returns "", so the base painting never shows the caption; the real text
    /// lives in base.Text and serves only as tooltip and click popup.
    /// </summary>
    public override string Text
    {
        get => "";
        set
        {
            base.Text = value;

            // Before the control is created, the tooltip is deferred to HandleCreated because the
            // page lookup needs a live control.
            if (Gbl.RunTime)
            {
                if (Created)
                {
                    ControlEx.GetPage(this).SetToolTip(this, base.Text);
                }
                else
                {
                    HandleCreated += (s, e) => ControlEx.GetPage(this).SetToolTip(this, base.Text);
                }
            }
        }
    }
    /// <summary>
    /// Covers text that was assigned before creation, so the tooltip still appears once the control
    /// exists.
    /// </summary>
    protected override void OnCreateControl()
    {
        base.OnCreateControl();
        if (Gbl.RunTime && base.Text != "")
            ControlEx.GetPage(this).SetToolTip(this, base.Text);
    }

    protected override void OnPaint(PaintEventArgs ea)
    {
        base.OnPaint(ea);
        ea.Graphics.DrawString("?", Font, Brushes.DarkGreen, Width / 2f, Height / 2f, Gbl.CenterStringFormat);
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        if (base.Text != "") Gbl.Show(base.Text);
    }
}
/// <summary>
/// Click and TextChanged are rerouted to the inner button and text box, so subscribers never
/// receive the UserControl's own events.
/// </summary>
[DefaultEvent("Click")]
public class InputBox : UserControl, ILayout, ICreateBinding
{
    public TextBox Tb;
    public SettingButton Btn;

    /// <summary>
    /// Size is set last, which triggers OnSizeChanged. With 200x25 and an empty button caption, Btn
    /// becomes 25x25 at Left 175 and Tb becomes 173 wide, replacing the 23x23 set here.
    /// </summary>
    public InputBox()
    {
        Tb = new TextBox() { Top = 1, Parent = this };
        Btn = new SettingButton() { AutoSize = false, Size = new Size(23, 23), Parent = this };

        Tb.Anchor |= AnchorStyles.Right;
        Tb.ReadOnly = true;
        Tb.Width = Width - Btn.Width - 2;
        Btn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        Btn.Left = Width - Btn.Width;
        Size = new Size(200, 25);
    }
    #region 文本
    public event EventHandler Click
    {
        add => Btn.Click += value;
        remove => Btn.Click -= value;
    }
    public event EventHandler TextChanged
    {
        add => Tb.TextChanged += value;
        remove => Tb.TextChanged -= value;
    }
    public bool ReadOnly { get => Tb.ReadOnly; set => Tb.ReadOnly = value; }
    public override string Text { get => Tb.Text; set => Tb.Text = value; }
    public string? TextOrNull() => ControlEx.TextOrNull(Tb);
    #endregion
    #region ICreateBinding
    /// <summary>
    /// Writes text back to the bound element only when Tb.Modified is true, i.e. after user typing;
    /// WinForms clears Modified on programmatic Text assignment, so ReadData refreshes do not loop
    /// back.
    /// </summary>
    protected class _Binding : Binding
    {
        private InputBox Ib => (InputBox)Ctrl;
        public _Binding(InputBox ib, string name) : base(name, ib)
        {
        }
        protected override void BindEvent()
        {
            Ib.Tb.TextChanged += OnTextChanged;
        }
        public override void UnbindEvent()
        {
            Ib.Tb.TextChanged -= OnTextChanged;
        }
        void OnTextChanged(object? sender, EventArgs e)
        {
            if (Ib.Tb.Modified)
            {
                var txt = Ib.Tb.TextOrNull();
                // OnModifying is called before the attribute is written.
                OnModifying();
                Elm.SetAttr(Key, txt);
            }
        }
    }
    protected _Binding Binding;
    public string BindingKey => Binding.Key;
    public virtual IBinding CreateBinding(string name)
    {
        return Binding = new _Binding(this, name);
    }
    #endregion
    #region 功能
    /// <summary>按钮文本</summary>
    public string ButtonText
    {
        get => Btn.Text;
        // Re-runs the layout so the button is resized to fit the new caption.
        set
        {
            Btn.Text = value;
            OnSizeChanged(EventArgs.Empty);
        }
    }
    /// <summary>绑定的文本框</summary>
    public SbElm Sb => (Tag as PkElm)?.ByPath("Sb").Clone替换<SbElm>(ControlEx.GetPage(this));
    /// <summary>ContextMenuStrip的操作 - Elm参数可以为null，表示不选择</summary>
    public Action<PkElm> CmsAction
    {
        // Registers a single action for both paths: choosing an item passes that element, and
        // clearing passes null.
        set
        {
            CmsAction选择 = value;
            CmsAction清除 = () => value(null);
        }
    }
    public Action<PkElm> CmsAction选择 { private get; set; }
    /// <summary>清除操作</summary>
    public Action CmsAction清除 { private get; set; }
    /// <summary>
    /// Requires a select action; otherwise throws. After every choice or clear, Binding.ReadData
    /// refreshes the text box.
    /// </summary>
    public void ShowCms(IEnumerable<PkElm> list)
    {
        if (CmsAction选择 == null)
            throw Gbl.Exception("必须使用CmsActionXX先注册处理数据的方式");

        ContextMenuStrip cms = new();
        Action<PkElm> select = pk =>
        {
            CmsAction选择(pk);
            Binding?.ReadData();
        };

        // Above 26 entries, items are grouped into submenus of n: 8 up to 56, 10 up to 100, and
        // the integer square root beyond that, e.g. 400 items give n 20. A group opens when Index
        // % n is 0 and is titled with PinYinCodeManager.IndexCode of the first character of its
        // first name.
        if (list.Count() > 26)
        {
            int n = list.Count() > 100 ? (int)Math.Sqrt((double)list.Count()) : list.Count() > 56 ? 10 : 8;
            System.Windows.Forms.ToolStripMenuItem menu = null;
            list.ForEach(ee =>
            {
                var name = ee.名称或姓名;
                if (ee.Index % n == 0)
                    menu = cms.AddMenu(string.Format("{0}", PinYinCodeManager.IndexCode(name[0])));
                menu.AddClick(name, () => select(ee));
                // On the last item of a group (or of the list), " - " plus that item's index code
                // is appended, so a title reads as a range.
                if (ee.NextSibling == null || (ee.Index + 1) % n == 0)
                    menu.Text += string.Format(" - {0}", PinYinCodeManager.IndexCode(name[0]));
            });
        }
        else
        {
            list.ForEach(ee => cms.AddClick(ee.名称或姓名, () => select(ee)));
        }
        // The clear entry appears only when the box currently has text and a clear action exists.
        if (TextOrNull() != null && CmsAction清除 != null)
        {
            cms.AddSeperator();
            cms.AddClick("清除", () =>
            {
                CmsAction清除();
                Binding?.ReadData();
            });
        }
        cms.Show(Control.MousePosition);
    }
    /// <summary>
    /// With no caption the button is a square of the control's Height; otherwise it takes its
    /// preferred width plus its left margin. The text box fills the rest, leaving a 2-pixel gap.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        if (ButtonText == "")
        {
            Btn.Size = new Size(Height, Height);
        }
        else
        {
            Btn.Size = new Size(Btn.PreferredSize.Width + Btn.Margin.Left, Height);
        }
        Btn.Left = Width - Btn.Width;
        Tb.Width = Width - Btn.Width - 2;
    }
    #endregion
}
public class FlatButton : Button, INoEnlarge
{
    public FlatButton()
    {
        FlatAppearance.BorderSize = 0;
        FlatAppearance.MouseDownBackColor = Color.Transparent;
        FlatAppearance.MouseOverBackColor = Color.Transparent;
        FlatStyle = FlatStyle.Flat;
        FlatAppearance.BorderColor = Color.FromArgb(0, 255, 255, 255);
        BackgroundImageLayout = ImageLayout.Zoom;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        EnabledChanged += FlatButton_EnabledChanged;
    }

    Bitmap disableImag = null;
    Bitmap orgImage = null;

    /// <summary>
    /// Only the first Bitmap assigned at run time is cached, along with a gray copy from
    /// BmpHelper.Gray; EnabledChanged swaps between that pair.
    /// </summary>
    public override Image BackgroundImage
    {
        get => base.BackgroundImage;
        set
        {
            base.BackgroundImage = value;
            if (Gbl.RunTime && value is Bitmap && orgImage == null)
            {
                orgImage = value as Bitmap;
                disableImag = BmpHelper.Gray(orgImage);
            }
        }
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        Cursor = Cursors.Hand;
    }
    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        Cursor = Cursors.Default;
    }

    private void FlatButton_EnabledChanged(object? sender, EventArgs e)
    {
        base.BackgroundImage = Enabled ? orgImage : disableImag;
    }

    protected override bool ShowFocusCues => false;
}

/// <summary>ImageButton,用于显示一个图片按钮</summary>
public class ImageButton : Button
{
    /// <summary>按钮的图片</summary>
    public new Image Image
    {
        get => base.Image;
        set => base.Image = ImgNormal = value;
    }
    /// <summary>按钮状态</summary>
    public bool Checked
    {
        get => chk;
        // Ignores repeated values and changes while disabled. The assignment inside the if both
        // stores the state and branches on it. The checked image is built once from ImgNormal,
        // which must be a Bitmap, and is then reused.
        set
        {
            if (chk == value) return;
            if (!Enabled) return;
            if (chk = value)
            {
                if (ImgChecked == null) ImgChecked = BmpHelper.Checked32((Bitmap)ImgNormal);
                base.Image = ImgChecked;
            }
            else
            {
                base.Image = ImgNormal;
            }
            Invalidate();
        }
    }
    private bool chk;
    private Image? ImgNormal, ImgChecked;
}

/// <summary>
/// For custom formats containing "ddd", an hour rolling from 0 to 23 moves the date back a day, and
/// 23 to 0 moves it forward. For example, 00:xx on the 10th spun down to 23 becomes 23:xx on the
/// 9th.
/// </summary>
public class DateTimePicker : System.Windows.Forms.DateTimePicker
{
    private DateTime LastValue;
    private bool InternalSetting = false;
    public DateTimePicker() : base()
    {
        this.ImeMode = ImeMode.Disable;
        LastValue = Value;
    }
    protected override void OnValueChanged(EventArgs eventargs)
    {
        base.OnValueChanged(eventargs);
        if (Format == DateTimePickerFormat.Custom && CustomFormat?.Contains("ddd") == true && !InternalSetting)
        {
            // Setting Value re-enters OnValueChanged; this flag stops the nested call from
            // adjusting again. LastValue is tracked only in this branch.
            InternalSetting = true;
            if (LastValue.Hour == 0 && Value.Hour == 23)
            {
                Value = Value.AddDays(-1);
            }
            else if (LastValue.Hour == 23 && Value.Hour == 0)
            {
                Value = Value.AddDays(1);
            }
            InternalSetting = false;
            LastValue = Value;
        }
    }
}
public class CheckBox : System.Windows.Forms.CheckBox
{
}
public class RadioButton : System.Windows.Forms.RadioButton
{
    public RadioButton() : base()
    {
        this.AutoSize = true;
    }
}
public class ComboBox : System.Windows.Forms.ComboBox
{
    public PkElm? SelectedPk { get => SelectedItem as PkElm; set => SelectedItem = value; }
    public void BindElms(IEnumerable<PkElm> items)
    {
        Items.AddRange(items.ToArray());
        // The bound items must expose a ComboBoxDisplayText member for display.
        DisplayMember = "ComboBoxDisplayText";
    }
    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        try
        {
            // Clears any highlighted text when visibility changes; any exception from this is
            // ignored.
            SelectionLength = 0;
        }
        catch { }
    }
}
