/*
 * Converts playing-strength scores between numbers, level indices and display texts, and computes
 * score changes after single games and across a whole event. Rank routes each call by its 项目
 * string: "中象" goes to RankX, "国象" goes to RankY, and anything else goes to the Go tables in
 * RankW. A game delta is a coefficient times the gap between result and an expected score, where
 * the coefficient shrinks with rating and with games played. Delta入门者调整 then reshapes the delta
 * for low scores. MakeDelta外围 reads "当前分" and "名次" from each PkElm, mixes a score-based and a
 * placing-based rate over a ±200 window, and writes "调整分" back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

using static BelsaVo.Gbl;

namespace BelsaVo
{
	public static class Rank
	{
		#region 等级积分的展示值
		
		/// <summary>
		/// 判断棋力评分是不是标准等级分（10级以上的整数）。
		/// </summary>
		public static bool Is标准等级分(decimal elo)
		{
			// True for any multiple of 100, including 0 and negative multiples.
			return elo % 100 == 0;
		}

		/// <summary>
		/// 计算棋力评分对应的标准等级分。
		/// </summary>
		public static decimal To标准等级分(decimal elo)
		{
			// Rounds half up to the nearest hundred by adding 50 and truncating: 1549 gives 1500
			// and 1550 gives 1600.
			return ((int)((elo + 50) / 100)) * 100;
		}

		#endregion
		
		#region 等级积分的计算方法

		/// <summary>
		/// 判断段位是不是和10级一样的无等级分状态。
		/// </summary>
		public static bool IsUnknown(string 项目, string txt)
		{
			// Any other 项目, null included, falls to the Go rules.
			switch (项目)
			{
				case "中象": return RankX.IsUnknown(txt);
				case "国象": return RankY.IsUnknown(txt);
				default    : return RankW.IsUnknown(txt);
			}
		}

		/// <summary>
		/// 判断等级分是不是和10级一样的无等级分状态。
		/// </summary>
		public static bool IsUnknown(string 项目, decimal elo)
		{
			switch (项目)
			{
				case "中象": return RankX.IsUnknown(elo);
				case "国象": return RankY.IsUnknown(elo);
				default    : return RankW.IsUnknown(elo);
			}
		}

		/// <summary>
		/// 计算等级分对应的等级。
		/// </summary>
		public static int Elo2Lv(string 项目, decimal elo)
		{
			switch (项目)
			{
				case "中象": return RankX.Elo2Lv(elo);
				case "国象": return RankY.Elo2Lv(elo);
				default    : return RankW.Elo2Lv(elo);
			}
		}

		/// <summary>
		/// 计算等级分对应的等级显示文本。
		/// </summary>
		public static string Elo2Text(string 项目, decimal elo)
		{
			switch (项目)
			{
				case "中象": return RankX.Elo2Text(elo);
				case "国象": return RankY.Elo2Text(elo);
				default    : return RankW.Elo2Text(elo);
			}
		}
		
		public static string Elo2Text标准(string 项目, decimal elo)
		{
			// Converts the score to a level first, then asks the selected ranking for that level's
			// standard text.
			return Lv2Text标准(项目, Elo2Lv(项目, elo));
		}

		/// <summary>
		/// 计算等级对应的等级显示文本。
		/// </summary>
		public static string Lv2Text(string 项目, int lv)
		{
			switch (项目)
			{
				case "中象": return RankX.Lv2Text(lv);
				case "国象": return RankY.Lv2Text(lv);
				default    : return RankW.Lv2Text(lv);
			}
		}

		public static string Lv2Text标准(string 项目, int lv)
		{
			switch (项目)
			{
				case "中象": return RankX.Lv2Text标准(lv);
				case "国象": return RankY.Lv2Text标准(lv);
				default    : return RankW.Lv2Text标准(lv);
			}
		}

		/// <summary>
		/// 返回等级对应的初始等级分。对于10级则返回1000。
		/// </summary>
		public static decimal Lv2Elo(string 项目, int lv)
		{
			switch (项目)
			{
				case "中象": return RankX.Lv2Elo(lv);
				case "国象": return RankY.Lv2Elo(lv);
				default    : return RankW.Lv2Elo(lv);
			}
		}

		/// <summary>
		/// 得到等级显示文本对应的等级。
		/// </summary>
		public static int Text2Lv(string 项目, string txt)
		{
			switch (项目)
			{
				case "中象": return RankX.Text2Lv(txt);
				case "国象": return RankY.Text2Lv(txt);
				default    : return RankW.Text2Lv(txt);
			}
		}

		/// <summary>
		/// 得到等级显示文本对应的等级分。
		/// </summary>
		public static decimal Text2Elo(string 项目, string txt)
		{
			switch (项目)
			{
				case "中象": return RankX.Text2Elo(txt);
				case "国象": return RankY.Text2Elo(txt);
				default    : return RankW.Text2Elo(txt);
			}
		}

		/// <summary>
		/// 计算上等级分。
		/// </summary>
		public static decimal Delta(string 项目, decimal myElo, decimal oppElo, string 结果字符, string 先后手, int 对局次数)
		{
			switch (项目)
			{
				case "中象": return RankX.Delta(myElo, oppElo, 结果字符, 先后手, 对局次数);
				case "国象": return RankY.Delta(myElo, oppElo, 结果字符, 先后手, 对局次数);
				// The Go overload takes no 先后手, so colour only matters for the two chess keys.
				default    : return RankW.Delta(myElo, oppElo, 结果字符, 对局次数);
			}
		}

		public static decimal Delta(decimal myElo, decimal oppElo, decimal 比赛结果, int 对局次数)
		{
			// Both ratings are floored at 70 only for the expectation and coefficient; the
			// unfloored myElo then drives Delta入门者调整.
			var my = Math.Max(7 * 10, myElo);
			var opp = Math.Max(7 * 10, oppElo);
			var delta = 计算Delta(my, opp, 对局次数, 比赛结果);
			Delta入门者调整(myElo, ref delta);
			return delta;
		}
		
		public static void Delta入门者调整(decimal myElo, ref decimal delta)
		{
			if (myElo >= 30.0m * 10) return;
			// Below 70 the delta is replaced so the new score lands exactly on 70 after a negative
			// delta and on 100 otherwise; for example, 50 with any loss gives +20.
			if (myElo < 7 * 10) delta = (delta < 0 ? 7 * 10 : 10.0m * 10) - myElo;
			else if (delta < 0)
			{
				// Between 70 and 300 a loss becomes a gain of 9 to 10: a runs from 0.5 for a tiny
				// loss to 1 for losses of 30 or more. For example, myElo 185 with delta -12 gives
				// a = 0.7 and 10 - 0.7 × 0.5 = 9.65, which rounds to even as 9.6.
				var a = ((3 * 10.0m) - Math.Max(-3 * 10, delta)) / (6 * 10);
				delta = Math.Round(1 * 10 - a * (myElo - 7 * 10) / (23 * 10), 1);
			}
		}
		
		public static void MakeDelta外围(string 项目, IEnumerable<PkElm> Players, bool is输出调试信息 = false)
		{
			// The whole batch is rejected before any player is written; an empty sequence passes
			// this check but makes Average throw.
			if (Players.Any(p => p.Decimal("当前分") < 70)) throw Gbl.Exception(null);
			
			var 总人数 = Players.Count();
			var 平均棋力 = Players.Average(p => p.Decimal("当前分"));
			
			foreach (var player in Players)
			{
				var 当前分 = player.Decimal("当前分");
				var 对局次数 = player.Int("对局次数C");
				var 名次 = player.Int("名次");
				// A 名次 of 0 is treated as second to last.
				if (名次 == 0) 名次 = 总人数 - 1;
				
				// 计算当前分率和名次率，得到区间比率。
				var 区间比率 = 计算区间比率(Players, player, 当前分, 名次, is输出调试信息);
				// The top three never get a negative ratio, so this step never takes points from
				// them.
				if (区间比率 < 0 && 名次 <= 3) 区间比率 = 0;
				if (is输出调试信息) player.SetDecimal("区间比率", Math.Round(区间比率, 6));
				
				// 计算修定的调整分 = 计算调整分 * 区间比率 * 比例流失率。
				var delta自动赠分 = 计算自动赠分(名次, 总人数, 区间比率);
				var delta损失比率 = 计算损失比率(项目, 当前分);
				if (区间比率 < 0 && delta自动赠分 > 5 * 10) delta自动赠分 = 5 * 10;
				// Example: rank 1 of 20 with ratio 0.5 and a Go score of 2750 (loss ratio 0.55)
				// gives 200 × 0.5 × 0.55 = 55.0.
				var delta = Math.Round(delta自动赠分 * 区间比率 * delta损失比率, 1);
				
				// 给予弱棋更多的赠分。
				delta = 计算弱棋和升段赠分(当前分, 名次, 平均棋力, delta);
				
				// Scores here are already at least 70, so only the 70–300 loss branch can apply.
				Delta入门者调整(当前分, ref delta);
				
				player.SetDecimal("调整分", delta);
			}
		}

		private static decimal 计算Delta(decimal my, decimal opp, int 对局次数, decimal 比赛结果)
		{
			var 赢棋预期 = 计算赢棋预期(my, opp);
			// For example, a rating of 1500 after 3 games gives a coefficient of 30 + 7 = 37. A Go
			// win (1.1) against 1700 (expectation 0.240) then yields 37 × 0.86 ≈ 31.8.
			var 改分系数 = 45 - my / 100;
			改分系数 += 10 - Math.Min(10, 对局次数);
			return Math.Round(改分系数 * (比赛结果 - 赢棋预期), 1);
		}
		
		private static decimal 计算赢棋预期(decimal my, decimal opp)
		{
			var 等级差 = (double)(opp - my) / 400;
			// The gap is capped at 1200 points either way, keeping the expectation between about
			// 0.001 and 0.999.
			if (等级差 > 3) 等级差 = 3;
			else if (等级差 < -3) 等级差 = -3;
			return 1 / (1 + (decimal)Math.Pow(10, 等级差));
		}

		private static decimal 计算区间比率(IEnumerable<PkElm> Players, PkElm player, decimal 当前分, int 名次, bool is输出调试信息)
		{
			// The window holds players strictly within 200 of this score, which includes the
			// player itself, so the averages below never see an empty set.
			var 区间宽度 = 200;
			var max = 当前分 + 区间宽度;
			var min = 当前分 - 区间宽度;
			var d比我高 = Players.Count(p => p.Decimal("当前分") >= max);
			var d比我低 = Players.Count(p => p.Decimal("当前分") <= min);
			var Players区间 = Players.Where(p => p.Decimal("当前分") > min && p.Decimal("当前分") < max);
			var A = 计算当前分率(Players区间, 当前分);
			var B = 计算名次率(Players区间, 名次);
			// A player placing ahead of that many clearly stronger players is pulled toward 1 by
			// the share outplaced: with 4 stronger players and 名次 1, A = 0.4 moves three quarters
			// of the way to 0.85.
			if (名次 < d比我高)
			{
				A += (1 - A) * Math.Max(0, d比我高 - 名次) / d比我高;
				B += (1 - B) * Math.Max(0, d比我高 - 名次) / d比我高;
			}
			if (is输出调试信息)
			{
				player.SetDecimal("当前分率", Math.Round(A, 6));
				player.SetDecimal("名次率", Math.Round(B, 6));
			}
			var x = 计算综合指标(A, B);
			// Maps the 0–1 index onto -0.9..1.0, so 0.5 gives 0.05 and anything under about 0.474
			// is negative.
			return x * 1.9m - 0.9m;

		}
		
		private static decimal 计算当前分率(IEnumerable<PkElm> Players, decimal 当前分)
		{
			var range = 200;
			var current = Players.Average(p => p.Decimal("当前分"));
			var x = (double)(当前分 - current) / (double)range;
			// A logistic on the gap to the window average on a 200-point scale. A score 100 above
			// the average gives about 0.240, so a stronger score lowers this rate.
			return 1 / (1 + (decimal)Math.Pow(10, x));
		}
		private static decimal 计算名次率(IEnumerable<PkElm> Players, int 名次)
		{
			var a = Players.Count(p => p.Int("名次") < 名次); // 名次比我高的
			var b = Players.Count(p => p.Int("名次") == 名次); // 和我名次一样的
			var n = a + (b + 1) / 2.0; // 我的平均排位
			var 总数 = Players.Count();
			// x runs from near -1 for the leader to near +1 for the last; with 5 players the sole
			// leader gets -0.8 and a rate of about 0.863, while the last gets about 0.137.
			var x = (2.0 * n - 总数 - 1) / 总数;
			if (x > 4) x = 4;
			else if (x < -4) x = -4;
			return 1 / (1 + (decimal)Math.Pow(10, x));
		}
		
		private static decimal 计算综合指标(decimal A, decimal B)
		{
			// After the swap, A is the smaller rate and B the larger.
			if (A > B) Swap(ref A, ref B);
			if (A <= 0.1m)
			{
				if (B >= 0.9m)
				{
					return (A + B) / 2;
				}
				else
				{
					// One rate very low and the other not very high damps the average by
					// 10·A·B/0.9: A 0.05 and B 0.6 give 0.108 instead of 0.325.
					var player名次越高越发奖 = (A + B) / 2;
					var 按指标差例减 = A * 10 * (B / 0.9m) * player名次越高越发奖;
					return 按指标差例减;
				}
			}
			else
			{
				if (B >= 0.9m)
				{
					// The mirror case pushes toward 1: A 0.5 and B 0.95 give about 0.924 instead
					// of 0.725.
					var player名次越高越扣分 = 1 - (A + B) / 2;
					var 按指标差例加 = 1 - (1 - B) * 10 * ((1 - A) / 0.9m) * player名次越高越扣分;
					return 按指标差例加;
				}
				else
				{
					var player名次越高越发奖 = (A + B) / 2;
					return player名次越高越发奖;
				}
			}
		}
		
		private static decimal 计算自动赠分(int 名次, int 总人数, decimal 区间比率)
		{
			// Table gifts need 名次 of at most 8, below a quarter of the field by integer division,
			// and a non-negative ratio; everyone else gets 50. With fewer than 8 players the
			// quarter is at most 1, so all get 50, and with 20 players only ranks 1–4 use the
			// table. A 名次 below 1 that passes these tests reaches the throw.
			if (名次 > 8 || 名次 >= 总人数 / 4 || 区间比率 < 0) return 5 * 10;
			else switch (名次)
			{
				case 1: return 20 * 10;
				case 2: return 15 * 10;
				case 3: return 12 * 10;
				case 4: return 10 * 10;
				case 5: return  9 * 10;
				case 6: return  8 * 10;
				case 7: return  7 * 10;
				case 8: return  6 * 10;
				default: throw Gbl.Exception(null);
			}
		}
		
		private static decimal 计算损失比率(string 项目, decimal 当前分)
		{
			// Chess keys fade between 1000 and 1700; all others fade between 2000 and 3500.
			return 项目.In("中象", "国象") ? 计算调整比率(1000, 1700, 当前分) : 计算调整比率(2000, 3500, 当前分);
		}
		
		private static decimal 计算调整比率(decimal from, decimal to, decimal 当前分)
		{
			if (当前分 <= from) return 1;
			else if (当前分 >= to) return 0.1m;
			else
			{
				// Linear from 1 at from down to 0.1 at to; 2750 between 2000 and 3500 gives 0.1 +
				// 0.5 × 0.9 = 0.55.
				var x = 1.0m - (当前分 - from) / (to - from);
				return (0.1m + x * 0.9m);
			}
		}
		
		private static decimal 计算弱棋和升段赠分(decimal 当前分, int 名次, decimal 平均棋力, decimal delta)
		{
			if (delta <= 0) return delta;
			var d弱棋 = 平均棋力 - 当前分;
			// Only positive deltas of players at least 200 below the field average are raised, by
			// a thousandth per point of gap: 300 below turns 40 into 52.0.
			if (d弱棋 < 20 * 10) return delta;
			return Math.Round(delta * (1 + d弱棋 / 1000), 1);
		}

		#endregion
	}

	/// <summary>
	/// Go thresholds step by 60 from 100 to 700, by 80 up to 1100, then by 100 up to 3300.
	/// </summary>
	public static class RankW
	{
		#region 围棋等级称号胜负待定积分点

		public const int Elo25级 = 1 * 100;
		public const int Elo24级 = 1 * 160;
		public const int Elo23级 = 1 * 220;
		public const int Elo22级 = 1 * 280;
		public const int Elo21级 = 1 * 340;
		public const int Elo20级 = 1 * 400;
		public const int Elo19级 = 1 * 460;
		public const int Elo18级 = 1 * 520;
		public const int Elo17级 = 1 * 580;
		public const int Elo16级 = 1 * 640;
		public const int Elo15级 = 1 * 700;
		public const int Elo14级 = 1 * 780;
		public const int Elo13级 = 1 * 860;
		public const int Elo12级 = 1 * 940;
		public const int Elo11级 = 1 * 1020;
		public const int Elo10级 = 1 * 1100;
		public const int Elo9级 = 1 * 1200;
		public const int Elo8级 = 1 * 1300;
		public const int Elo7级 = 1 * 1400;
		public const int Elo6级 = 1 * 1500;
		public const int Elo5级 = 1 * 1600;
		public const int Elo4级 = 1 * 1700;
		public const int Elo3级 = 1 * 1800;
		public const int Elo2级 = 1 * 1900;
		public const int Elo1级 = 1 * 2000;
		public const int Elo1段 = 1 * 2100;
		public const int Elo2段 = 1 * 2200;
		public const int Elo3段 = 1 * 2300;
		public const int Elo4段 = 1 * 2400;
		public const int Elo5段 = 1 * 2500;
		public const int Elo6段 = 1 * 2600;
		public const int Elo7段 = 1 * 2700;
		public const int Elo8段 = 1 * 2800;
		public const int Elo9段 = 1 * 2900;
		public const int Elo10段 = 1 * 3000;
		public const int Elo11段 = 1 * 3100;
		public const int Elo12段 = 1 * 3200;
		public const int Elo13段 = 1 * 3300;

		public const decimal Unknown = 0;
		#endregion
		
		#region 围棋的等级称号索引

		/// <summary>
		/// Each index is its row position in 业余级别称号 plus one.
		/// </summary>
		public const int Lv25级 = 1;
		public const int Lv24级 = 2;
		public const int Lv23级 = 3;
		public const int Lv22级 = 4;
		public const int Lv21级 = 5;
		public const int Lv20级 = 6;
		public const int Lv19级 = 7;
		public const int Lv18级 = 8;
		public const int Lv17级 = 9;
		public const int Lv16级 = 10;
		public const int Lv15级 = 11;
		public const int Lv14级 = 12;
		public const int Lv13级 = 13;
		public const int Lv12级 = 14;
		public const int Lv11级 = 15;
		public const int Lv10级 = 16;
		public const int Lv9级  = 17;
		public const int Lv8级  = 18;
		public const int Lv7级  = 19;
		public const int Lv6级  = 20;
		public const int Lv5级  = 21;
		public const int Lv4级  = 22;
		public const int Lv3级  = 23;
		public const int Lv2级  = 24;
		public const int Lv1级  = 25;
		public const int Lv1段  = 26;
		public const int Lv2段  = 27;
		public const int Lv3段  = 28;
		public const int Lv4段  = 29;
		public const int Lv5段  = 30;
		public const int Lv6段  = 31;
		public const int Lv7段  = 32;
		public const int Lv8段  = 33;
		public const int Lv9段  = 34;
		public const int Lv10段 = 35;
		public const int Lv11段 = 36;
		public const int Lv12段 = 37;
		public const int Lv13段 = 38;
		#endregion
		
		#region 等级积分的展示值
		
		public static decimal Get新版等级分(decimal old)
		{

			// A piecewise-linear remap that meets the thresholds at each joint: -450 maps to 70,
			// 600 to 700 and 1100 to itself. For example, old 0 gives 70 + 450 × 0.6 = 340.
			if (old < -4.5m * 100) return 00;
			if (old <  6.0m * 100) return 7 * 10 + (old + 4.5m * 100) * 60 / Elo25级;
			if (old < Elo10级) return Elo15级 + (old - 6.0m * 100) * 80 / Elo25级;
			return old;
		}

		#endregion
		#region 等级积分的计算方法

		public static bool TryGet专业段位(string txt, out int lv)
		{
			// Matches whole row entries, so "3p", "三段" or "专业三段" give lv 3, and "专业阶段" gives 1.
			for (int i = 0; i < 专业级别称号.Length; i++) if (专业级别称号[i].Contains(txt))
				{
					lv = i + 1;
					return true;
				}
			lv = 0; return false;
		}
		
		/// <summary>
		/// 判断等级分是不是和10级一样的无等级分状态。
		/// </summary>
		public static bool IsUnknown(decimal elo)
		{
			// The valid range is 70 to 3399 inclusive.
			return elo < 70.0m || elo > 3399.0m;
		}

		/// <summary>
		/// 判断段位是不是和10级一样的无等级分状态。
		/// </summary>
		public static bool IsUnknown(string txt)
		{
			// Empty or unreadable texts become 0 in Text2Elo and so count as unknown.
			return txt == null || IsUnknown(Text2Elo(txt));
		}
		
		/// <summary>
		/// 判断等级分数是不是启蒙阶段。
		/// </summary>
		public static bool Is启蒙阶段(decimal elo)
		{
			// Stage bounds sit midway between neighbouring thresholds (430 between 400 and 460,
			// 740 between 700 and 780), matching the bands Elo2Lv uses.
			return elo >= 7 * 10 && elo < 43 * 10;
		}

		/// <summary>
		/// 判断等级分数是不是入门阶段。
		/// </summary>
		public static bool Is入门阶段(decimal elo)
		{
			return elo >= 43 * 10 && elo < 74 * 10;
		}

		/// <summary>
		/// 判断等级分数是不是初级阶段。
		/// </summary>
		public static bool Is初级阶段(decimal elo)
		{
			return elo >= 74 * 10 && elo < 115 * 10;
		}

		/// <summary>
		/// 判断等级分数是不是中级阶段。
		/// </summary>
		public static bool Is中级阶段(decimal elo)
		{
			return elo >= 115 * 10 && elo < 165 * 10;
		}

		/// <summary>
		/// 判断等级分数是不是高级阶段。
		/// </summary>
		public static bool Is高级阶段(decimal elo)
		{
			return elo >= 165 * 10 && elo < 205 * 10;
		}

		/// <summary>
		/// 判断等级分数是不是精英阶段。
		/// </summary>
		public static bool Is精英阶段(decimal elo)
		{
			// The elite stage runs to 3490, past the 3399 limit of IsUnknown.
			return elo >= 205 * 10 && elo < 349 * 10;
		}
		public static bool Is精英阶段(string txt)
		{
			return Is精英阶段(Text2Elo(txt));
		}

		/// <summary>
		/// 判断等级分数是不是入门阶段或更低棋力。
		/// </summary>
		public static bool Is入门阶段前(decimal elo)
		{
			return elo < 74 * 10;
		}

		/// <summary>
		/// 判断等级分数是不是业余级别。
		/// </summary>
		public static bool Is级位(decimal elo)
		{
			return elo >= 7 * 10 && elo < 205 * 10;
		}

		/// <summary>
		/// 判断等级分数是不是段位级别。
		/// </summary>
		public static bool Is段位(decimal elo)
		{
			return Is精英阶段(elo);
		}
		#endregion
		#region 等级分和等级称号的互转
		
		/// <summary>
		/// Each row holds the Chinese label, the threshold parsed by Lv2Elo, then lower- and
		/// upper-case short forms and stage labels. A stage's group label sits on its strongest
		/// row, so it maps to that level.
		/// </summary>
		public static string[][] 业余级别称号 = new string[][]
			{
				new[] { "25级", "100", "25k", "25K", "启蒙阶段 - 25级" },
				new[] { "24级", "160", "24k", "24K", "启蒙阶段 - 24级" },
				new[] { "23级", "220", "23k", "23K", "启蒙阶段 - 23级" },
				new[] { "22级", "280", "22k", "22K", "启蒙阶段 - 22级" },
				new[] { "21级", "340", "21k", "21K", "启蒙阶段 - 21级" },
				new[] { "20级", "400", "20k", "20K", "启蒙阶段 - 20级", "启蒙阶段(20-25级)" },

				new[] { "19级", "460", "19k", "19K", "入门阶段 - 19级" },
				new[] { "18级", "520", "18k", "18K", "入门阶段 - 18级" },
				new[] { "17级", "580", "17k", "17K", "入门阶段 - 17级" },
				new[] { "16级", "640", "16k", "16K", "入门阶段 - 16级" },
				new[] { "15级", "700", "15k", "15K", "入门阶段 - 15级", "入门阶段(15-19级)" },
				
				new[] { "14级", "780", "14k", "14K", "初级阶段 - 14级" },
				new[] { "13级", "860", "13k", "13K", "初级阶段 - 13级" },
				new[] { "12级", "940", "12k", "12K", "初级阶段 - 12级" },
				new[] { "11级", "1020", "11k", "11K", "初级阶段 - 11级" },
				new[] { "10级", "1100", "10k", "10K", "初级阶段 - 10级", "初级阶段(10-14级)" },

				new[] { "9级", "1200", "9k", "9K", "中级阶段 - 9级" },
				new[] { "8级", "1300", "8k", "8K", "中级阶段 - 8级" },
				new[] { "7级", "1400", "7k", "7K", "中级阶段 - 7级" },
				new[] { "6级", "1500", "6k", "6K", "中级阶段 - 6级" },
				new[] { "5级", "1600", "5k", "5K", "中级阶段 - 5级", "中级阶段(5-9级)" },

				new[] { "4级", "1700", "4k", "4K", "高级阶段 - 4级" },
				new[] { "3级", "1800", "3k", "3K", "高级阶段 - 3级" },
				new[] { "2级", "1900", "2k", "2K", "高级阶段 - 2级" },
				new[] { "1级", "2000", "1k", "1K", "高级阶段 - 1级", "高级阶段(1-4级)" },
				
				new[] { "1段", "2100", "1d", "1D", "精英阶段 - 1段" },
				new[] { "2段", "2200", "2d", "2D", "精英阶段 - 2段" },
				new[] { "3段", "2300", "3d", "3D", "精英阶段 - 3段" },
				new[] { "4段", "2400", "4d", "4D", "精英阶段 - 4段" },
				new[] { "5段", "2500", "5d", "5D", "精英阶段 - 5段" },
				new[] { "6段", "2600", "6d", "6D", "精英阶段 - 6段" },
				new[] { "7段", "2700", "7d", "7D", "精英阶段 - 7段" },
				new[] { "8段", "2800", "8d", "8D", "8d" },
				new[] { "9段", "2900", "9d", "9D", "9d" },
				new[] { "10段", "3000", "10d", "10D", "10d" },
				new[] { "11段", "3100", "11d", "11D", "11d" },
				new[] { "12段", "3200", "12d", "12D", "12d" },
				new[] { "13段", "3300", "13d", "13D", "13d" }
			};

		/// <summary>
		/// 专业2Elo derives scores from the row position rather than from the second column.
		/// </summary>
		public static string[][] 专业级别称号 = new string[][]
			{ new[] { "职业初段", "3991", "1p", "1P", "初段", "专业初段", "专业阶段" },
				new[] { "职业二段", "3992", "2p", "2P", "二段", "专业二段" },
				new[] { "职业三段", "3993", "3p", "3P", "三段", "专业三段" },
				new[] { "职业四段", "3994", "4p", "4P", "四段", "专业四段" },
				new[] { "职业五段", "3995", "5p", "5P", "五段", "专业五段" },
				new[] { "职业六段", "3996", "6p", "6P", "六段", "专业六段" },
				new[] { "职业七段", "3997", "7p", "7P", "七段", "专业七段" },
				new[] { "职业八段", "3998", "8p", "8P", "八段", "专业八段" },
				new[] { "职业九段", "3999", "9p", "9P", "九段", "专业九段" }
			};

		public static IEnumerable<string> Enum25级至1级
		{
			// Reversed so the highest kyu number comes first.
			get => (from i in Range(1, Lv1级) select i + "级").Reverse();
		}

		public static IEnumerable<string> Enum1d至13d
		{
			get => from i in Range(1, Lv13级) select i + "d";
		}

		public static IEnumerable<string> Enum25级至13d
		{
			get => Enum25级至1级.Union(Enum1d至13d);
		}
		
		public static int Elo2Lv(decimal elo)
		{
			// Each band is centred on its threshold. Below 700, steps are 60 wide from 70 (130
			// gives 2, 24级); up to 1100 they are 80 wide from 660 (740 gives 12, 14级); above that
			// they are 100 wide from 1050 (1150 gives 17, 9级).
			if (elo < 7 * 10) return 0;
			else if (elo < Elo15级) return 1 + ((int)elo - 7 * 10) / (6 * 10);
			else if (elo < Elo10级) return Lv15级 + ((int)elo - 660) / 80;
			else if (elo < Elo13段) return Lv10级 + ((int)elo - 1050) / 100;
			else return Lv13段;
		}

		public static string Elo2Text(decimal elo)
		{
			// Handled first because 3250–3299 still falls in the 12段 band of Elo2Lv.
			if (elo >= 3.25m * 1000) return "13d";
			var lv = Elo2Lv(elo);
			// Dan rows use the short column ("1d"); kyu rows use the Chinese label ("5级").
			return lv <= 0 ? null : 业余级别称号[lv - 1][lv >= Lv1段 ? 2 : 0];
		}
	
		public static string Elo2Text1(decimal elo)
		{
			if (!Is精英阶段(elo)) return Elo2Text(elo);
			// Lv16级 serves as the number 10: 2163 gives (2163 - 1950)/10 = 21.3, truncated to 21
			// and shown as "2.1d".
			int i = (int)((elo - 1950) / Lv16级);
			return (i / (decimal)Lv16级).ToString("0.0") + "d";
		}

		public static string Elo2Text标准(decimal elo)
		{
			return Lv2Text标准(Elo2Lv(elo));
		}

		public static string Lv2Text(int lv)
		{
			// Dan labels have 段 swapped for d, so index 26 gives "1d".
			return lv <= 0 ? null : 业余级别称号[lv - 1][0].Replace('段', 'd');
		}

		public static string Lv2Text段(int lv)
		{
			return lv <= 0 ? null : 业余级别称号[lv - 1][0];
		}

		public static string Lv2Text标准(int lv)
		{
			// Indices failing the Between check give null.
			return lv.Between(1, 业余级别称号.Length) ? 业余级别称号[lv - 1][2] : null;
		}

		public static decimal Lv2Elo(int lv)
		{
			// Indices above 38 clamp to 13段 (3300); zero or negative indices give 0.
			return lv <= 0 ? 0 : int.Parse(业余级别称号[ Math.Min(Lv13段, lv) - 1][1]);
		}

		public static int Text2Lv(string txt)
		{
			return Elo2Lv(Text2Elo(txt));
		}

		public static decimal Text2Elo(string txt)
		{
			var text = txt;
			#region 显示文本预处理
			if (string.IsNullOrEmpty(text)) return 0;
			decimal rst;
			// Plain numbers come back as they are, with no range check.
			if (decimal.TryParse(text, out rst)) return rst;
			int lv;
			// Any whole row entry matches, such as "5k" or "中级阶段 - 5级", returning that row's
			// threshold.
			if ((lv = getLv()) > 0) return Lv2Elo(lv);
			// Fractional dan text from Elo2Text1 has its dot third from the end; its number is
			// scaled by 100 over a base of 1950.
			if (text.EndsWith("d") && text.Length > 2 && text[text.Length - 3] == '.')
				return 1950m + decimal.Parse(text.LeftMinus(-1)) * Elo25级;
			return 0;
			#endregion
			#region 显示文本转换
			int getLv()
			{
				for (var k = 0; k < 业余级别称号.Length; k++)
					if (业余级别称号[k].Contains(text)) return k + 1;
				return 0;
			}
			#endregion
		}

		public static string Msg2Text(string txt)
		{
			if (string.IsNullOrEmpty(txt)) return null;
			int lv;
			// Professional names take precedence: "3P" becomes "职业三段".
			if (Is专业名称(txt, out lv)) return $"职业{专业中文数字[lv - 1]}段";
			return Elo2Text1(Text2Elo(txt));
		}

		#region 专业级别的识别和转换

		public static bool Is专业名称(string txt, out int lv)
		{
			// 专业{初二三四五六七八九段}, 职业{初二三四五六七八九段}, 专业阶段, 1p-9p, 1P-9P。
			lv = 0;
			// Needs 职 or 专 first, 段 last and a listed numeral at position 2; "专业阶段" is the only
			// exception and counts as 1.
			if (txt.Length == 4) // 专业阶段 or 专业二段 or 职业二段。
			{
				if (!txt[0].In('职', '专')) return false; // 专业二段 or 职业二段。
				if (!txt.EndsWith("段")) return false;
				if (txt == "专业阶段") { lv = 1; return true; } // 专业阶段。
				lv = 专业中文数字.IndexOf(txt[2]) + 1;
				return lv > 0;
			}
			else if (txt.Length == 2)
			{
				if (!txt[1].In('p', 'P')) return false; // ?p or ?P
				if (!char.IsDigit(txt, 0)) return false; // 0p
				// The digit itself is the level.
				lv = txt[0] - '0';
				return true;
			}
			else return false;
		}

		public static string 专业中文数字 = "初二三四五六七八九";
		
		public static decimal 专业2Elo(string txt)
		{
			int lv;
			if (!TryGet专业段位(txt, out lv)) throw Gbl.Exception(null);
			// Professional scores start at 3000 and rise by Lv6级 (20) per step, so "3p" gives
			// 3040.
			return Elo10段 + (lv - 1) * Lv6级;
		}
		#endregion
		#endregion
		#region 胜负待定的等级核算和竞赛等级核算

		public static decimal Delta(decimal myElo, decimal oppElo, string 结果字符, int 对局次数)
		{
			// A win counts 1.1, so with coefficient 30 against an equal opponent a win gives +18
			// and a loss gives -15.
			decimal 比赛结果 = decimal.Parse(结果字符.Switch("胜=>1.1", "负=>0", "弃=>0", "平=>0.5", "throw"));
			return Rank.Delta(myElo, oppElo, 比赛结果, 对局次数);
		}

		/// <summary>
		/// 计算网络对弈的胜负双方至多赢棋和至多输棋的等级分。
		/// </summary>
		public static void Delta网络对弈(decimal elo胜方, decimal elo负方, out decimal delta胜方, out decimal delta负方)
		{
			var elo10级 = Text2Elo("10级");
			decimal delta;
			var 弱乘强 = elo负方 - elo胜方;
			if (弱乘强 < -100) 弱乘强 = -100;
			else if (弱乘强 >= Elo25级) 弱乘强 = Elo25级;
			
			// The base stake is 8 plus a fifteenth of the clamped gap, kept within 2..14; a 1500
			// winner beating 1560 gets 12.
			delta = 8 + (弱乘强 / Lv11级);
			if (delta > Lv12级) delta = Lv12级;
			else if (delta < 2) delta = 2;

			delta胜方 = 胜方获取delta(elo胜方, elo10级, delta);
			delta负方 = 负方获取delta(elo负方, elo10级, delta);
			delta胜方 = Math.Round(delta胜方, 0, MidpointRounding.AwayFromZero);
			delta负方 = Math.Round(delta负方, 0, MidpointRounding.AwayFromZero);
		}
		
		private static decimal 胜方获取delta(decimal elo胜方, decimal elo10级, decimal delta)
		{
			if (elo胜方 > elo10级) return delta;
			var x无分的倍数 = elo胜方 < 0 ? 0 : elo胜方 / Elo25级;
			// Winners at or below 1100 add 6 minus half their score in hundreds, at least 1: a 300
			// winner adds 4.5, rounded to 5.
			var 无分的倍数额外获取分 = Math.Max(1, 6 - 0.5m * x无分的倍数);
			return delta + Math.Round(无分的倍数额外获取分, 0, MidpointRounding.AwayFromZero);
		}
		
		private static decimal 负方获取delta(decimal elo负方, decimal elo10级, decimal delta)
		{
			if (elo负方 > elo10级) return -delta;
			// Losers at or below 1100 lose less the weaker they are: 700 loses 2, and below 560
			// the result is positive, so 350 gains 3.
			return Math.Max(-delta, elo负方 < 0 ? 8 : 8 - (elo负方 / 70));
		}
		#endregion
	}
}
