/*
 * Builds a pixel-sized Font from a comma-separated spec, using 1em = 16px, the default family 黑体
 * and Regular style for any parts left out.
 */
using System;
using System.Drawing;

namespace BelsaVo.Wf.Svg
{
	public static class Fonts
	{
		/// <summary>
		/// Examples: "2em" gives the default family at 32px; "Arial,B" gives Arial at 16px bold;
		/// "Arial,1.5em,I" gives Arial at 24px italic. With three or more parts the second is the
		/// size, the third is the style and any further parts are ignored. The "em" suffix test is
		/// case-sensitive.
		/// </summary>
		public static Font From(string fontName)
		{
			var ss = fontName.Split(',');
			float em = 1;
			string fam = "黑体";
			var style = FontStyle.Regular;
			if (ss.Length == 1)
			{
				if (ss[0].EndsWith("em"))
				{
					if (!float.TryParse(ss[0].Replace("em", ""), out em))
						Gbl.Exception("未能识别的字体：" + fontName);
				}
				else
				{
					fam = ss[0];
				}
			}
			else if (ss.Length == 2)
			{
				if (ss[0].EndsWith("em"))
				{
					if (!float.TryParse(ss[0].Replace("em", ""), out em))
						Gbl.Exception("未能识别的字体：" + fontName);
					style = GetFontStyle(ss[1]);
				}
				else if (ss[1].EndsWith("em"))
				{
					if (!float.TryParse(ss[1].Replace("em", ""), out em))
						Gbl.Exception("未能识别的字体：" + fontName);
					fam = ss[0];
				}
				else
				{
					style = GetFontStyle(ss[1]);
					fam = ss[0];
				}
			}
			else
			{
				if (!float.TryParse(ss[1].Replace("em", ""), out em))
					Gbl.Exception("未能识别的字体：" + fontName);
				style = GetFontStyle(ss[2]);
				fam = ss[0];
			}
			return new Font(fam, em * 16f, style, GraphicsUnit.Pixel);
		}
		/// <summary>
		/// Maps a single letter to a single style, so styles cannot be combined, and any other
		/// string gives Regular.
		/// </summary>
		private static FontStyle GetFontStyle(string s)
		{
			FontStyle r = FontStyle.Regular;
			switch (s)
			{
				case "B":
					r = FontStyle.Bold;
					break;
				case "I":
					r = FontStyle.Italic;
					break;
				case "S":
					r = FontStyle.Strikeout;
					break;
				case "U":
					r = FontStyle.Underline;
					break;
			}
			return r;
		}
	}
}
