/*
 * Label subclasses: one allows a transparent BackColor, the other defaults to auto-size with
 * middle-left aligned text. The DefaultValue attributes match the constructor's values.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BelsaVo.Wf;

/// <summary>透明的Label</summary>
public class GsTransparentLabel : Label
{
    public GsTransparentLabel()
        : base()
    {
        SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        UpdateStyles();
    }
}
public class Label : System.Windows.Forms.Label
{
    [DefaultValue(ContentAlignment.MiddleLeft)]
    public override ContentAlignment TextAlign { get => base.TextAlign; set => base.TextAlign = value; }
    [DefaultValue(true)]
    public override bool AutoSize { get => base.AutoSize; set => base.AutoSize = value; }

    public Label()
    {
        TextAlign = ContentAlignment.MiddleLeft;
        AutoSize = true;
    }
}
