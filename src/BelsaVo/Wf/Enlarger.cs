/*
 * Holds a fixed enlargement ratio and a large font for scaling pixel sizes; Int and Reduce scale
 * only while True is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelsaVo.Wf
{
	public static class Enlarger
	{
		public static System.Drawing.Font Font;

		static Enlarger()
		{
			// 5/3 rounded to two places gives 1.67.
			Ratio = float.Parse(Math.Round(5.0f / 3.0f, 2).ToString());

			Font = new System.Drawing.Font("宋体", 15f);

			if (Gbl.RunTime)
			{
				True = false;
			}
		}

		static private bool 根据用户桌面大小判断大字体()
		{
			Rectangle rect = Screen.PrimaryScreen.WorkingArea;

			if (rect.Width >= 1600)
				return true;

			if (rect.Width <= 1366)
				return false;

			return false;
		}

		public static float Ratio;
		public static bool True { get; private set; }

		public static SizeF Size
		{
			get
			{
				return new SizeF(Ratio, Ratio);
			}
		}

		/// <summary>
		/// With True set, 30 becomes Gbl.Round(50.1); Reduce divides by the ratio instead.
		/// </summary>
		public static int Int(int width)
		{
			return True ? Gbl.Round(width * Ratio) : width;
		}

		public static int Reduce(int width)
		{
			return True ? Gbl.Round(width / Ratio) : width;
		}
	}
}
