/*
 * A move extends SetupMove with the stones it captured, the Ko point it created and the Ko that
 * stood before it (OrgKo). StoneBoard.CreateMove fills these in, and UndoMove reads them back to
 * restore the board. A move can be built from a point and colour, from an SgfStd record, or parsed
 * from text.
 */
using System;
using System.Collections.Generic;

namespace BelsaVo.Sgf.Wq
{
	/// <summary>
	/// 表示一步着手。
	/// 另外，见 SetupMove，这是一个单纯的摆子类。
	/// </summary>
	public class Move : SetupMove
	{
		/// <summary>
		/// 如果有其他颜色的棋点被吃，则这个棋点集合表示这些被吃的棋子。<br />
		/// 当走棋时（当走着手时， St != ST.空)，下面构造函数构造这些棋点。<br />
		/// 当撤销走棋时（当退着手时， St == ST.空)，由构造调用者给出这些棋点，参见构造 Move(SgfStd std)。
		/// </summary>
		public Group Prisoners;

		public Move Clone()
		{
			// MemberwiseClone would share the Prisoners list, so the clone gets its own copy of
			// it.
			Move r = (Move)MemberwiseClone();
			if (Prisoners != null) r.Prisoners = Prisoners.Clone();
			return r;
		}

		/// <summary>
		/// 有时候，一步棋的下法会产生一个劫的局面，这时，这步棋就是劫。<br />
		/// - 劫是不构成着手（是被吃子，而下到被吃子的位置上的那一个棋点）。<br />
		/// - non-SGF只能从头走子，而产生劫的着手，直接将劫的位置进行显示，<br />
		///   而直接保存了这个着手的SGF，则产生劫的着手是以普通着手的形式出现的，<br />
		///   以WQEditor格式读取SGF，将显示得到的劫的位置。因而，才增加了这个属性。
		/// </summary>
		public XY Ko = XY.Pass;

		/// <summary>
		/// OrgKo is the board's Ko before this move; StoneBoard.UndoMove puts it back.
		/// </summary>
		public XY OrgKo = XY.Pass;

		public Move() { }

		public Move(XY xy)
		{
			Xy = xy;
			// With St = 空, CreateMove and UndoMove treat the move as removing a stone rather than
			// playing one.
			St = ST.空;
		}

		public Move(XY xy, ST st)
		{
			Xy = xy;
			St = st;
		}

		public Move(SgfStd std)
		{
			Xy = std.Xy;
			St = (ST)std.Color;
			Ko = std.Ko;
			if (std.HasPrisoner)
			{
				// Here the prisoner group's St is the mover's colour; UndoMove restores captured
				// stones as the opposite colour.
				Prisoners = new Group(St);
				Prisoners.AddRange(std.Prisoners);
			}
		}

		public bool HasPrisoner
		{
			get { return Prisoners != null; }
		}

		public bool HasKo
		{
			get { return !Ko.IsPass; }
		}

		/// <summary>
		/// 局面看图时，从studient机端传送过来的步骤，由教练机解析。
		/// </summary>
		public static Move Parse(string text)
		{
			int a = text.IndexOf('(');
			// Anything from '(' onward is cut off, such as the "(提子:…)" suffix that ToString adds,
			// but only when '(' is not the first character.
			if (a > 0) text = text.Substring(0, a);
			string p0 = text.Substring(0, 1);
			// The first character 黑/B means black and 白/W means white; anything else gives 空. The
			// rest of the text is parsed as the point.
			ST st = p0 == "黑" || p0 == "B" ? ST.黑 : (p0 == "白" || p0 == "W" ? ST.白 : ST.空);
			XY xy = XY.Parse(text.Substring(1));
			return new Move(xy, st);
		}

		public override string ToString()
		{
			string buf = base.ToString();
			if (HasPrisoner) buf += "(提子:" + Prisoners.Join(null, ",") + ")";
			return buf;
		}
	}
}
