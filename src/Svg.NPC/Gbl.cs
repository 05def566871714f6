/*
 * Extends Wf.Gbl with assignable sound hooks and float formatters using the current culture.
 * ToStr1 keeps at most one decimal (2.46 gives "2.5"), ToStr2 always two, and ToString2 produces
 * "(1.50,2.00)".
 */
using System;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing.Text;
using Aliyun.OSS;
using System.Security.Policy;
using System.Runtime.ExceptionServices;
using System.Management;

namespace BelsaVo.Wf.Svg
{
    public class Gbl : Wf.Gbl
    {
		public static Action PlayMouseOnEffect; //播放鼠标移动音
		public static Action PlayMouseClickEffect;
		public static string ToStr1(float f) => f.ToString("0.#");
		public static string ToStr2(float f) => f.ToString("0.00");
		public static string ToString2(PointF v2) => "(" + ToStr2(v2.X) + "," + ToStr2(v2.Y) + ")";
	}
}
