/*
 * Gradually desaturates a copy of an image element's bitmap. Each update turns the elapsed time
 * into a step size. Each draw then moves every colour channel of the working copy toward that
 * pixel's gray average by the step before painting it. The copy is changed in place, so the effect
 * accumulates across draws.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BelsaVo.Svg
{
	public class Display减淡渐隐Manager : DisplayManagement, IDisposable
	{
		Bitmap WorkingBmp;
		float speed;
		float delta;

		void IDisposable.Dispose()
		{
			if (WorkingBmp != null) WorkingBmp.Dispose();
		}

        public Display减淡渐隐Manager(ImageElm comp, string notify, float duration, Action callback)
            : base(comp, duration, callback) 
		{
			WorkingBmp = new Bitmap(comp.Bmp);
			// 85 units per second over the duration: with duration 2, a 0.1 s update gives a step
			// of 4.25.
			speed = 85 / duration;
		}

        protected override void OnUpdate(float elapsed)
        {
			base.OnUpdate(elapsed);
            delta = speed * elapsed;
		}

        public override void OnDraw()
        {
            ChangedT2d();
            Rectangle rectSource = new Rectangle(0, 0, WorkingBmp.Width, WorkingBmp.Height);
            Gr.DrawImage(WorkingBmp, rectSource, rectSource, GraphicsUnit.Pixel);
        }

        private void ChangedT2d()
        {
            // The step is truncated to a byte and is at least 1. With step 4, pixel (200, 100, 60)
            // has average 120 and becomes (196, 104, 64); a channel never passes the average.
            byte maxDelta = Math.Max((byte)1, (byte)delta);
            BitmapData bitmapData = WorkingBmp.LockBits(new Rectangle(0, 0, WorkingBmp.Width, WorkingBmp.Height), ImageLockMode.ReadWrite, WorkingBmp.PixelFormat);
            int count = bitmapData.Width * bitmapData.Height;

            IntPtr ptr = bitmapData.Scan0;
            // Pixels are read as consecutive 32-bit values, so the bitmap must use 32 bits per
            // pixel with no row padding.
            for (int i = 0; i < count; i++, ptr = new IntPtr(ptr.ToInt64() + 4))
            {
                Color c = Color.FromArgb(Marshal.ReadInt32(ptr));
                byte g = (byte)((c.R + c.G + c.B) / 3); ;
                
                //对R/G/B减淡处理
                byte r = c.R > g
                    ? (byte)Math.Max(g, c.R - maxDelta)
                    : (byte)Math.Min(g, c.R + maxDelta);
                byte g1 = c.G > g
                    ? (byte)Math.Max(g, c.G - maxDelta)
                    : (byte)Math.Min(g, c.G + maxDelta);
                byte b = c.B > g
                    ? (byte)Math.Max(g, c.B - maxDelta)
                    : (byte)Math.Min(g, c.B + maxDelta);

                Marshal.WriteInt32(ptr, Color.FromArgb(c.A, r, g1, b).ToArgb());
            }
            WorkingBmp.UnlockBits(bitmapData);
        }
    }
}
