/*
 * Static helpers that convert GDI+ bitmaps to and from PNG or JPEG bytes, crop, scale, rotate and
 * render text, and make recoloured copies (blue tint, opacity, brightness, gray, a 32x32 icon with
 * a check mark) plus edge effects such as glow, inset, stroke, emboss and engrave. The simple
 * helpers go through Graphics or GetPixel/SetPixel and return a new bitmap. The edge effects lock
 * the source and result bits and walk them with raw pointers. Those effects share the static
 * sizes, radius and two pointers: each call sets them before its loops, and GetColor, SetColor,
 * Calc and Calc浮雕 read them, so only one effect may run at a time. The pointer steps assume 4
 * bytes per pixel, which the assertion against a freshly created Bitmap's pixel format checks.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using BelsaVo;

#pragma warning disable 1591

namespace BelsaVo.Wf
{
    public class BmpHelper
    {
		/// <summary>
		/// Source and result sizes in pixels for the pointer-based effects; Calc and Calc浮雕 use
		/// Width and Height for bounds checks and row offsets.
		/// </summary>
		static int Width, Height;
		/// <summary>
		/// Byte address of the current source pixel; GetColor reads relative to it and each effect
		/// advances it by 4 bytes per pixel.
		/// </summary>
		static IntPtr SrcPtr;
		static int ObjWidth, ObjHeight;
		/// <summary>
		/// Byte address of the current result pixel; SetColor writes relative to it.
		/// </summary>
		static IntPtr ObjPtr;
		const int CheckedMarkWidth = 13;
		const int CheckedMarkHeight = 13;
		/// <summary>
		/// Reads the 32-bit pixel at SrcPtr as ARGB; the overload takes a byte offset, so one pixel
		/// right is +4 and one row down is +Width*4.
		/// </summary>
		static Color GetColor() => Color.FromArgb(Marshal.ReadInt32(SrcPtr));
		static Color GetColor(int offset) => Color.FromArgb(Marshal.ReadInt32(SrcPtr, offset));
		/// <summary>
		/// Writes ARGB at ObjPtr; offsets are bytes relative to the current result pixel, and the
		/// r,g,b form writes alpha 255.
		/// </summary>
		static void SetColor(Color c) => Marshal.WriteInt32(ObjPtr, c.ToArgb());
		static void SetColor(int r, int g, int b) => SetColor(Color.FromArgb(r, g, b));
        static void SetColor(int a, int r, int g, int b) => SetColor(Color.FromArgb(a, r, g, b));
		static void SetColor(Color c, int offset) => Marshal.WriteInt32(ObjPtr, offset, c.ToArgb());

		/// <summary>
		/// Stretches the whole source onto a new bitmap of newSize; null input gives null.
		/// </summary>
		public static Bitmap Scale(Bitmap bmp, Size newSize)
		{
			if (bmp == null) return null;
            var b = new Bitmap(newSize.Width, newSize.Height);

            var g = Graphics.FromImage(b);
            g.DrawImage(bmp, new Rectangle(0, 0, newSize.Width, newSize.Height), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
            g.Dispose();

            return b;
		}

        /// <summary>
        /// Bitmap转Byte[], 默认使用PNG格式保存.
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static byte[] Bitmap2Bytes(Bitmap bmp)
        {
			if (bmp == null) return null;
			// PNG keeps the alpha channel; the result is the stream's full contents.
			var ms = new MemoryStream();
            bmp.Save(ms, ImageFormat.Png);
            return ms.ToArray();
        }

		public static byte[] Bitmap2Bytes_JpgFormat(Bitmap bmp)
		{
			if (bmp == null) return null;
			var ms = new MemoryStream();
			// JPEG stores no alpha, so transparency is lost in these bytes.
			bmp.Save(ms, ImageFormat.Jpeg);
			return ms.ToArray();
		}

		public static byte[] Bitmap2Bytes(Bitmap bmp, Rectangle sourceRect)
        {
            // Crops first, then encodes the cropped copy as PNG; a null bitmap passes through as
            // null.
            return Bitmap2Bytes(Bitmap2Bitmap(bmp, sourceRect));
        }
        
        /// <summary>
        /// 剪切bmp 索引 
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="sourceRect"></param>
        /// <returns></returns>
        public static Bitmap Bitmap2Bitmap(Bitmap bmp, Rectangle sourceRect)
        {
			if (bmp == null) return null;
			// The result has the rectangle's size, and the source area is copied pixel for pixel
			// to its top-left corner.
			var ret = new Bitmap(sourceRect.Width, sourceRect.Height);
            using (var bmp2 = Graphics.FromImage(ret))
            {
                bmp2.DrawImage(bmp, new Rectangle( 0, 0, sourceRect.Width, sourceRect.Height), sourceRect, GraphicsUnit.Pixel);
				// Returning inside the using still disposes the Graphics; the bitmap itself goes
				// to the caller.
				return ret;
			}
        }

#region -----库Helper-----
		
		/// <summary>
		/// Bytes转Bitmap
		/// </summary>
		/// <param name="bmpData"></param>
		/// <returns></returns>
        public static Bitmap Bytes2Bitmap(byte[] bmpData)
        {
			if (bmpData == null || bmpData.Length == 0) return null;
			// The MemoryStream is left open because Image.FromStream needs its stream while the
			// image is in use.
			return (Bitmap)Image.FromStream(new MemoryStream(bmpData));
        }

		public static Bitmap Bytes2Bitmap(byte[] bmpData, int index, int count)
		{
			// Unlike the overload above, there is no null or empty check; only count bytes
			// starting at index are decoded.
			return (Bitmap)Image.FromStream(new MemoryStream(bmpData, index, count));
		}

        #region 文字信息处理＋Text2Bitmap
        /// <summary>
        /// 添加文字
        /// </summary>
        /// <param name="text">文本</param>
        /// <param name="maxWidth">指定该值则将文本按宽度截断成多行</param>
        /// <returns></returns>
        public static Bitmap Text2Bitmap(string text, Color c, Font font, int maxWidth = 0)
        {
            var b = new Bitmap(1, 1);
            // With maxWidth 0 the text is measured without a limit, otherwise maxWidth is passed
            // on. The SizeF is truncated to whole pixels below, so a measured 40.7 x 15.9 gives a
            // 40 x 15 bitmap.
            var size = maxWidth == 0 ? MeasureHelper.Measure(text, font) : MeasureHelper.Measure(text, font, maxWidth);
            b = new Bitmap((int)size.Width, (int)size.Height);

            using (var g = Graphics.FromImage(b))
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                // Draws into the full measured rectangle with anti-aliasing; everything outside
                // the glyphs stays transparent, as a new bitmap starts that way.
                g.DrawString(text, font, new SolidBrush(c), new RectangleF(0, 0, size.Width, size.Height));
            }

            return b;
        }
#endregion

		/// <summary>
		/// 用于在大图中索引frame
		/// </summary>
		/// <param name="firstFrame">第一帧</param>
		/// <param name="framePtr">单行</param>
		public static Rectangle GetSourceBitmapFrame(Rectangle firstFrame, int framePtr)
		{
			Gbl.Assert(!firstFrame.IsEmpty);
			// Frames are laid out row by row in a sheet 2048 pixels wide, starting at firstFrame's
			// position, and the column count rounds down. Example: firstFrame (0,0,300,200) gives
			// 6 columns, so framePtr 8 is column 2, row 1, at (600,200).
			var width = 2048;
			var maxFrameColums = width / firstFrame.Width;
			var col = framePtr % maxFrameColums;
			var row = framePtr / maxFrameColums;
			var x = firstFrame.X + col * firstFrame.Width;
			var y = firstFrame.Y + row * firstFrame.Height;
			return new Rectangle(x, y, firstFrame.Width, firstFrame.Height);
		}

        /// <summary>
        /// 判断图片点[x,y]是否不透明
        /// </summary>
        /// <param name="bmp">图片</param>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>bool</returns>
        public static bool IntersectPixels(Bitmap bmp, Int32 x, Int32 y)
        {
            // Points at or past the right or bottom edge report not opaque.
            if (x >= bmp.Width || y >= bmp.Height)
                return false;
            var rect = new Rectangle(x, y, 1, 1);
            var pixels = new byte[4];
            // Locks only the single pixel, in the bitmap's own format, and copies its first 4
            // bytes; for 32-bit ARGB data these are B, G, R, A, so pixels[3] is alpha.
            var bmpData = bmp.LockBits(rect, ImageLockMode.ReadOnly, bmp.PixelFormat);
            Marshal.Copy(bmpData.Scan0, pixels, 0, 4);
            bmp.UnlockBits(bmpData);
            // Alpha 10 or more counts as a hit, so nearly invisible pixels are ignored.
            if (pixels[3] >= 10)
                return true;
            return false;
        }

#endregion
        

        #region -----对图片进行处理-----

		/// <summary>
		/// 旋转原始图像
		/// </summary>
		/// <param name="bmp"></param>
		/// <param name="angle"></param>
		/// <param name="bkColor"></param>
		public static Bitmap Rotate(Bitmap bmp, float angle, Color bkColor)
		{
			// Pads the image by one pixel on every side and fills that border with bkColor, so the
			// rotated edges are interpolated against the background colour.
			int w = bmp.Width + 2;
			int h = bmp.Height + 2;

			PixelFormat pf;              

			// A transparent background needs an alpha channel, so 32-bit ARGB is forced; otherwise
			// the source format is kept.
			if (bkColor == Color.Transparent)
			{
				pf = PixelFormat.Format32bppArgb;
			}
			else
			{
				pf = bmp.PixelFormat;
			}

			var tmp = new Bitmap(w, h, pf);
			var g = Graphics.FromImage(tmp);
			g.Clear(bkColor);
			g.DrawImageUnscaled(bmp, 1, 1);
			g.Dispose();

			// The bounds of the padded rectangle under the rotation give the result size. Example:
			// a 100x50 image padded to 102x52 and turned 90 degrees has bounds at X -52, Y 0, 52
			// wide and 102 high.
			GraphicsPath path = new GraphicsPath();
			path.AddRectangle(new RectangleF(0f, 0f, w, h));
			Matrix mtrx = new Matrix();
			mtrx.Rotate(angle);
			RectangleF rct = path.GetBounds(mtrx);

			var dst = new Bitmap((int)rct.Width, (int)rct.Height, pf);
			g = Graphics.FromImage(dst);
			g.Clear(bkColor);
			// Transforms prepend, so each point is rotated first and then shifted by -rct.X,
			// -rct.Y. This moves the rotated box into positive coordinates (+52 in X in the
			// example).
			g.TranslateTransform(-rct.X, -rct.Y);
			g.RotateTransform(angle);
			g.InterpolationMode = InterpolationMode.HighQualityBilinear;
			g.DrawImageUnscaled(tmp, 0, 0);
			g.Dispose();

			tmp.Dispose();
			return dst;
		}

        #region -----Blue风格-----
		
            /// <summary>
            /// The three states differ only in the tint percentage passed to BlueBackgroundCore: 80
            /// for mouse-over, 100 for mouse-down and 60 for checked. The one-argument forms use
            /// the whole bitmap.
            /// </summary>
            public static Bitmap BlueBackground_MouseOn(Bitmap bmp)
            {
                return BlueBackground_MouseOn(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            }
            public static Bitmap BlueBackground_MouseOn(Bitmap bmp, Rectangle r)
            {
                return BlueBackgroundCore(bmp, r, 80);
            }
            public static Bitmap BlueBackground_MouseDown(Bitmap bmp)
            {
                return BlueBackground_MouseDown(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            }
            public static Bitmap BlueBackground_MouseDown(Bitmap bmp, Rectangle r)
            {
                return BlueBackgroundCore(bmp, r, 100);
            }
            public static Bitmap BlueBackground_Checked(Bitmap bmp)
            {
                return BlueBackground_Checked(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            }
            public static Bitmap BlueBackground_Checked(Bitmap bmp, Rectangle r)
            {
                return BlueBackgroundCore(bmp, r, 60);
            }

            static Bitmap BlueBackgroundCore(Bitmap bmp, Rectangle r, int perc)
            {
                // r must lie inside bmp, since every pixel in it is read with GetPixel; the result
                // is r-sized, with its (0,0) at r's corner.
                var ret = new Bitmap(r.Width, r.Height);
                for (int ix = 0; ix < r.Width; ix++)
                {
                    var x = ix + r.X;
                    for (int y = 0; y < r.Height; y++)
                    {
                        var newY = y + r.Y;
                        var p = bmp.GetPixel(x, newY);
                        var a = p.A;
                        // Pixels with alpha above 240 are copied unchanged, so only transparent
                        // and semi-transparent areas get tinted.
                        if (a > 240)
                        {
                            ret.SetPixel(ix, y, p);
                            continue;
                        }
                        // Blue rises with transparency, alpha becomes at least half of that blue,
                        // and red and green are kept. Example: a fully transparent black pixel at
                        // perc 80 gets blue 255*80/100 = 204 and alpha max(102, 0) = 102.
                        var b = (Math.Max(255 - a, p.B) * perc) / 100;
                        var A = Math.Max(b / 2, a);
                        var color = Color.FromArgb(A, p.R, p.G, b);
                        ret.SetPixel(ix, y, color);
                    }
                }

                return ret;
            }
		
        #endregion
        #region -----透明度-----
		
		/// <summary>
        /// 设置图片透明度
        /// </summary>
        /// <param name="bmp">原始图片</param>
        /// <param name="opacity">透明度数值</param>
        /// <returns>Bitmap</returns>
        public static System.Drawing.Bitmap Transparent(Bitmap bmp, float opacity)
        {
            // The colour matrix leaves R, G and B alone and multiplies alpha by opacity, so 1
            // keeps the image as is and 0.5 halves every alpha.
            var bitmap = new System.Drawing.Bitmap(bmp.Width, bmp.Height);
            var graphics = System.Drawing.Graphics.FromImage(bitmap);
            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            var matrix = new System.Drawing.Imaging.ColorMatrix(new[]{new[]{1f, 0, 0, 0, 0},new[]{0, 1f, 0, 0, 0},new[]{0, 0, 1f, 0, 0},new[]{0, 0, 0, opacity, 0},new[]{0, 0, 0, 0, 1f}});
            var attributes = new System.Drawing.Imaging.ImageAttributes();
            attributes.SetColorMatrix(matrix, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);
            graphics.DrawImage(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, bitmap.Width, bitmap.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
            graphics.Dispose();
            return bitmap;
        }
        
        #endregion
        #region -----亮度-----
		
        public static Bitmap Lighten(Bitmap bmp, int degree)
        {
            return Lighten(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), degree);
        }

        /// <param name="bmp"></param>
        /// <param name="r">相对于bmp的裁剪区域</param>
        /// <param name="degree">[-255,255]</param>
        /// <returns></returns>
        public static Bitmap Lighten(Bitmap bmp, Rectangle r, int degree)
        {
            // Degrees outside [-255, 255] throw.
            if (degree < -255 || degree > 255) throw Gbl.Exception(null);
            var ret = new Bitmap(r.Width, r.Height);
            // Negative degrees darken, clamping each channel at 0; zero or positive degrees
            // lighten, clamping at 255; alpha is kept. Example: R 200 with degree 80 becomes 255,
            // and with degree -80 becomes 120.
            if (degree < 0)
            {
                for (int ix = 0; ix < r.Width; ix++)
                {
                    var x = ix + r.X;
                    for (int y = 0; y < r.Height; y++)
                    {
                        var newY = y + r.Y;
                        var p = bmp.GetPixel(x, newY);
                        ret.SetPixel(ix, y, Color.FromArgb(p.A, (byte)Math.Max(0, p.R + degree), (byte)Math.Max(0, p.G + degree), (byte)Math.Max(0, p.B + degree)));
                    }
                }
            }
            else
            {
                for (int ix = 0; ix < r.Width; ix++)
                {
                    var x = ix + r.X;
                    for (int y = 0; y < r.Height; y++)
                    {
                        var newY = y + r.Y;
                        var p = bmp.GetPixel(x, newY);
                        var r1 = p.R + degree;
                        var g1 = p.G + degree;
                        var b1 = p.B + degree;
                        ret.SetPixel(ix, y, Color.FromArgb(p.A, (byte)Math.Min(255, r1), (byte)Math.Min(255, g1), (byte)Math.Min(255, b1)));
                    }
                }
            }

            return ret;
        }
        #endregion
        #region -----灰度-----

        public static Bitmap Gray(Bitmap bmp)
        {
            return Gray(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
        }
        public static Bitmap Gray(Bitmap bmp, Rectangle r)
        {
            var ret = new Bitmap(r.Width, r.Height);
            for (int ix = 0; ix < r.Width; ix++)
            {
                var x = ix + r.X;
                for (int y = 0; y < r.Height; y++)
                {
                    var newY = y + r.Y;
                    var p = bmp.GetPixel(x, newY);
                    // The weights 0.3, 0.59 and 0.11 sum to 1, so the gray level in A stays in
                    // 0..255; pure red (255,0,0) gives 76. The source alpha is kept.
                    var A = (int)(p.R * 0.3 + p.G * 0.59 + p.B * 0.11);
                    ret.SetPixel(ix, y, Color.FromArgb(p.A, A, A, A));
                }
            }
            return ret;
        }
        #endregion
        #region -----标记-----

        /// <summary>
        /// Loaded once, on the first Checked32 call, from a resource key, and reused by every later
        /// call.
        /// </summary>
        static Bitmap CheckedMark = null;

        /// <summary>
        /// 填充原图像到32x32
        /// </summary>
        public static Bitmap Checked32(Bitmap bmp)
        {
            return Checked32(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
        }
		public static Bitmap Checked32(Bitmap bmp, Rectangle r)
        {
            // The loaded bitmap is also passed to Gbl.Page.Add.
            if (CheckedMark == null) Gbl.Page.Add(CheckedMark = ((ResKey)"Global.图标选择标记").ReadBitmap());
            var bmp32 = new Bitmap(32, 32);
            Graphics g = Graphics.FromImage(bmp32);
            // Centres r in the 32x32 canvas. If r is wider or taller than 32, the offset clamps to
            // 0 and the excess is clipped. Example: a 24x20 region is drawn at (4,6).
            var r32 = new Rectangle(Math.Max(0, (32 - r.Width) / 2), Math.Max(0, (32 - r.Height) / 2), r.Width, r.Height);
            g.DrawImage(bmp, r32, r, GraphicsUnit.Pixel);
            // The 13x13 mark sits flush in the bottom-right corner, since 19 + 13 = 32.
            g.DrawImage(CheckedMark, new Rectangle(19, 19, 13, 13), new Rectangle(0, 0, 13, 13), GraphicsUnit.Pixel);
            g.Dispose();
            return bmp32;
        }

        #endregion
		#region -----发光效果-----

		/// <summary>
		/// Radius of the edge effects, as double and as int; each effect sets both before its
		/// loops.
		/// </summary>
		static double Len = 8;
		static int iLen = 8;
		/// <summary>
		/// Alpha thresholds that decide which pixels form the shape: the glow, inset and Calc use
		/// 外发光透明度, emboss and engrave 浮雕透明度, and stroke 描边透明度. The exact comparison differs per
		/// method.
		/// </summary>
		static int 外发光透明度 = 192;
		public static byte 浮雕透明度 = 192;
		static byte 描边透明度 = 160;

		public static Bitmap 外发光效果(Bitmap bmp, Color color)
		{
			return 外发光效果(bmp, color, 8);
		}

		public static Bitmap 外发光效果(Bitmap bmp, Color color, int 边缘宽度)
        {
			// The result grows by 边缘宽度 on every side so the glow has room; a 100x40 image with
			// width 8 gives 116x56.
			iLen = 边缘宽度; Len = 边缘宽度;

			Width = bmp.Width;
			Height = bmp.Height;
			ObjWidth = Width + 2 * iLen;
			ObjHeight = Height + 2 * iLen;
			var objRect = new Rectangle(0, 0, ObjWidth, ObjHeight);
			var objBmp = new Bitmap(ObjWidth, ObjHeight);
			Gbl.Assert(objBmp.PixelFormat == bmp.PixelFormat);

			var srcData = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
			var objSrc = objBmp.LockBits(objRect, ImageLockMode.WriteOnly, bmp.PixelFormat);
			var BytesPerRow = Math.Abs(srcData.Stride);

			var endWidth = ObjWidth - iLen;
			var endY = ObjHeight - iLen;

			SrcPtr = srcData.Scan0;
			// ObjPtr starts at result pixel (iLen, iLen), so source (x, y) lands at (x + iLen, y +
			// iLen).
			ObjPtr = new IntPtr(objSrc.Scan0.ToInt64() + ((iLen * ObjWidth) + iLen) * 4);

			var wWidth = Width - 1;
			var wHeight = Height - 1;
			// After each source row, ObjPtr skips 8 * iLen bytes: the 2 * iLen margin pixels at
			// the end of this result row and the start of the next. SrcPtr needs no skip, since a
			// 32-bit row is exactly Width * 4 bytes.
			for (int y = 0; y < Height; y++, ObjPtr = new IntPtr(ObjPtr.ToInt64() + 8 * iLen))
			{
				for (int x = 0; x < Width; x++)
				{
					var pixel = GetColor();
					// Pixels under the threshold are neither copied nor spread; their spot only
					// receives glow from nearby shape pixels.
					if (pixel.A < 外发光透明度)
					{
						goto nextX;
					}
					SetColor(pixel);

					//属性处理正式开始
					int iBegin = -iLen, iEnd = iLen;
					int jBegin = -iLen, jEnd = iLen;

					// When a neighbour on one side is also a shape pixel, the scan on that side
					// stops at offset 0. This way glow is spread only toward sides facing out of
					// the shape, and an interior pixel scans only itself.
					if (x > 0 && GetColor(-4).A >= 外发光透明度) iBegin = 0;
					if (x < wWidth && GetColor(4).A >= 外发光透明度) iEnd = 0;
					if (y > 0 && GetColor(-Width * 4).A >= 外发光透明度) jBegin = 0;
					if (y < wHeight && GetColor(Width * 4).A >= 外发光透明度) jEnd = 0;

					var len = (float)iLen * iLen;
					for (int j = jBegin; j <= jEnd; j++)
					{
						var lj = (float)j * j;
						var lw = j * Width * 4;
						var objY = y + j;
						var offsetY = j * ObjWidth * 4;

						for (int i = iBegin; i <= iEnd; i++)
						{
							// v is the squared radius minus the squared distance; scaled below, it
							// is 0.8 at the centre and falls to 0 at the radius. Example: radius 8
							// and offset (3,4) give v = 0.8 * (64 - 25) / 64 ≈ 0.49, alpha 124.
							var v = len - ((float)i * i + lj);
							if (v <= 0) continue;

							// Targets that fall on a source shape pixel (alpha above the
							// threshold) are left alone, so the glow does not cover the shape.
							if (objY >= 0 && objY < Height)
							{
								var nX = x + i;
								if (nX >= 0 && nX < Width && GetColor(lw + i * 4).A > 外发光透明度) continue;
							}

							v = 0.8f * v / len;
							var offset = offsetY + i * 4;

							if (v >= 1)
							{
								SetColor(color, offset);
								continue;
							}

							var color2 = Marshal.ReadInt32(ObjPtr, offset);
							var alpha = (float)Color.FromArgb(color2).A / 255;

							// Alpha is only raised, never lowered, so where discs from several
							// edge pixels overlap, the strongest glow wins.
							if (alpha < v)
							{

								var newColor = Color.FromArgb((int)(v * 255), (int)color.R, (int)color.G, (int)color.B);
								SetColor(newColor, offset);
							}
						}
					}

					nextX:
					SrcPtr = new IntPtr(SrcPtr.ToInt64() + 4);
					ObjPtr = new IntPtr(ObjPtr.ToInt64() + 4);
				}
			}
			// Both locks are released before the result is returned; the input bitmap's pixels are
			// only read.
			objBmp.UnlockBits(objSrc);
			bmp.UnlockBits(srcData);

			return objBmp;
        }

		public static Bitmap 凹陷效果(Bitmap bmp)
		{
			// Fixed radius 8. The result has the same 2 * 8 margin as the glow, but ObjPtr starts
			// at the result's first pixel, so source (x, y) lands at (x, y) and the margin ends up
			// on the right and bottom.
			Len = 8;
			iLen = (int)Len;

			Width = bmp.Width;
			Height = bmp.Height;
			ObjWidth = Width + 2 * iLen;
			ObjHeight = Height + 2 * iLen;
			var objRect = new Rectangle(0, 0, ObjWidth, ObjHeight);
			var objBmp = new Bitmap(ObjWidth, ObjHeight);
			Gbl.Assert(objBmp.PixelFormat == bmp.PixelFormat);

			var srcData = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
			var objSrc = objBmp.LockBits(objRect, ImageLockMode.WriteOnly, bmp.PixelFormat);
			var BytesPerRow = Math.Abs(srcData.Stride);

			var endWidth = ObjWidth - iLen;
			var endY = ObjHeight - iLen;

			SrcPtr = srcData.Scan0;
			ObjPtr = objSrc.Scan0;

			for (int y = 0; y < Height; y++, ObjPtr = new IntPtr(ObjPtr.ToInt64() + 8 * iLen))
			{
				for (int x = 0; x < Width; x++)
				{
					var pixel = GetColor();
					// Shape pixels, with alpha above 外发光透明度, are copied; the rest are shaded from
					// Calc.
					if (pixel.A > 外发光透明度)
					{
						SetColor(pixel);
						goto nextX;
					}

					//属性处理正式开始
					var dw = Calc(x, y);
					// Calc returns 100 when it finds nothing, so those pixels are not written.
					if (dw > 99) goto nextX;

					// The distance becomes an opaque blue whose red and green grow with distance:
					// 1 gives 25 and 5 gives 127. Calc only returns distances under Len (8 here),
					// so c stays below 204.
					int c = (int)(dw * 255 / 10);
					SetColor(c, c ,255);
					nextX:
					SrcPtr = new IntPtr(SrcPtr.ToInt64() + 4);
					ObjPtr = new IntPtr(ObjPtr.ToInt64() + 4);
				}
			}
			objBmp.UnlockBits(objSrc);
			bmp.UnlockBits(srcData);

			return objBmp;
		}

		//32位图每点前三字节排列为BGR
		static double Calc(int cx, int cy)
        {
            // Scans the square of offsets up to iLen and keeps those strictly within Len whose
            // coordinates fall inside Width and Height. For each, it reads alpha at byte offset (j
            // * Width + i) * 4 from the current SrcPtr. It returns the smallest distance among
            // reads above 外发光透明度, and 100 means no such read.
            double min = 100;
            for (int x = -iLen; x <= iLen; x++)
            {
                int i = x + cx; //检查遍历到的像素点的X
                if (i < 0 || i >= Width) continue;
                for (int y = -iLen; y <= iLen; y++)
                {
                    int j = y + cy;//检查遍历到的像素点的Y
                    if (j < 0 || j >= Height) continue;

                    double d = Math.Sqrt(x * x + y * y);
                    if (d >= Len) continue;

					//注意数值的排列规则
					var alpha = GetColor((j * Width + i) * 4).A;

					if (alpha <= 外发光透明度)
						continue;
                    if (d < min)
                        min = d;
                }
            }
            return min;
        }

		/// <summary>描边效果</summary>
        public static Bitmap 描边效果(Bitmap bmp, Color color, float 边缘宽度)
        {
            // Widths of 1 or less are rejected: Gbl.Break gets a message, and the input bitmap
            // itself, not a copy, is returned.
            if (边缘宽度 <= 1)
            {
                Gbl.Break("描边宽度不能设置为" + 边缘宽度);
                return bmp;
            }

            iLen = (int)边缘宽度;
            Len = 边缘宽度;
            // c is the squared width. Unlike the glow, v below is not normalised, so every target
            // with v of 1 or more gets the full colour and only a rim where 0 < v < 1 fades.
            // Example: width 2.2 gives c = 4.84, and offset (0,2) gets v = 0.84, alpha 214.
            var c = 边缘宽度 * 边缘宽度;
            Width = bmp.Width;
            Height = bmp.Height;
            ObjWidth = Width + 2 * iLen;
            ObjHeight = Height + 2 * iLen;
            var objRect = new Rectangle(0, 0, ObjWidth, ObjHeight);
            var objBmp = new Bitmap(ObjWidth, ObjHeight);
            Gbl.Assert(objBmp.PixelFormat == bmp.PixelFormat);

            var srcData = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            var objSrc = objBmp.LockBits(objRect, ImageLockMode.WriteOnly, bmp.PixelFormat);
            var bytesPerRow = Math.Abs(srcData.Stride);

            SrcPtr = srcData.Scan0;
            // Same placement as the glow: source (x, y) at result (x + iLen, y + iLen), with a row
            // skip of 8 * iLen bytes.
            ObjPtr = new IntPtr(objSrc.Scan0.ToInt64() + ((iLen * ObjWidth) + iLen) * 4);

            for (int y = 0; y < Height; y++, ObjPtr = new IntPtr(ObjPtr.ToInt64() + 8 * iLen))
            {
                for (int x = 0; x < Width; x++)
                {
                    var pixel = GetColor();
                    // Pixels under 描边透明度 are dropped; pixels at or above it are copied and spread
                    // the stroke.
                    if (pixel.A < 描边透明度)
                        goto nextX;
                    SetColor(pixel);

                    for (int j = -iLen; j <= iLen; j++)
                    {
                        float lj = j * j;
                        var objY = y + j;
                        var offsetY = j * ObjWidth * 4;

                        for (int i = -iLen; i <= iLen; i++)
                        {
                            var v = c - ((float)i * i + lj);
                            if (v <= 0) continue;

							// 不在原图范围内
							var offset = offsetY + i * 4;

							if (objY >= 0 && objY < Height)
							{
								var nX = x + i;
								// The offset is relative to the current source pixel; targets on a
								// source pixel at or above the threshold are skipped, so the
								// stroke covers only area outside the shape.
								if (nX >= 0 && nX < Width && GetColor((j * Width + i) * 4).A >= 描边透明度) continue;
							}

                            // Writes overwrite rather than take a maximum, so where discs overlap,
                            // the last pixel visited decides the alpha.
                            SetColor(v >= 1 ? color : 
								Color.FromArgb((int)(v * 255), (int)color.R, (int)color.G, (int)color.B), offset);
                        }
                    }

                    nextX:
                    SrcPtr = new IntPtr(SrcPtr.ToInt64() + 4);
                    ObjPtr = new IntPtr(ObjPtr.ToInt64() + 4);
                }
            }
            objBmp.UnlockBits(objSrc);
            bmp.UnlockBits(srcData);

            return objBmp;
        }
		#endregion
		#region -----浮雕＋雕刻-----

		public static Bitmap 浮雕效果(Bitmap bmp)
		{
            // Radius 5, and the result is the same size as the source, so both pointers advance in
            // step with no row skip.
            Len = 5;
            iLen = (int)Len;

            Width = ObjWidth = bmp.Width;
            Height = ObjHeight = bmp.Height;

            var objRect = new Rectangle(0, 0, ObjWidth, ObjHeight);
            var objBmp = new Bitmap(ObjWidth, ObjHeight);
            Gbl.Assert(objBmp.PixelFormat == bmp.PixelFormat);

            var srcData = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            var objSrc = objBmp.LockBits(objRect, ImageLockMode.WriteOnly, bmp.PixelFormat);
            var BytesPerRow = Math.Abs(srcData.Stride);

            SrcPtr = srcData.Scan0;
            ObjPtr = objSrc.Scan0;
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    var pixel = GetColor();
                    // Pixels under 浮雕透明度 are copied unchanged; shape pixels are shifted by the
                    // value from Calc浮雕.
                    if (pixel.A < 浮雕透明度)
                    {
						SetColor(pixel);
                        goto nextX;
                    }

                    var d = Calc浮雕(x, y);

					if (d == 0) { SetColor(pixel); goto nextX; }

					// The signed shift is added to all three colour channels, clamped to 0..255,
					// with alpha kept; a positive shift brightens and a negative one darkens.
					var dd = (int)(d * 255);
					if (dd > 0)
						SetColor(pixel.A, Math.Min(255, pixel.R + dd), Math.Min(255, pixel.G + dd), Math.Min(255, pixel.B + dd));
					else
						SetColor(pixel.A, Math.Max(0, pixel.R + dd), Math.Max(0, pixel.G + dd), Math.Max(0, pixel.B + dd));
					nextX:
                    SrcPtr = new IntPtr(SrcPtr.ToInt64() + 4);
                    ObjPtr = new IntPtr(ObjPtr.ToInt64() + 4);
                }
            }
            objBmp.UnlockBits(objSrc);
            bmp.UnlockBits(srcData);

            return objBmp;
        }

		public static Bitmap 雕刻效果(Bitmap bmp)
		{
			// Same as 浮雕效果 but with radius 3 and the shift's sign flipped, so edges that 浮雕效果
			// brightens are darkened here, and the other way round.
			Len = 3 ;
			iLen = (int)Len;

			Width = ObjWidth = bmp.Width;
			Height = ObjHeight = bmp.Height;

			var objRect = new Rectangle(0, 0, ObjWidth, ObjHeight);
			var objBmp = new Bitmap(ObjWidth, ObjHeight);
			Gbl.Assert(objBmp.PixelFormat == bmp.PixelFormat);

			var srcData = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
			var objSrc = objBmp.LockBits(objRect, ImageLockMode.WriteOnly, bmp.PixelFormat);
			var BytesPerRow = Math.Abs(srcData.Stride);

			SrcPtr = srcData.Scan0;
			ObjPtr = objSrc.Scan0;
			for (int y = 0; y < Height; y++)
			{
				for (int x = 0; x < Width; x++)
				{
					var pixel = GetColor();
					if (pixel.A < 浮雕透明度)
					{
						SetColor(pixel);
						goto nextX;
					}

					var d = Calc浮雕(x, y);

                    if (d == 0) { SetColor(pixel); goto nextX; }

                    var dd = (int)(d * 255) * -1;
					if (dd > 0)
						SetColor(pixel.A, Math.Min(255, pixel.R + dd), Math.Min(255, pixel.G + dd), Math.Min(255, pixel.B + dd));
					else if (dd < 0)
						SetColor(pixel.A, Math.Max(0, pixel.R + dd), Math.Max(0, pixel.G + dd), Math.Max(0, pixel.B + dd));
					nextX:
					SrcPtr = new IntPtr(SrcPtr.ToInt64() + 4);
					ObjPtr = new IntPtr(ObjPtr.ToInt64() + 4);
				}
			}
			objBmp.UnlockBits(objSrc);
			bmp.UnlockBits(srcData);

			return objBmp;
		}

		/// <summary>
		/// Scores the transparent surroundings of (cx, cy) by direction. Each offset within iLen
		/// counts if it lies outside the bitmap, or inside it with alpha at most 160, and its
		/// weight is divided by its distance. Offsets on the upper-left side of the line y = -x
		/// feed dwright, which keeps the largest value; the others feed dwbottom, which keeps the
		/// most negative.
		/// </summary>
		static double Calc浮雕(int cx, int cy)
		{
			double dwtop = 0;
			double dwright = 0;
			double dwbottom = 0;

			for (int x = -iLen; x <= iLen; x++)
			{
				int i = x + cx; //检查遍历到的像素点的X
				for (int y = -iLen; y <= iLen; y++)
				{
					int j = y + cy; //检查遍历到的像素点的Y
					var dis = Math.Sqrt(x * x + y * y);
					if (i >= 0 && i < Width && j >= 0 && j < Height)
                    {
                        if (GetColor((y * Width + x) * 4).A > 160) continue;
                        if (dis == 0) continue;
                    }

					// j1 is the offset's angle as a fraction of pi, in -0.5..0.5; with y = 0 the
					// division gives an infinity, and j1 becomes ±0.5.
					var j1 = Math.Atan((double)x / y) / Math.PI;
					if (y < -x)
					{
						if (j1 < -0.25) j1 = -0.5 - j1;
						// The weight peaks at 1 for the diagonal up-left direction and drops to
						// 0.5 straight left or straight up. Example: a transparent pixel at
						// (-1,-1) scores 1 / 1.414 ≈ 0.707, which the final scaling turns into ≈
						// 1, a full 255 brighten.
						dwtop = (1 - Math.Abs(0.25 - j1) * 2) / dis;
						if (dwright < dwtop) dwright = dwtop;
					}
					else
					{
						// Mirror case: the weight is negative and reaches -1 for the diagonal
						// down-right direction; only values below the current dwbottom replace it.
						dwtop = (Math.Abs(0.25 - j1) * 2 - 1) / dis;
						if (dwbottom > dwtop) dwbottom = dwtop;
					}
				}
			}
			// With only one side found, that side is returned scaled by 1.414. With both found,
			// they cancel to 0 when their sum is under 0.3 in size, and otherwise the stronger one
			// wins.
			if (dwright == 0)
			{
				if (dwbottom == 0) return 0;
				return dwbottom * 1.414;
			}
			else if (dwbottom == 0)
			{
				return dwright * 1.414;
			}
			else if (Math.Abs(dwright + dwbottom) < 0.3)
            {
                return 0;
            }
            else if (dwright > -dwbottom)
            {
                return dwright * 1.414;
            }
            else
            {
                return dwbottom * 1.414;
            }
		}

		#endregion
		#endregion
	}
}
