/*
 * Defines the element types a loaded vector document is built from, and draws them with GDI+: a
 * root that fits its view box into the bound control, groups that clip and draw their visible
 * children, bitmaps, buttons, text and animated characters. Drawing runs top-down. Each Draw saves
 * the shared Gr state when it needs a transform, applies translation and scale, draws its visible
 * children or its own content, then restores that state. Most properties read and write element
 * attributes rather than fields, so geometry, state and styling live in the document itself.
 * Button and animation elements attach helper objects that are later looked up through
 * Managements.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace BelsaVo.Svg
{
    /// <summary>
    /// A Type attribute overrides the element name; when the attribute is absent or empty,
    /// GetAttribute returns "" and the name is used.
    /// </summary>
    public static class XmlElementEx
    {
        public static string TypeOrName(this XmlElement xe)
        {
            string s = xe.GetAttribute("Type");
            return s == "" ? xe.Name : s;
        }
    }

    /// <summary>
    /// Maps the document's view box onto the bound control. Width and Height give the displayed
    /// size, X and Y centre it, and ScaleX and ScaleY convert view box units to pixels;
    /// PushTransform applies all of these before the children draw.
    /// </summary>
    public class RootElm : JvgElm
    {
        public PreserveAspectRatioType PreserveAspectRatio
        {
            get { return Enum<PreserveAspectRatioType>("preserveAspectRatio"); }
            set { SetAttr("preserveAspectRatio", value == default(PreserveAspectRatioType) ? null : value.ToString()); }
        }
        
        public RectangleF ViewBox { get { return Parser.ToRectF(Attr("viewBox")); } }

        public float Width
        {
            get
            {
                // -1 is passed to Float as the fallback. Any other value is an explicit width, and
                // it wins over every derived size.
                float w = Float("width", -1);
                if (w != -1) return w;
                // Without a bound control the view box width is used as is, so ScaleX works out to
                // 1.
                if (Doc.BindingControl == null) return ViewBox.Width;
                switch (PreserveAspectRatio)
                {
                    case PreserveAspectRatioType.none:
                        return Doc.BindingControl.ClientSize.Width;
                    default:
                        {
                            // Uniform fit applies the smaller of the two axis ratios. An 800x600
                            // view box in a 1000x900 client gives min(1.25, 1.5) = 1.25, so the
                            // width is 1000.
                            return ViewBox.Width * Math.Min(Doc.BindingControl.ClientSize.Width / ViewBox.Width, Doc.BindingControl.ClientSize.Height / ViewBox.Height);
                        }
                }

            }
            set { SetAttr("width", value.ToString()); }
        }

        public float Height
        {
            get
            {
                float h = Float("height", -1);
                if (h != -1) return h;
                if (Doc.BindingControl == null) return ViewBox.Height;
                switch (PreserveAspectRatio)
                {
                    case PreserveAspectRatioType.none:
                        return Doc.BindingControl.ClientSize.Height;
                    default:
                        // This is the same fit as Width: the 800x600 view box in a 1000x900 client
                        // gets a height of 600 * 1.25 = 750.
                        return ViewBox.Height * Math.Min(Doc.BindingControl.ClientSize.Width / ViewBox.Width, Doc.BindingControl.ClientSize.Height / ViewBox.Height);
                }
            }
            set { SetAttr("height", value.ToString()); }
        }

        public override SizeF Size
        {
            get
            {
                // For the svg root, Size is the unscaled view box, not the on-screen size.
                if (NodeName == "svg")
                    return ViewBox.Size;
                return base.Size;
            }
        }

        public override float X
        {
            get
            {
                // X is half the client width that Width leaves unused, so a 1000 wide client with
                // Width 800 gives 100. It applies only with the enum's default aspect mode and a
                // bound control; otherwise it is 0.
                if (PreserveAspectRatio == default(PreserveAspectRatioType) && Doc.BindingControl != null)
                    return (Doc.BindingControl.ClientSize.Width - Width) / 2;
                return 0;
            }
            // Position is derived from the control, so assigning it is rejected.
            set { throw Gbl.Exception(); }
        }

        public override float Y
        {
            get
            {
                // Y is half the unused client height, so a 900 high client with Height 750 gives
                // 75, leaving equal bands above and below.
                if (PreserveAspectRatio == default(PreserveAspectRatioType) && Doc.BindingControl != null)
                    return (Doc.BindingControl.ClientSize.Height - Height) / 2;
                return 0;
            }
            set { throw Gbl.Exception(); }
        }

        public override PointF V2 { get { return new PointF(X, Y); } set { throw Gbl.Exception(); } }

        /// <summary>
        /// Scale reports only the horizontal factor. Every scale setter throws, because the factors
        /// are derived.
        /// </summary>
        public override float Scale { get { return ScaleX; } set { throw Gbl.Exception(); } }
        public override float ScaleX
        {
            get
            {
                RectangleF viewBox = ViewBox;
                if (PreserveAspectRatio == PreserveAspectRatioType.none)
                    return Width / viewBox.Width;
                // Otherwise both axes share the smaller ratio, for example 1000 / 800 = 1.25,
                // which keeps the view box proportions.
                return Math.Min(Width / viewBox.Width, Height / viewBox.Height);

            }
            set { throw Gbl.Exception(); }
        }
        public override float ScaleY
        {
            get
            {
                RectangleF viewBox = ViewBox;
                if (PreserveAspectRatio == PreserveAspectRatioType.none)
                    return Height / ViewBox.Height;
                return Math.Min(Width / viewBox.Width, Height / viewBox.Height);
            }
            set { throw Gbl.Exception(); }
        }

        public override void Draw()
        {
            if (IsDisposed) return;
            // PushTransform returns null when no transform was needed, and only a saved state is
            // restored, so Gr ends as it was found either way.
            GraphicsState gstate = PushTransform();
            foreach (var item in VisibleItems) item.Draw();
            if (gstate != null) Gr.Restore(gstate);
        }

        GraphicsState PushTransform()
        {
            GraphicsState gstate = null;

            RectangleF viewBox = ViewBox;
            float w = Width;
            float h = Height;

            // Gr.Save runs at most once. The scale step reuses the state saved for translation, so
            // a single Restore undoes both.
            if (X != 0 || Y != 0)
            {
                gstate = Gr.Save();
                Gr.TranslateTransform(X, Y);
            }
            // A factor of 0 is skipped like 1, so a zero ratio does not collapse the drawing to
            // nothing.
            if ((ScaleX != 1 && ScaleX != 0) || (ScaleY != 1 && ScaleY != 0))
            {
                if (gstate == null) gstate = Gr.Save();
                Gr.ScaleTransform(ScaleX, ScaleY);

            }
            return gstate;
        }

        public override void OnLayout(int delta)
        {
            // Only a root with an Anchor attribute lays itself out, using its derived Width. The
            // children get the same delta either way.
            string ab_anchor = Attr("Anchor");
            if (ab_anchor != null) OnLayoutCore(delta, Width, ab_anchor);
            foreach (var item in this)
                item.OnLayout(delta);
        }

    }

    /// <summary>
    /// A group that draws its visible children inside its own transform, clipped to its Size.
    /// </summary>
    public class GElm : JvgElm, ITransform
    {
        public override void Draw()
        {
            var gstate = TransformHelper.Push(this);
            // The clip is set after the transform, so the rectangle is in the group's local units.
            // Intersect keeps any clip already set by enclosing groups.
            Gr.SetClip(new RectangleF(0, 0, Size.Width, Size.Height), CombineMode.Intersect);

            // When DrawDisplayManagement returns true, it has drawn the group itself and the
            // children are skipped.
            if (!DrawDisplayManagement())
            {
                foreach (var item in VisibleItems)
                    item.Draw();
            }

            if (gstate != null)
                Gr.Restore(gstate);
        }
    }

    /// <summary>
    /// Shows one child at a time, selected by Id; Status names the visible child.
    /// </summary>
    public class StateElm : GElm
    {
        public string Status
        {
            get { return VisibleItem.Id; }
            // Nothing changes when there is no visible item yet or when the Id already matches.
            // Otherwise the child whose Id equals value becomes the visible one.
            set { if (VisibleItem == null || Status == value) return; SetVisibleItem(e => e.Id == value); }
        }

    }

    /// <summary>
    /// Draws a bitmap loaded from Href at x and y, scaled so the bitmap's pixel size fits width and
    /// height. Scale and rotation go through the Graphics transform instead of resizing the bitmap.
    /// </summary>
    public class ImageElm : JvgElm
    {
        Bitmap bmp;

        public override float X
        {
            get { return Float("x"); }
            set { SetAttr("x", value.ToString()); }
        }

        public override float Y
        {
            get { return Float("y"); }
            set { SetAttr("y", value.ToString()); }
        }

        public override PointF V2
        {
            get { return new PointF(X, Y); }
            set { SetAttr("x", value.X.ToString()); SetAttr("y", value.Y.ToString()); }
        }

        public float Width
        {
            get { return Float("width"); }
            set { SetAttr("width", value.ToString()); }
        }
        public float Height
        {
            get { return Float("height"); }
            set { SetAttr("height", value.ToString()); }
        }

        public override string ScaleCenter
        {
            get { return base.ScaleCenter; }
            set
            {
                // The origin is read before the attribute changes, so the adjustment calls receive
                // the point from before the change.
                var sx = OrgX;
                var sy = OrgY;
                SetAttr("ScaleCenter", value);
                根据缩放原点调整位置X(sx);
                根据缩放原点调整位置Y(sy);
            }
        }
        public override float Scale
        {
            get { return ScaleX; }
            set
            {
                var sx = OrgX;
                var sy = OrgY;
                // Scale is stored through width and height relative to Size. For example, a Size
                // of 200x100 with value 0.5 stores width 100 and height 50.
                Width = Size.Width * value;
                Height = Size.Height * value;
                根据缩放原点调整位置X(sx);
                根据缩放原点调整位置Y(sy);
            }
        }
        public override float ScaleX
        {
            get
            {
                // Without a bitmap there is nothing to scale, so 1 is reported.
                if (Bmp == null) return 1;
                // With Is未装载 set, the plain axis ratio is used whatever the aspect mode.
                if (Bool("Is未装载")) return Width / Bmp.Width;
                switch (PreserveAspectRatio)
                {
                    case PreserveAspectRatioType.none:
                        return Width / Bmp.Width;
                    default:
                        // Uniform mode uses the smaller ratio on both axes. A 400x200 bitmap with
                        // width 200 and height 50 gives min(0.5, 0.25) = 0.25.
                        return Math.Min(Width / Bmp.Width, Height / Bmp.Height);
                }
            }
            set
            {
                var sx = OrgX;
                // Only width changes here, so only the horizontal position is adjusted.
                Width = Size.Width * value;
                根据缩放原点调整位置X(sx);
            }
        }
        public override float ScaleY
        {
            get
            {
                if (Bmp == null) return 1;
                if (Bool("Is未装载")) return Height / Bmp.Height;
                switch (PreserveAspectRatio)
                {
                    case PreserveAspectRatioType.none:
                        return Height / Bmp.Height;
                    default:
                        return Math.Min(Width / Bmp.Width, Height / Bmp.Height);
                }
            }
            set
            {
                var sy = OrgY;
                Height = Size.Height * value;
                根据缩放原点调整位置Y(sy);
            }
        }

        public PreserveAspectRatioType PreserveAspectRatio
        {
            get { return Enum<PreserveAspectRatioType>("preserveAspectRatio"); }
            set { SetAttr("preserveAspectRatio", value == default(PreserveAspectRatioType) ? null : value.ToString()); }
        }

        public Bitmap Bmp
        {
            get
            {
                // The bitmap is loaded once from Href through Page.ReadBitmap and cached in bmp.
                // The setter replaces the cache directly.
                if (bmp != null) return bmp;
                Res8 rk = Href;
                if (rk == null) return null;
                return bmp = Page.ReadBitmap(rk);
            }
            set { bmp = value; }
        }

        public string Href
        {
            // An empty Href becomes null, so Bmp treats it as missing.
            get { string v = Attr("Href"); return v == "" ? null : v; }
        }

        public override string Rotate
        {
            get { return Attr("Rotate"); }
            set
            {
                string s = value;
                if (s != null)
                {
                    // A value of the form angle,origin has its origin resolved by GetOrigin into
                    // numeric coordinates, and is stored as angle,x,y.
                    int x = s.IndexOf(",");
                    if (x >= 0)
                    {
                        var pt = GetOrigin(s.Substring(x + 1));
                        s = s.Substring(0, x) + "," + pt.X + "," + pt.Y;
                    }
                }
                if (s != null && Rotate != null)
                {
                    string[] ss1 = Rotate.Split(',');
                    string[] ss2 = s.Split(',');
                    // An angle-only value keeps the stored rotation point: a stored 30,10,20 with
                    // the new value 45 becomes 45,10,20. A null value clears the attribute.
                    if (ss1.Length != 1 && ss2.Length == 1)
                    { SetAttr("Rotate", ss2[0] + "," + ss1[1] + "," + ss1[2]); return; }
                }
                SetAttr("Rotate", s);
            }
        }

        public RectangleF BmpBounds
        {
            // This reads Bmp, so it needs a loaded bitmap.
            get { return new RectangleF(0, 0, Bmp.Width, Bmp.Height); }
        }

        public override void Draw()
        {
            // With no bitmap, a placeholder is drawn instead.
            if (Bmp == null)
            {
                DrawEmptyImg();
                return;
            }
            float x = X;
            float y = Y;
            float scaleX = ScaleX;
            float scaleY = ScaleY;
            string mRotating = Rotate;

            // Fast path: with no offset, unit scale and no rotation, the bitmap is drawn without
            // touching the Graphics state.
            if (x == 0 && y == 0 && scaleX == 1 && scaleY == 1 && mRotating == null)
            {
                DrawImgCore();
                return;
            }
            var gstate = Gr.Save();
            Gr.TranslateTransform(x, y);
            // Rotation is applied after translate and scale, so rotation points are given in
            // bitmap pixel coordinates.
            Gr.ScaleTransform(scaleX, scaleY);
            if (mRotating != null) DrawWithRotating(mRotating);
            DrawImgCore();
            if (gstate != null) Gr.Restore(gstate);
        }
        void DrawImgCore()
        {
            // DrawDisplayManagement can take over the drawing; when it does, the bitmap itself is
            // not drawn.
            if (DrawDisplayManagement())
                return;
            // The destination is the bitmap's own pixel rectangle, because position and size come
            // from the current transform.
            var rc = new Rectangle(0, 0, Bmp.Width, Bmp.Height);
            float gAlpha = GetTotalOpacity();
            if (gAlpha != 1)
            {
                // The matrix leaves the colour channels alone and multiplies alpha by gAlpha, so
                // 0.5 draws each pixel at half its own opacity.
                ColorMatrix matrix = new ColorMatrix(new float[][] {
                  new float[] {1, 0, 0, 0, 0},
                  new float[] {0, 1, 0, 0, 0},
                  new float[] {0, 0, 1, 0, 0},
                  new float[] {0, 0, 0, gAlpha, 0},
                  new float[] {0, 0, 0, 0, 1}});

                ImageAttributes atts = new ImageAttributes();
                atts.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                Gr.DrawImage(Bmp, rc, 0, 0, Bmp.Width, Bmp.Height, GraphicsUnit.Pixel, atts);
            }
            else
            {
                Gr.DrawImage(Bmp, rc, rc, GraphicsUnit.Pixel);
            }
        }
        void DrawWithRotating(string rotating)
        {
            var ss1 = rotating.Split(',');
            var angle = Parser.ToFloat(ss1[0], 0);
            // A bare angle rotates about the current origin, which is the element's top-left after
            // translation. The form angle,x,y rotates about that point instead. Parts that fail to
            // parse fall back to 0.
            if (ss1.Length == 1)
                Gr.RotateTransform(angle);
            else
            {
                var matrix = new Matrix();
                matrix.RotateAt(angle, new PointF(Parser.ToFloat(ss1[1], 0), Parser.ToFloat(ss1[2], 0)), MatrixOrder.Append);
                Gr.MultiplyTransform(matrix);
            }
        }
        void DrawEmptyImg()
        {
            // The placeholder needs a Size attribute; an empty size draws nothing.
            var size = Parser.ToSizeF(Attr("Size"));
            if (size.IsEmpty) return;
            // Position comes from the X or Y attribute when present, and otherwise from the
            // translation TransformHelper reports for this element.
            float tx = HasAttr("X") ? X : TransformHelper.TranslateX(this);
            float ty = HasAttr("Y") ? Y : TransformHelper.TranslateY(this);
            float w = size.Width;
            float h = size.Height;
            // A blue outline with a red cross marks where the image would go. The outline uses w -
            // 1 and h - 1 so it stays inside w by h pixels.
            Gr.DrawRectangle(Pens.Blue, tx, ty, w - 1, h - 1);
            Gr.DrawLine(Pens.Red, tx, ty, w + tx, h + ty);
            Gr.DrawLine(Pens.Red, tx, h + ty, w + tx, ty);
        }
    }

    /// <summary>
    /// An image button whose visual state lives in the IsChecked and BtnStatus attributes. The
    /// first state change attaches the effect named by Effect.
    /// </summary>
    public class ButtonElm : ImageElm, IButton, IClick, IMouseOn
    {

        /// <summary>
        /// 动作
        /// </summary>
        public string Effect { get { return Attr("Effect"); } }

        #region 状态属性

        /// <summary>
        /// 获取或设置是否选中。
        /// </summary>
        public bool IsChecked
        {
            get { return Bool("IsChecked"); }
            set
            {
                if (IsChecked == value) return;
                // Checked is stored as T, and unchecked removes the attribute. The attribute is
                // written before OnStateChanged runs.
                SetAttr("IsChecked", value ? "T" : null);
                OnStateChanged();
            }
        }

        /// <summary>
        /// 获取或设置状态。
        /// </summary>
        public BtnState BtnStatus
        {
            get { return Enum<BtnState>("BtnStatus"); }
            set
            {
                if (BtnStatus == value) return;
                // The default state removes the attribute. Any change creates the effect animator
                // if it is missing.
                SetAttr("BtnStatus", value == default(BtnState) ? null : value.ToString());
                OnStateChanged();
            }
        }

        #endregion

        /// <summary>
        /// SingleOrDefault returns null when no such effect is attached, and throws if more than
        /// one is.
        /// </summary>
        ButtonEffectBase EffectAnimator { get { return Managements.OfType<ButtonEffectBase>().SingleOrDefault(); } }

        void OnStateChanged()
        {
            // The new effect object is not stored here. EffectAnimator finds it in Managements,
            // and a new one is created only while that lookup finds none. An Effect value outside
            // the listed cases is reported through Gbl.Break, and nothing is attached.
            if (EffectAnimator == null)
                switch (Effect)
                {
                    case null: new ButtonEffectDefault(this); break;
                    case "外发光": new ButtonEffect外发光(this, Color.White); break;
                    case "外发光蓝": new ButtonEffect外发光(this, Color.FromArgb(64, 64, 255)); break;
                    case "浮雕": new ButtonEffect浮雕(this); break;
                    case "光线": new ButtonEffect光线(this); break;
                    case "Tool": new ButtonEffectTool(this); break;
                    default: Gbl.Break("无法识别的 Effect 属性：" + Effect); break;
                }
        }

        public virtual void OnClick()
        {

        }

        public virtual void PlayClickEffect()
        {
            // Plays the shared click sound through Page.Snd.
            Page.Snd.Effect.Click();
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
        }

    }

    /// <summary>
    /// A group-based button that always uses ButtonEffectMultiFrame for its states.
    /// </summary>
    public class FrameButtonElm : GElm, IButton, IClick, IMouseOn
    {

        public BtnState BtnStatus
        {
            get { return Enum<BtnState>("BtnStatus"); }
            set
            {
                if (BtnStatus == value) return;
                // Unlike ButtonElm, the animator is ensured before the new BtnStatus is written.
                OnStateChanged();
                SetAttr("BtnStatus", value == default(BtnState) ? null : value.ToString());
            }
        }

        ButtonEffectMultiFrame EffectAnimator { get { return Managements.OfType<ButtonEffectMultiFrame>().SingleOrDefault(); } }

        void OnStateChanged()
        {
            if (EffectAnimator == null)
                new ButtonEffectMultiFrame(this);
        }

        public virtual void OnClick()
        {
        }

        public virtual void PlayClickEffect()
        {
            Page.Snd.Effect.Click();
        }

    }

    public class AnimatElm : GElm
    {
        public AnimationUsingKeyFrames Animator { get { return Managements.OfType<AnimationUsingKeyFrames>().SingleOrDefault(); } }

        /// <summary>
        /// Each instance ensures at construction that it has one keyframe animator.
        /// </summary>
        public AnimatElm() : base()
        {
            if (Animator == null)
                new AnimationUsingKeyFrames(this);
        }

    }

    /// <summary>
    /// Draws the Text attribute in one of the TextAlignType layouts. It uses DrawString directly,
    /// or, when stroke or OuterGlowWidth is present, builds a GraphicsPath that can be outlined.
    /// </summary>
    public class TextElm : JvgElm, ITransform
    {
        public TextAlignType AlignType { get { return Enum<TextAlignType>("SubType"); } }

        /// <summary>
        /// Without a Font attribute, the size defaults to 2em when Is自动缩小 holds for the align type
        /// and to 1em otherwise; Fonts.From resolves the string.
        /// </summary>
        public Font Font { get { var str = Attr("Font") ?? (AlignType.Is自动缩小() ? "2em" : "1em"); return Fonts.From(str); } }

        /// <summary>
        /// A missing fill gives black, and a missing stroke gives yellow.
        /// </summary>
        public Color Color { get { return Attr("fill") == null ? Color.Black : ParserColor(Attr("fill")); } }

        int OuterGlowWidth { get { return Int("OuterGlowWidth"); } }
        Color Stroke { get { return Attr("stroke") == null ? Color.Yellow : ParserColor(Attr("stroke")); } }


        Color ParserColor(string val)
        {
            // Hex colours are read as RGB with full alpha; anything else goes to Color.FromName.
            if (val.StartsWith("#"))
            {
                int red = 0;
                int green = 0;
                int blue = 0;
                val = val.Substring(1);
                // Three digits are each doubled: #f80 becomes ff, 88, 00, which is 255, 136, 0.
                if (val.Length == 3)
                {
                    string temp = val[0].ToString() + val[0].ToString();
                    string temp1 = val[1].ToString() + val[1].ToString();
                    string temp2 = val[2].ToString() + val[2].ToString();
                    red = Convert.ToInt32(temp, 16);
                    green = Convert.ToInt32(temp1, 16);
                    blue = Convert.ToInt32(temp2, 16);
                }
                else
                {
                    // Otherwise the first six digits are read in pairs: #336699 gives 51, 102,
                    // 153. Digits after the sixth are not read.
                    red = Convert.ToInt32(val.Substring(0, 2), 16);
                    green = Convert.ToInt32(val.Substring(2, 2), 16);
                    blue = Convert.ToInt32(val.Substring(4, 2), 16);
                }
                return Color.FromArgb(red, green, blue);
            }
            else
            {
                return Color.FromName(val);
            }
        }

        public virtual string Text
        {
            get { return Attr("Text"); }
            set { SetAttr("Text", value); }
        }

        public override void Draw()
        {
            // Null text draws nothing.
            if (Text == null) return;
            if (HasAttr("stroke") || HasAttr("OuterGlowWidth")) Draw_Effet();
            else Draw_Standard();
        }

        void Draw_Effet()
        {
            // A Scale other than 1 multiplies the font size, so a 20 pixel font at Scale 1.5
            // becomes 30 pixels.
            var font = Scale == 1 ? Font : new Font(Font.FontFamily, Font.Size * Scale, Font.Style, GraphicsUnit.Pixel);
            var opacity = GetTotalOpacity();
            // Opacity below 1 becomes the brush alpha, 255 * opacity rounded by Gbl.Round.
            var brush = opacity == 1 ? new SolidBrush(Color) : new SolidBrush(Color.FromArgb(Gbl.Round(255 * opacity), Color));
            var sf = new StringFormat();
            var rf = new RectangleF(V2, Size);
            var gp = new GraphicsPath();
            // The cases mirror Draw_Standard but build a path. An align type not listed leaves the
            // path empty, so nothing is drawn. Unlike Draw_Standard, the 中间 case here also sets
            // NoWrap.
            switch (AlignType)
            {
                // The point overload places the text at V2 with no layout rectangle, so width and
                // height do not affect it.
                case TextAlignType.左上: { gp.AddString(Text, font.FontFamily, (int)font.Style, font.Size, V2, sf); } break;
                case TextAlignType.左上自动换行: { gp.AddString(Text, font.FontFamily, (int)font.Style, font.Size, rf, sf); } break;
                case TextAlignType.左上自动缩小:
                    {
                        font = 缩小到宽度内(font);
                        gp.AddString(Text, font.FontFamily, (int)font.Style, font.Size, V2, sf);
                    }
                    break;
                case TextAlignType.左边: { sf.LineAlignment = StringAlignment.Center; sf.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip; gp.AddString(Text, font.FontFamily, (int)font.Style, font.Size, rf, sf); }
                    break;
                case TextAlignType.左边自动换行: { sf.LineAlignment = StringAlignment.Center; gp.AddString(Text, font.FontFamily, (int)font.Style, font.Size, rf, sf); } break;
                case TextAlignType.左边自动缩小:
                    {
                        sf.LineAlignment = StringAlignment.Center;
                        font = 缩小到宽度内(font);
                        gp.AddString(Text, font.FontFamily, (int)font.Style, font.Size, rf, sf);
                    }
                    break;
                case TextAlignType.中间:
                    { sf.Alignment = StringAlignment.Center; sf.LineAlignment = StringAlignment.Center; sf.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip; gp.AddString(Text, font.FontFamily, (int)font.Style, font.Size, rf, sf); }
                    break;
                case TextAlignType.中间自动截断:
                    { sf.Alignment = StringAlignment.Center; sf.LineAlignment = StringAlignment.Center; sf.FormatFlags |= StringFormatFlags.NoWrap; sf.Trimming = StringTrimming.EllipsisCharacter; gp.AddString(Text, font.FontFamily, (int)font.Style, font.Size, rf, sf); }
                    break;
                case TextAlignType.中间自动缩小:
                    {
                        sf.Alignment = StringAlignment.Center; sf.LineAlignment = StringAlignment.Center; sf.FormatFlags |= StringFormatFlags.NoWrap;
                        font = 缩小到宽度内(font);
                        gp.AddString(Text, font.FontFamily, (int)font.Style, font.Size, rf, sf);
                    }
                    break;
                case TextAlignType.右边: { sf.LineAlignment = StringAlignment.Center; sf.Alignment = StringAlignment.Far; sf.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip; gp.AddString(Text, font.FontFamily, (int)font.Style, font.Size, rf, sf); }
                    break;
            }

            if (HasAttr("stroke"))
            {
                // The outline is drawn first and the fill over it. The fill therefore covers the
                // inner half of the pen, and the outline shows only outside the glyphs.
                var stroke = opacity == 1 ? Stroke : Color.FromArgb(Gbl.Round(255 * opacity), Stroke);
                // stroke-width defaults to 1.5. Round joins keep sharp glyph corners from
                // producing miter spikes.
                var spen = new Pen(stroke, Float("stroke-width", 1.5f));
                spen.LineJoin = LineJoin.Round;
                Gr.DrawPath(spen, gp);
                Gr.FillPath(brush, gp);
                spen.Dispose();
            }
            else
            {
                // The glow is a stack of pens with widths 1 to OuterGlowWidth - 1, at alpha 25,
                // each channel offset from the fill colour by 25. OuterGlowWidth 4 draws widths 1,
                // 2 and 3, and 1 or less draws no glow. The overlapping layers make the glow
                // denser near the glyphs.
                for (int i = 1; i < OuterGlowWidth; i++)
                {
                    var spen = new Pen(Color.FromArgb(25, Math.Abs(Color.R - 25), Math.Abs(Color.G - 25), Math.Abs(Color.B - 25)), i);
                    spen.LineJoin = LineJoin.Round;
                    Gr.DrawPath(spen, gp);
                    spen.Dispose();
                }
                Gr.FillPath(brush, gp);
            }

            gp.Dispose();
            brush.Dispose();
            sf.Dispose();
        }



        /// <summary>逐步缩小字号直到文本宽度不超过元素宽度，中间字体随即释放</summary>
        Font 缩小到宽度内(Font font)
        {
            // The limit is the width in drawn units, Size.Width * ScaleX. The size drops by one
            // pixel per step and stops at 1. For example, a 20 pixel font whose text measures 150
            // against a width of 100 keeps shrinking until it fits or reaches 1. The starting font
            // is left for the caller.
            var start = font;
            while (font.Size > 1 && Gr.MeasureString(Text, font).Width > Size.Width * ScaleX) { var f = font; font = new Font(font.FontFamily, font.Size - 1, font.Style, GraphicsUnit.Pixel); if (f != start) f.Dispose(); }
            return font;
        }

        void Draw_Standard()
        {
            // The font and brush are set up as in Draw_Effet. Here the text is drawn at X and Y,
            // with Size as the layout box.
            var font = Scale == 1 ? Font : new Font(Font.FontFamily, Font.Size * Scale, Font.Style, GraphicsUnit.Pixel);
            var opacity = GetTotalOpacity();
            var brush = opacity == 1 ? new SolidBrush(Color) : new SolidBrush(Color.FromArgb(Gbl.Round(255 * opacity), Color));

            var sf = new StringFormat();
            switch (AlignType)
            {
                case TextAlignType.左上: { Gr.DrawString(Text, font, brush, new PointF(X, Y)); } break;
                case TextAlignType.左上自动换行: { Gr.DrawString(Text, font, brush, new RectangleF(X, Y, Size.Width, Size.Height)); } break;
                case TextAlignType.左上自动缩小:
                    {
                        font = 缩小到宽度内(font);
                        Gr.DrawString(Text, font, brush, new PointF(X, Y));
                    }
                    break;
                case TextAlignType.左边: { sf.LineAlignment = StringAlignment.Center; sf.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip; Gr.DrawString(Text, font, brush, new RectangleF(X, Y, Size.Width, Size.Height), sf); }
                    break;
                case TextAlignType.左边自动换行: { sf.LineAlignment = StringAlignment.Center; Gr.DrawString(Text, font, brush, new RectangleF(X, Y, Size.Width, Size.Height), sf); } break;
                case TextAlignType.左边自动缩小:
                    {
                        sf.LineAlignment = StringAlignment.Center;
                        font = 缩小到宽度内(font);
                        Gr.DrawString(Text, font, brush, new RectangleF(X, Y, Size.Width, Size.Height), sf);
                    }
                    break;
                // NoClip without NoWrap lets long text wrap inside the box and draw past its edges
                // instead of being cut.
                case TextAlignType.中间:
                    { sf.Alignment = StringAlignment.Center; sf.LineAlignment = StringAlignment.Center; sf.FormatFlags |= StringFormatFlags.NoClip; Gr.DrawString(Text, font, brush, new RectangleF(X, Y, Size.Width, Size.Height), sf); }
                    break;
                // EllipsisCharacter with NoWrap trims a line that is too wide for the box and ends
                // it with an ellipsis.
                case TextAlignType.中间自动截断:
                    { sf.Alignment = StringAlignment.Center; sf.LineAlignment = StringAlignment.Center; sf.FormatFlags |= StringFormatFlags.NoWrap; sf.Trimming = StringTrimming.EllipsisCharacter; Gr.DrawString(Text, font, brush, new RectangleF(X, Y, Size.Width, Size.Height), sf); }
                    break;
                case TextAlignType.中间自动缩小:
                    {
                        sf.Alignment = StringAlignment.Center; sf.LineAlignment = StringAlignment.Center; sf.FormatFlags |= StringFormatFlags.NoWrap;
                        font = 缩小到宽度内(font);
                        Gr.DrawString(Text, font, brush, new RectangleF(X, Y, Size.Width, Size.Height), sf);
                    }
                    break;
                case TextAlignType.右边: { sf.LineAlignment = StringAlignment.Center; sf.Alignment = StringAlignment.Far; sf.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip; Gr.DrawString(Text, font, brush, new RectangleF(X, Y, Size.Width, Size.Height), sf); }
                    break;
            }
            sf.Dispose();
            brush.Dispose();
        }
    }

    public class MetadataElm : JvgElm
    {
        public SizeF ViewSize { get { return Parser.ToSizeF(Attr("ViewSize")); } }

        public override void Dispose()
        {
            base.Dispose();
        }
    }

    public class DefsElm : JvgElm
    {

    }

    /// <summary>
    /// A state element whose children are character poses. Speaking switches Status to a Speak
    /// child chosen with Gbl.Rand, and Stop returns it to Idle.
    /// </summary>
    public abstract class CharacterElm : StateElm, ICharactor
    {
        public virtual void Speak()
        {
            Status = "Speak" + Gbl.Rand(1, 3);
        }

        public void Speak(PkElm e, Action callback)
        {
            Speak();
            // Plays e.Val through Page.Snd. When playback completes, the element returns to Idle
            // and then callback is invoked; callback is called directly, so it must not be null.
            Page.Snd.Speak(e.Val, () =>
            {
                Stop();
                callback.Invoke();
            });
        }

        public void Stop()
        {
            // Disposed elements are left alone, since Stop also runs from the sound completion
            // callback.
            if (!IsDisposed) Status = "Idle";
        }
    }

    public class Teacher : CharacterElm
    {
        public Teacher() : base()
        {
            // Content is loaded only into an empty element, so one that already has children keeps
            // them.
            if (Count != 0) return;
            // The resource name ends with the last character of Id, so the Id selects which
            // variant is loaded.
            JvgElm src = Page.ReadSvgRk("Character.Teacher" + Id.Right(1));
            foreach (var item in src) Import(item);
            // The source root is cast to RootElm to read its view box, whose size becomes this
            // element's Size.
            SizeF srcSize = ((RootElm)src).ViewBox.Size;
            SetAttr("Size", string.Format("{0},{1}", srcSize.Width, srcSize.Height));
            var scale = Parser.ToSizeF(Attr("ViewSize"));
            // Scale fits the source into ViewSize by width: a ViewSize width of 200 over a 400
            // wide source gives 0.5.
            Scale = scale.Width / srcSize.Width;
            Status = "Idle";
            // The first instance registers itself under the 教官 key in Page.Snd.Charactors; later
            // ones leave that entry unchanged.
            if (Page.Snd.Charactors["教官"] == null) Page.Snd.Charactors["教官"] = this;
        }

        public override void Speak()
        {
            // This override draws from a wider Gbl.Rand range than the base Speak.
            Status = "Speak" + Gbl.Rand(1, 4);
        }
    }

    public class Cat : CharacterElm
    {
        public Cat() : base()
        {
            if (Count != 0) return;
            JvgElm src = Page.ReadSvgRk("Character.Cat");
            foreach (var item in src)
                Import(item);
            // Unlike Teacher, ViewSize is copied to Size as is, and no scale is derived.
            SetAttr("Size", Attr("ViewSize"));
            Status = "Idle";
            // As with Teacher, only the first instance registers, here under the 快乐猫 key.
            if (Page.Snd.Charactors["快乐猫"] == null) Page.Snd.Charactors["快乐猫"] = this;
        }
    }
}
