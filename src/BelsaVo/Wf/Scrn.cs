/*
 * Computes where to place a 1280×800 reference layout inside a given client size and how much to
 * scale it, and supplies window border sizes for windowed mode.
 */
using System.Drawing;
using System.Windows.Forms;
using BelsaVo;

namespace BelsaVo.Wf
{
	public class Scrn
	{
		/// <summary>
		/// 1160 is the reference width minus a 60-unit margin on each side that may be cropped.
		/// </summary>
		public const int Width_Min = 1280 - 60 * 2;
		public const int Width_Std = 1280;
		public const int Height_Std = 800;

		public static float MaximizeScaleX = 1.1382f;
		public static float MaximizeScaleY = 1.162f;

		public static bool IsPortrait = false;//剔除竖屏模式    

		protected static Rectangle GetScreenBounds()
		{
			Rectangle r1 = Screen.GetBounds(Mts.MainForm);
			return IsPortrait ? new Rectangle(r1.Location, r1.Size) : r1;
		}

		protected static Rectangle GetWorkingArea()
		{
			Rectangle r1 = Screen.GetWorkingArea(Mts.MainForm);
			return IsPortrait ? new Rectangle(r1.Location, r1.Size) : r1;
		}

		public static int 窗体模式ExtraWidth
		{
			get
			{
				return SystemInformation.FixedFrameBorderSize.Width * 2;
			}
		}

		public static int 窗体模式ExtraHeight
		{
			get
			{
				return SystemInformation.FixedFrameBorderSize.Height * 2 + SystemInformation.CaptionHeight;
			}
		}

		public static Point 获取最合适的显示区域_允许拉伸(out float scaleX, out float scaleY, Size clientSize)
		{
			Point realClientLocation = new Point(0, 0);

			// A client narrower than 1160:800 scales each axis separately, caps the vertical
			// stretch and shifts left by the scaled margin. For example, 1160×1000 gives scaleX 1,
			// scaleY capped from 1.25 to 1.162, Y = Gbl.Round(35.2) and X = -60.
			if (Width_Min * clientSize.Height > Height_Std * clientSize.Width)
			{
				scaleX = clientSize.Width / (float)Width_Min;
				scaleY = clientSize.Height / (float)Height_Std;

				float maxScaleY = scaleX * MaximizeScaleY;

				if (scaleY > maxScaleY)
				{
					realClientLocation.Y = Gbl.Round((clientSize.Height - maxScaleY * Height_Std) / 2.0f);
					scaleY = maxScaleY;
				}

				realClientLocation.X = (int)(-60.0f * scaleX);
			}
			else if (Width_Std * clientSize.Height < Height_Std * clientSize.Width)
			{
				// A client wider than 1280:800 caps the horizontal stretch at 1.1382 times scaleY
				// and centers horizontally.
				scaleX = clientSize.Width / (float)Width_Std;
				scaleY = clientSize.Height / (float)Height_Std;

				float maxScaleX = scaleY * MaximizeScaleX;

				if (scaleX > maxScaleX)
				{
					realClientLocation.X = Gbl.Round((clientSize.Width - maxScaleX * Width_Std) / 2.0f);
					scaleX = maxScaleX;
				}
			}
			else
			{
				// For ratios between 1.45 and 1.6, the scale is uniform and set by height, so X is
				// zero or negative and the sides are cropped; 1400×900 gives scale 1.125 and X =
				// -20.
				scaleY = clientSize.Height / (float)Height_Std;
				scaleX = scaleY;

				realClientLocation.X = Gbl.Round((clientSize.Width - scaleX * Width_Std) / 2.0f);
			}

			return realClientLocation;
		}

		public static Point 获取最合适的显示区域_等比方式(out float scale, System.Drawing.Size clientSize)
		{
			Point realClientLocation = new Point(0, 0);

			// Uniform fit with bars. A client taller than 16:10 fits the width and centers
			// vertically, so 1280×1024 gives scale 1 and Y = 112; otherwise it fits the height and
			// centers horizontally.
			if (Width_Std * clientSize.Height > Height_Std * clientSize.Width)
			{
				scale = clientSize.Width / (float)Width_Std;
				realClientLocation.Y = (int)((clientSize.Height - scale * Height_Std) / 2.0f);
			}
			else if (Width_Std * clientSize.Height < Height_Std * clientSize.Width)
			{
				scale = clientSize.Height / (float)Height_Std;
				realClientLocation.X = (int)((clientSize.Width - scale * Width_Std) / 2.0f);
			}
			else
			{
				scale = clientSize.Height / (float)Height_Std;
				realClientLocation.X = (int)((clientSize.Width - scale * Width_Std) / 2.0f);
			}

			return realClientLocation;
		}
	}
}
