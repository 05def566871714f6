/*
 * Encodes a freehand stroke (a list of points) as compact text and decodes it back, at a precision
 * of 0.01 units. Each value is written as two base-60 digits, one character each, through
 * Gbl.SetN60 and read back with Gbl.GetN60. The first point is stored absolutely in four
 * characters. Every later point is stored as a delta from the previous one: two characters when
 * small, or '*' plus four characters when large. When consecutive small deltas lie on one line,
 * they are merged into a single token. The merge state lives in the static LastDelta, which
 * PointListToSgfText resets at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BelsaVo 
{ 
/// <summary>
/// 手绘点列表与sgf文本的转换支持类。
/// </summary>
public static class FreehandHelper {
	/// <summary>
	/// 转变坐标为sgf文本。
	/// </summary>
	static string PointTo第一个坐标( PointF pt )
	{
		// Convert.ToInt32 rounds to the nearest hundredth; e.g. (1.23, 4.5) gives x=123 → digits
		// 2,3 and y=450 → digits 7,30.
		int x = Convert.ToInt32( pt.X * 100 );
		int y = Convert.ToInt32( pt.Y * 100 );

		int x60 = x / 60;
		int x60r	 = x % 60;

		int y60 = y / 60;
		int y60r	 = y % 60;

		return Gbl.SetN60( x60 ).ToString() + Gbl.SetN60( x60r ).ToString() + Gbl.SetN60( y60 ).ToString() + Gbl.SetN60( y60r ).ToString();
	}

	static PointF 第一个坐标ToPoint( string sgf )
	{
		// Reads the four fixed characters written by PointTo第一个坐标; e.g. digits 2,3 give
		// 2*60+3=123, which is 1.23.
		int x = Gbl.GetN60( sgf[ 0 ] ) * 60 + Gbl.GetN60( sgf[ 1 ] );
		int y = Gbl.GetN60( sgf[ 2 ] ) * 60 + Gbl.GetN60( sgf[ 3 ] );

		return new PointF( x/100f, y/100f );
	}

	static PointF 相对坐标ToPoint( ref int ptr, string sgf, PointF last )
	{
		// A '*' marks a five-character large delta; any other character is the X half of a
		// two-character small delta.
		char dx = sgf[ ptr++ ];

		if ( dx == '*' )
		{
			int dx60	= Gbl.GetN60( sgf[ ptr++ ] );
			int dx60r		= Gbl.GetN60( sgf[ ptr++ ] );
			int dxCode = dx60 * 60 + dx60r;

			int dy60	= Gbl.GetN60( sgf[ ptr++ ] );
			int dy60r		= Gbl.GetN60( sgf[ ptr++ ] );
			int dyCode = dy60 * 60 + dy60r;

			// 1799 (29*60+59) is the offset added by the encoder, so codes 0..3599 map to deltas
			// -17.99..+18.00.
			return new PointF( last.X + ( dxCode - 1799 )/100f, last.Y + ( dyCode - 1799 )/100f );
		}

		// Small deltas were stored with +29, so digit 0..59 maps back to -0.29..+0.30.
		return new PointF( last.X + ( Gbl.GetN60(dx) - 29 )/100f, last.Y + ( Gbl.GetN60(sgf[ ptr++ ]) - 29 )/100f );
	}

	/// <summary>
	/// Merges only when the new step has the same sign on each axis and the same slope as the
	/// pending delta (cross product zero), and the sum stays in the small range (-30,30]. E.g.
	/// pending (2,1) plus (4,2) becomes (6,3). On overflow, LastDelta is cleared.
	/// </summary>
	static bool 可以合并两个相对坐标( int dx, int dy )
	{
		if ( LastDelta.IsEmpty )		return false;
		if ( LastDelta.X * dx < 0 )		return false;
		if ( LastDelta.Y * dy < 0 )		return false;

		if ( LastDelta.X * dy != LastDelta.Y * dx )	// 不同斜率
			return false;

		LastDelta = new Point( LastDelta.X + dx, LastDelta.Y + dy );
		if ( LastDelta.X > -30 && LastDelta.X <= 30 && LastDelta.Y > -30 && LastDelta.Y <= 30 )
		{
			return true;
		}
		LastDelta = Point.Empty;
		return false;
	}

	/// <summary>
	/// Holds the summed delta of the last small token written, or Point.Empty when the last token
	/// cannot be extended. Because a (0,0) delta also equals Point.Empty, it blocks the next merge.
	/// </summary>
	static Point LastDelta;

	/// <summary>
	/// 转换点列表为sgf文本。
	/// </summary>
	public static string PointListToSgfText( List<PointF> list )
	{
		// A stroke needs at least two points; otherwise the method returns null.
		if ( list.Count < 2 )
		{
			Gbl.Break();
			return null;
		}

		PointF lastPt = list[ 0 ];
		LastDelta = Point.Empty;

		// 第一个坐标
		string sgf = PointTo第一个坐标( lastPt );

		for ( int i = 1; i < list.Count; i++ )
		{
			PointF pt = list[ i ];

			int dx = Convert.ToInt32( ( pt.X - lastPt.X ) * 100 );
			int dy = Convert.ToInt32( ( pt.Y - lastPt.Y ) * 100 );

			string dxdy;
			if ( dx > -30 && dx <= 30 && dy > -30 && dy <= 30 )
			{
				if ( 可以合并两个相对坐标( dx, dy ) )
				{
					dxdy = Gbl.SetN60( LastDelta.X + 29 ).ToString() + Gbl.SetN60( LastDelta.Y + 29 ).ToString();
					// Drops the last two characters (the previous small token) and writes the
					// merged delta in its place, so collinear intermediate points are not kept.
					sgf = sgf.Substring( 0, sgf.Length - 2 ) + dxdy;
				}
				else
				{
					dxdy = Gbl.SetN60( dx + 29 ).ToString() + Gbl.SetN60( dy + 29 ).ToString();

					LastDelta = new Point( dx, dy );
					sgf = sgf + dxdy;
				}
			}
			else
			{
				// Shifts the delta so that values from -1799 to 1800 fit in two base-60 digits;
				// e.g. dx=100 becomes 1899, giving digits 31,39.
				dx += 1799; dy += 1799;

				int dx60	= dx / 60;
				int dx60r		= dx % 60;

				int dy60	= dy / 60;
				int dy60r		= dy % 60;

				dxdy = "*" + Gbl.SetN60(dx60).ToString() + Gbl.SetN60(dx60r).ToString() + Gbl.SetN60(dy60).ToString() + Gbl.SetN60(dy60r).ToString();

				LastDelta = Point.Empty;
				sgf = sgf + dxdy;
			}

			lastPt	= pt;
		}

		return sgf;
	}

	public static PointF[] FromSgfText( string sgf )
	{
		List<PointF> ptList = new List<PointF>();

		PointF pt = 第一个坐标ToPoint( sgf );
		ptList.Add( pt );

		int ptr = 4;

		// Decoding advances ptr by two or five characters per point, mirroring the two token
		// forms.
		while ( ptr < sgf.Length )
		{
			PointF p = 相对坐标ToPoint( ref ptr, sgf, pt );
			ptList.Add( p );

			pt = p;
		}

		return ptList.ToArray();
	}
}
}
