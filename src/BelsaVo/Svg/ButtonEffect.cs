/*
 * Draws buttons in their various states through display managements that stay attached for as long
 * as the button exists, since their TotalSecond is float.MaxValue. ButtonEffectBase reads
 * BtnStatus from the button's attribute on each draw. It paints the button bitmap with its alpha
 * scaled by Opacity, or a lazily built gray copy when the button is disabled. Its subclasses
 * precompute state bitmaps in their constructors and override OnDraw for hover and press.
 * ButtonEffectMultiFrame instead switches the visible child frame on status changes in OnUpdate
 * and cycles a sequence of hover frames. Bitmaps built here are handed to Page.Add.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using BelsaVo.Wf;

namespace BelsaVo.Svg
{
	public abstract class ButtonEffectBase : DisplayManagement
	{
        private Bitmap bmpDisabled;

		public ButtonEffectBase(ButtonElm btn)
			: base(btn, float.MaxValue, null)
		{
        }

        public ButtonElm Btn { get { return (ButtonElm)Comp; } }
        protected Bitmap BmpDisabled
        {
            get
            {
                // The gray copy is made on the first disabled draw and reused after that; it comes
                // from the last child's bitmap when the button has children, otherwise from the
                // button's own.
                if (bmpDisabled == null)
                    Btn.Page.Add(bmpDisabled = BmpHelper.Gray(BmpOrg));
                return bmpDisabled;
            }
        }
		private Bitmap BmpOrg { get { return ((ButtonElm)Btn.LastChild ?? Btn).Bmp; } }

        protected BtnState BtnStatus { get { return Btn.Enum<BtnState>("BtnStatus"); } }

		public override void OnDraw()
		{
            switch (BtnStatus)
            {
                case BtnState.Disabled:
                    OnDrawCore(BmpDisabled);
                    return;
                default:
                    OnDrawCore(Btn.Bmp);
                    return;
            }
		}

        private void OnDrawCore(Bitmap bmp)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // The matrix keeps RGB and multiplies alpha by Opacity, so Opacity 0.5 draws every
            // pixel at half its alpha.
            if (Btn.Opacity != 1) //支持控制透明度
            {
                ColorMatrix matrix = new ColorMatrix(new float[][]{
                    new float[]{1,0,0,0,	0},
                    new float[]{0, 1,0,0,0},
                    new float[]{ 0,	0,	1,	0,	0},
                    new float[]{ 0,	0,	0,	Btn.Opacity,	0},
                    new float[]{0,	0,	0,	0,	1}});

                ImageAttributes ia = new ImageAttributes();
                ia.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                Gr.DrawImage(bmp, rect, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, ia);
            }
            else
            {
                Gr.DrawImage(bmp, rect, rect, GraphicsUnit.Pixel);
            }
        }
	}

	/// <summary>
	/// 多帧按钮管理器
	/// </summary>

	public class ButtonEffectMultiFrame : DisplayManagement
	{
		float Elapsed;
		float FrameTime;
        BtnState LastStatus;

        private Bitmap bmpDisabled;

		public ButtonEffectMultiFrame(FrameButtonElm btn)
			: base(btn, float.MaxValue, null)
		{
            FrameTime = btn.Float("FrameTime", 0.2f);
            // Starting from the status at construction means the first update only swaps frames if
            // the status has changed since then.
            LastStatus = BtnStatus;
        }

        public FrameButtonElm Btn { get { return (FrameButtonElm)Comp; } }

        protected Bitmap BmpDisabled
        {
            get
            {
                if (bmpDisabled == null)
                    Btn.Page.Add(bmpDisabled = BmpHelper.Gray(BmpOrg));
                return bmpDisabled;
            }
        }

        private Bitmap BmpOrg { get { return ((ImageElm)Btn.LastChild).Bmp; } }

        protected BtnState BtnStatus { get { return Btn.Enum<BtnState>("BtnStatus"); } }

        protected override void OnUpdate(float elapsed)
		{
            BtnState currStatus = BtnStatus;
            // float.MaxValue marks the final update sent by OnActionReached; disabled buttons keep
            // their current frame because OnDraw paints the gray bitmap instead.
            if (currStatus == BtnState.Disabled || elapsed == float.MaxValue)
                return;

            if (currStatus != LastStatus)
            {
                switch (LastStatus = currStatus)
                {
                    case BtnState.MouseOn:
                        // Hover shows the first child flagged IsMouseOn, or the last child when
                        // none is flagged; the last child is also the normal frame.
                        JvgElm firstMouseOn = Btn.FirstOrDefault(e => e.HasAttr("IsMouseOn"));
                        if (firstMouseOn != null)
                        {
                            Btn.VisibleItem = firstMouseOn;
                        }
                        else
                        {
                            Btn.VisibleItem = Btn.LastChild;
                        }
                        break;
                    case BtnState.MouseDown:
                        Btn.SetVisibleItem(e => e.HasAttr("IsMouseDown"));
                        break;
                    case BtnState.Checked:
                        Btn.SetVisibleItem(e => e.HasAttr("IsChecked"));
                        break;
                    case BtnState.Normal:
                        Btn.VisibleItem = Btn.LastChild;
                        break;
                }
            }

            // Hover frames step backwards through the children, wrapping from the first to the
            // last, and stop only on IsMouseOn children: with A(IsMouseOn), B, C(IsMouseOn), D and
            // C showing, the next step shows A, and the one after that wraps past D back to C. The
            // inner loop ends because at least two children are flagged.
            if (currStatus == BtnState.MouseOn && Btn.Count(e=> e.HasAttr("IsMouseOn")) > 1)
            {
                Elapsed += elapsed;
                // Subtracting keeps the remainder, so one 0.5 s tick with FrameTime 0.2 advances
                // two frames and leaves 0.1.
                while(Elapsed > FrameTime)
                {
                    Elapsed -= FrameTime;
                    JvgElm e = Btn.VisibleItem.PrevSibling;
                    while (true)
                    {
                        if (e == null)
                            e = Btn.LastChild;
                        if (e.HasAttr("IsMouseOn"))
                        {
                            Btn.VisibleItem = e;
                            break;
                        }
                        e = e.PrevSibling;
                    }
                }
            }
        }

		public override void OnDraw()
		{
            switch (BtnStatus)
            {
                case BtnState.Disabled:
                    {
                        Rectangle rect = new Rectangle(0, 0, BmpDisabled.Width, BmpDisabled.Height);
                        Gr.DrawImage(BmpDisabled, rect, rect, GraphicsUnit.Pixel);
                    }
                    return;
            }

            // Outside the disabled state the visible children draw themselves, so the frame chosen
            // in OnUpdate is the one that appears.
            foreach (JvgElm e in Btn.VisibleItems)
                e.Draw();
		}
	}//end ButtonEffectMultiFrame

    /// <summary>
    /// 按钮效果
    /// </summary>
	public class ButtonEffectDefault : ButtonEffectBase
	{  
		public ButtonEffectDefault(ButtonElm btn)
			: base(btn)
		{
		}
	}

	//默认按钮效果
	public class ButtonEffect光线 : ButtonEffectBase
	{
        PointF Light;

		float maxLight = 0.9f;

		float Speed = 400;
		int lightWidth = 14;

		private Bitmap bmp光线;

        private Bitmap bmp按下;
        private Bitmap bmpMouseOn;

		public ButtonEffect光线(ButtonElm btn)
			: base(btn)
		{
            Duration = 0;//原因MouseOn的切换而更新
            bmp按下 = BmpHelper.描边效果(Btn.Bmp, Color.FromArgb(30, 0, 0, 0), 4);
            Btn.Page.Add(bmp按下);
            bmp光线 = new Bitmap(Btn.Bmp);
            Btn.Page.Add(bmp光线);

            // Wider bitmaps sweep faster: width 300 gives 500 pixels per second. The light starts
            // above the bitmap and to its left by one height plus lightWidth.
            Speed = 400 + (Btn.Bmp.Width - 200);
            Light = new PointF(-Btn.Bmp.Height - lightWidth, -lightWidth);
		}

        protected override void OnUpdate(float elapsed)
        {
            // The final update passes float.MaxValue, which must not move the light; Duration is
            // reset as in the non-hover branch.
            if (elapsed == float.MaxValue)
            {
                Duration = 0;
                return;
            }

            if (BtnStatus == BtnState.MouseOn)
            {
                Light.X += elapsed * Speed;
                // At the right edge the light jumps back by width plus height, e.g. width 300 and
                // height 40 turn X 290 into -50, so each pass crosses the whole bitmap diagonally.
                while (Light.X >= Btn.Bmp.Width - lightWidth)
                    Light.X -= Btn.Bmp.Width + Btn.Bmp.Height;
                Btn.SetAttr("Changed", (Btn.Int("Changed") + 1).ToString());
            }
            else
            {
                Duration = 0;
            }
        }

        public override void OnDraw()
        {
            switch (BtnStatus)
            {
                case BtnState.MouseDown:
                    RectangleF rect2 = Btn.BmpBounds;
                    // The pressed outline bitmap is drawn into the bitmap bounds widened by 4 on
                    // every side.
                    rect2.Inflate(4, 4);
                    Gr.DrawImage(bmp按下, rect2, new Rectangle(0, 0, bmp按下.Width, bmp按下.Height), GraphicsUnit.Pixel);
                    break;
                case BtnState.MouseOn:
                    // Each hover draw lights a fresh copy of the plain bitmap and disposes the
                    // previous copy, so highlights do not build up from frame to frame.
                    if (bmpMouseOn != null) bmpMouseOn.Dispose();
                    Btn.Page.Add(bmpMouseOn = new Bitmap(Btn.Bmp));

                    // The light runs along a diagonal of height + 2 * lightWidth points starting
                    // at Light, e.g. 68 points for a 40 pixel high bitmap; each point and its
                    // right neighbour are brightened across a band.
                    int length = Btn.Bmp.Height + lightWidth + lightWidth;
                    for (int i = 0; i < length; i++)
                    {
                        Point xy = new Point((int)Light.X + i, (int)Light.Y + i);

                        Change(xy);
                        Change(new Point(xy.X + 1, xy.Y));
                    }

                    Gr.DrawImage(bmpMouseOn, Btn.BmpBounds, Btn.BmpBounds, GraphicsUnit.Pixel);
                    break;
                default:
                    base.OnDraw();
                    break;
            }
        }

		private void Change(Point org)
		{
			// Each call touches up to 28 pixels on the anti-diagonal through org, for i from -14
			// to 13.
			for (int i = -lightWidth; i < lightWidth; i++)
			{
				Point pos = new Point(org.X - i, org.Y + i);
				if (pos.X < 0 || pos.Y < 0 || pos.X >= Btn.Bmp.Width || pos.Y >= Btn.Bmp.Height)
					continue;

				// Brightness falls off linearly: d is 0.9 at i = 0 and 0.45 at i = ±7. Each
				// channel moves d of the way to 255, so R 100 at d 0.45 becomes about 170, while
				// alpha is kept.
				float d = maxLight * (lightWidth - Math.Abs(i)) / lightWidth; ;
				int pixelArrayPos = (pos.Y * Btn.Bmp.Width + pos.X) * 4;

                Color color = bmpMouseOn.GetPixel(pos.X, pos.Y);
                // Pixels with alpha below 200 are skipped, so transparent and soft edges stay
                // unlit.
                if(color.A < 200)
                    continue;
                Color color2 = Color.FromArgb(color.A,Gbl.Round(color.R + (255 - color.R) * d),
                    Gbl.Round(color.G + (255 - color.G) * d), Gbl.Round(color.B + (255 - color.B) * d));
                bmpMouseOn.SetPixel(pos.X, pos.Y, color2);
			}
		}//end Change()
	} //end class ButtonEffect光线

	//浮雕
	public class ButtonEffect浮雕 : ButtonEffectBase
	{
		private Bitmap bmp浮雕;
		private Bitmap bmp雕刻;

		public ButtonEffect浮雕(ButtonElm btn)
			: base(btn)
		{
            // Both bitmaps are computed once from the button bitmap; MouseOn draws the first and
            // MouseDown the second, each at its natural size.
            Btn.Page.Add(bmp浮雕 = BmpHelper.浮雕效果(btn.Bmp));
            Btn.Page.Add(bmp雕刻 = BmpHelper.雕刻效果(btn.Bmp));
		}

		public override void OnDraw()
		{
			switch (BtnStatus)
			{
				case BtnState.MouseOn:
					Rectangle rect1 = new Rectangle(0, 0, bmp浮雕.Width, bmp浮雕.Height);
					Gr.DrawImage(bmp浮雕, rect1, rect1, GraphicsUnit.Pixel);
					break;
				case BtnState.MouseDown:
					Rectangle rect2 = new Rectangle(0, 0, bmp雕刻.Width, bmp雕刻.Height);
					Gr.DrawImage(bmp雕刻, rect2, rect2, GraphicsUnit.Pixel);
					break;
				default:
					base.OnDraw();
					break;
			}
		}
	} //end class ButtonEffect浮雕

	//外发光
	public class ButtonEffect外发光 : ButtonEffectBase
	{
		private Bitmap bmp外发光;

		public ButtonEffect外发光(ButtonElm btn, Color c)
			: base(btn)
		{
            Btn.Page.Add(bmp外发光 = BmpHelper.外发光效果(btn.Bmp, c));
		}

		public override void OnDraw()
		{
			switch (BtnStatus)
			{
				case BtnState.MouseDown:
				case BtnState.MouseOn:
					RectangleF rect = Btn.BmpBounds;
					// The glow is stretched into the bitmap bounds grown by 8 on each side, scaled
					// by the button's ScaleX and ScaleY.
					rect.Inflate(8 * Btn.ScaleX, 8 * Btn.ScaleY);
					Gr.DrawImage(bmp外发光, rect, new Rectangle(0, 0, bmp外发光.Width, bmp外发光.Height), GraphicsUnit.Pixel);
					break;
				default:
					base.OnDraw();
					break;
			}
		}
	} //end class ButtonEffect外发光

	//与工具条ToolStripButton相同的效果
	public class ButtonEffectTool : ButtonEffectBase
	{
		static Bitmap gMouseOn;
		static Bitmap gMouseDown;
		static Bitmap gChecked;

		static ButtonEffectTool()
		{
			// The three state backgrounds are loaded from Gbl.Page once per type, when
			// ButtonEffectTool is first used.
			JvgElm g = BelsaVo.Wf.Gbl.Page.ReadSvgRk("Global.ToolbarIconState");
			gMouseOn = ((ImageElm)g.ById("鼠标")).Bmp;
            gMouseDown = ((ImageElm)g.ById("按下")).Bmp;
            gChecked = ((ImageElm)g.ById("选中")).Bmp;
		}

		Bitmap bmpMouseOn;
		Bitmap bmpMouseDown;
		Bitmap bmpChecked;

		public ButtonEffectTool(ButtonElm btn)
			: base(btn)
		{
            Btn.Page.Add(bmpMouseOn = new Bitmap(gMouseOn));
            Btn.Page.Add(bmpMouseDown = new Bitmap(gMouseDown));
            Btn.Page.Add(bmpChecked = new Bitmap(gChecked));            
			
			// Each instance paints the button bitmap at its natural size onto the top-left of its
			// own copies of the backgrounds, so the shared static bitmaps are never drawn on.
			Rectangle rect = new Rectangle(0, 0, Btn.Bmp.Width, Btn.Bmp.Height);
			using (Graphics gFrom = Graphics.FromImage(bmpMouseOn))
			{
				gFrom.SmoothingMode = SmoothingMode.AntiAlias;
				gFrom.DrawImage(Btn.Bmp, rect, rect, GraphicsUnit.Pixel);
			}
			using (Graphics gFrom = Graphics.FromImage(bmpMouseDown))
			{
				gFrom.SmoothingMode = SmoothingMode.AntiAlias;
				gFrom.DrawImage(Btn.Bmp, rect, rect, GraphicsUnit.Pixel);
			}
			using (Graphics gFrom = Graphics.FromImage(bmpChecked))
			{
				gFrom.SmoothingMode = SmoothingMode.AntiAlias;
				gFrom.DrawImage(Btn.Bmp, rect, rect, GraphicsUnit.Pixel);
			}
		}

		public override void OnDraw()
		{
			// Checked takes precedence over hover and press.
			if (Btn.IsChecked)
			{
				Rectangle rect = new Rectangle(0, 0, bmpChecked.Width, bmpChecked.Height);
				Gr.DrawImage(bmpChecked, rect, rect, GraphicsUnit.Pixel);
			}
			else
			{
				switch (BtnStatus)
				{
					case BtnState.MouseOn:
						Rectangle rect1 = new Rectangle(0, 0, bmpMouseOn.Width, bmpMouseOn.Height);
						Gr.DrawImage(bmpMouseOn, rect1, rect1, GraphicsUnit.Pixel);
						break;
					case BtnState.MouseDown:
						Rectangle rect2 = new Rectangle(0, 0, bmpMouseDown.Width, bmpMouseDown.Height);
						Gr.DrawImage(bmpMouseDown, rect2, rect2, GraphicsUnit.Pixel);
						break;
					default:
						base.OnDraw();
						break;
				}
			}
		}
	} //end class ButtonEffectTool
}
