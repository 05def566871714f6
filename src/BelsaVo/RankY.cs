/*
 * Maps Go ratings to levels, titles and stages, parses rating text, and computes a per-game rating
 * change. Each level covers 100 points and equals a row index plus one in the title table, so
 * numeric and text conversions meet in that table. Delta builds a score from result and move-order
 * strings and passes it to Rank.Delta.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using R = BelsaVo.RankY;

namespace BelsaVo {
   public static class RankY {

      /// <summary>
      /// Row i is level i+1. Column 0 is the name, column 1 the rating text, columns 2 and 3 the
      /// short codes, and later columns stage labels; every column can be matched by Text2Lv.
      /// </summary>
      public static string[][] 业余级别称号 = new string[][] {
         new string[] { "15级", "100", "15k", "15K", "启蒙阶段 - 15级" },
         new string[] { "14级", "200", "14k", "14K", "启蒙阶段 - 14级", "启蒙阶段" },
         new string[] { "13级", "300", "13k", "13K", "入门阶段 - 13级" },
         new string[] { "12级", "400", "12k", "12K", "入门阶段 - 12级", "入门阶段" },
         new string[] { "11级", "500", "11k", "11K", "初级阶段 - 11级" },
         new string[] { "10级", "600", "10k", "10K", "初级阶段 - 10级", "初级阶段" },
         new string[] { "9级", "700", "9k", "9K", "中级阶段 - 9级" },
         new string[] { "8级", "800", "8k", "8K", "中级阶段 - 8级", "中级阶段" },
         new string[] { "7级", "900", "7k", "7K", "高级阶段 - 7级" },
         new string[] { "6级", "1000", "6k", "6K", "高级阶段 - 6级", "高级阶段" },
         new string[] { "5级", "1100", "5k", "5K", "精英阶段 - 5级" },
         new string[] { "4级", "1200", "4k", "4K", "精英阶段 - 4级" },
         new string[] { "3级", "1300", "3k", "3K", "精英阶段 - 3级棋士", "3级棋士" },
         new string[] { "2级", "1400", "2k", "2K", "精英阶段 - 2级棋士", "2级棋士" },
         new string[] { "1级", "1500", "1k", "1K", "精英阶段 - 1级棋士", "1级棋士" },
         new string[] { "专业大师", "1600", "1p", "1P", "职业初段", "专业阶段" },
         new string[] { "特级大师", "1700", "2p", "2P", "职业二段" },
         new string[] { "国际特级大师", "1800", "3p", "3P", "职业三段" },
      };

      /// <summary>
      /// Returned by Text2Elo for null or empty input; it falls below 50, so IsUnknown is true for
      /// it.
      /// </summary>
      public static decimal Unknown = 0m; //值为零为未知的棋力

      #region 基础方法

      public static bool IsUnknown(decimal elo) {
         return elo < 50 || elo > 1599;
      }

      public static bool IsUnknown(string txt) {
         return txt == null || IsUnknown(Text2Elo(txt));
      }

      public static bool Is启蒙阶段(decimal elo) {
         return 50 <= elo && elo < 250;
      }

      public static bool Is入门阶段(decimal elo) {
         return 250 <= elo && elo < 450;
      }

      public static bool Is初级阶段(decimal elo) {
         return 450 <= elo && elo < 650;
      }

      public static bool Is中级阶段(decimal elo) {
         return 650 <= elo && elo < 850;
      }

      public static bool Is高级阶段(decimal elo) {
         return 850 <= elo && elo < 1050;
      }

      public static bool Is精英阶段(decimal elo) { // 1250 ~ 1900
         return 1250 <= elo && elo < 1900;
      }

      public static bool Is精英阶段(string txt) {
         // The text is converted by Text2Elo first, so an unmatched or empty label gives 0 and the
         // result is false, while "1300" or "3级" give 1300 and true.
         return Is精英阶段(Text2Elo(txt));
      }

      public static bool Is越过入门阶段后(decimal elo) {
         return elo >= 450;
      }

      /// <summary>
      /// 级位阶段
      /// </summary>
      public static bool Is级位(decimal elo) {
         return elo >= 50 && elo < 1250;
      }

      /// <summary>
      /// (int) truncation plus 50 then division by 100 rounds to the nearest level: 1249 gives 12,
      /// 1250 gives 13.
      /// </summary>
      public static int Elo2Lv(decimal elo) => ((int)elo + 50) / 100;

      /// <summary>
      /// 转换成文本
      /// </summary>
      public static string Elo2Text(decimal elo) {
         // IsUnknown limits elo to 50..1599, which keeps Elo2Lv in 1..16 and the row index valid.
         return IsUnknown(elo) ? null : 业余级别称号[Elo2Lv(elo) - 1][0];
      }

      public static string Elo2Text标准(decimal elo) => Lv2Text标准(Elo2Lv(elo));

      public static string Lv2Text(int lv) {
         return lv.Between(1, 业余级别称号.Length) ? 业余级别称号[lv - 1][0] : null;
      }

      public static string Lv2Text标准(int lv) {
         return lv.Between(1, 业余级别称号.Length) ? 业余级别称号[lv - 1][2] : null;
      }

      public static decimal Lv2Elo(int lv) {
         return lv * 100;
      }

      public static int Text2Lv(string txt) {
         for (int i = 0; i < 业余级别称号.Length; i++) {
            // Whole-cell equality against every column; the first row with a match sets the level.
            if (业余级别称号[i].Contains(txt))
               return i + 1;
         }

         // Unrecognised text ends here as 0, and Lv2Elo maps it to the Unknown rating.
         return 0;
      }

      public static decimal Text2Elo(string txt) {
         if (string.IsNullOrEmpty(txt))
            return Unknown;

         decimal Result;
         // Plain numbers skip the table, so "735" stays 735 instead of snapping to a level.
         bool b = decimal.TryParse(txt, out Result);
         if (b) {
            return Result;
         }

         return Lv2Elo(Text2Lv(txt));
      }

      #endregion

      #region 混合段位金庄数分析过后的新段位算法

      public static decimal Delta(decimal myElo, decimal oppElo, string 结果字符, string 先后手, int 对局次数) {
         // The result maps through Switch pairs to 1 for 胜, 0 for 负 or 弃, and 0.5 as the final
         // argument. The move order then adds -0.05 for 先手, 0.05 for 后手, else 0, so a draw as 后手
         // gives 0.55.
         decimal 得分 = decimal.Parse(结果字符.Switch("胜=>1", "负=>0", "弃=>0", "0.5"));
         得分 += decimal.Parse(先后手.Switch("先手=>-0.05", "后手=>0.05", "0"));
         return Rank.Delta(myElo, oppElo, 得分, 对局次数);
      }

      #endregion

   } // End Class RankY
} // End Namespace
