/*
 * Adds to the text box a cue-banner placeholder, plus an integer-only box, a read-only box and a
 * date editor. IntTextBox and DateTimeEditor both check input in OnValidating and cancel on a bad
 * value, which keeps focus in the box. DateTimeEditor accepts any of its listed formats or a
 * general parse, and shows the result in the chosen Format.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using BelsaVo;
namespace BelsaVo.Wf
{
    /// <summary>
    /// 控件统一TextBox覆盖
    /// </summary>
     public  class TextBox : System.Windows.Forms.TextBox
    {
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
     
        static extern int SendMessage(IntPtr hWnd, int msg, int wParam, [MarshalAs(UnmanagedType.LPWStr)]string lParam);
        const int EM_SETCUEBANNER = 0x1501;

        string placeholder ="";
  
        /// <summary>
        /// The setter sends EM_SETCUEBANNER to the handle, creating it if needed. A null value
        /// becomes "".
        /// </summary>
        [DefaultValue("")]
        public string Placeholder { get =>placeholder; set {  SendMessage(Handle, EM_SETCUEBANNER, 0, placeholder = value ?? ""); }  }
    }
    /// <summary>
    /// IntTextBox
    /// </summary>
    [ToolboxItem(false)]
    public class IntTextBox : TextBox
    {
        /// <summary>
        /// Initializes a new instance of the IntTextBox class.
        /// </summary>
        public IntTextBox()
        {
            ImeMode = ImeMode.Disable;
            Width = 48;
            AcceptsReturn = false;
        }
        /// <summary>
        /// OnValidating
        /// </summary>
        /// <param name="e">CancelEventArgs</param>
        protected override void OnValidating(CancelEventArgs e)
        {
            int a;
            // Empty text is allowed. Any other text must parse as an int, or a message is shown
            // and validation is cancelled.
            if (Text != "" && !int.TryParse(Text, out a))
            {
                Gbl.Show("输入数字时的格式有误");
                e.Cancel = true;
            }
            else
                base.OnValidating(e);
        }
    }
    /// <summary>
    /// 只读textbox
    /// </summary>
    public class ReadableTextBox : System.Windows.Forms.TextBox, ILayout
    {
        /// <summary>
        /// Initializes a new instance of the ReadableTextBox class.
        /// </summary>
        public ReadableTextBox()
        {
            ReadOnly = true;
            BackColor = System.Drawing.Color.WhiteSmoke;
            BorderStyle = BorderStyle.FixedSingle;
        }
    }
    /// <summary>
    /// 日期输入框
    /// </summary>
    public class DateTimeEditor : System.Windows.Forms.TextBox
    {
        private string format  = "yyyy-MM-dd HH:mm:ss";

        public string Format
        {
            get { return format; }
            set
            {
                // Format must be one of the entries in formats, or an exception is thrown.
                if (!formats.Contains(value)) throw Gbl.Exception("格式不可识别！");
                format = value;
            }
        }

        private string[] formats = {"yyyy-MM-dd","yyyyMMdd","yyMMdd","yy-MM-dd","MMdd","MM-dd", "yyyy-MM-dd HH:mm:ss","yyyy-MM-dd HH:mm" };
        /// <summary>
        /// Initializes a new instance of the DateTimeEditor class.
        /// </summary>
        public DateTimeEditor()
        {
            ImeMode = ImeMode.Disable;
            AcceptsReturn = false;
        }
        /// <summary>
        /// Gets the 值
        /// </summary>
        public DateTime Value
        {
            // Empty or unparsable text gives DateTime.MinValue. Setting MinValue clears the text.
            get
            {
                DateTime val;
                if (TryParse(Text, out val))
                    return val;
                return DateTime.MinValue;
            }
            set
            {
                Text = value == DateTime.MinValue ? null : value.ToString(Format);
            }
        }
        /// <summary>
        /// OnValidating
        /// </summary>
        /// <param name="e">CancelEventArgs</param>
        protected override void OnValidating(CancelEventArgs e)
        {
            // The base handlers run before the check, so a cancel here comes after theirs.
            base.OnValidating(e);
            DateTime val;
            if (!TryParse(Text, out val))
            {
                Gbl.Show("输入日期时的格式有误,请按照" + Format + "格式输入!");
                e.Cancel = true;
            }
            else
                Text = val.ToString(Format);
        }

        /// <summary>
        /// Empty or null text counts as success with MinValue. Otherwise the listed formats are
        /// tried exactly in the current culture, then a general parse.
        /// </summary>
        bool TryParse(string txt, out DateTime val)
        {
            if (string.IsNullOrEmpty(txt))
            {
                val = DateTime.MinValue;
                return true;
            }         
            if (DateTime.TryParseExact(txt, formats, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out val)) return true;
            if (DateTime.TryParse(txt,out val)) return true;
            return false;
        }
    }
}
