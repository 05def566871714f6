/*
 * Static helpers for SGF-style game text: tables that classify property keys, detection of a
 * game's GM code and TYPE value as an SgfType, conversion of older GM codes, several scoring and
 * rating formulas, and thumbnail drawing for three board families. The static constructor merges
 * the key arrays into RootKeys and MarkKeys once, and the IsInfo and IsMark extensions read those
 * merged lists. 检测类型 pulls the GM number and the first TYPE value out with regular expressions and
 * passes both to GetType, which switches on GM first and then on the type text. The thumbnail
 * methods dispatch on the runtime type of the game object; the X and Y drawers fill their
 * piece-image caches on first use and then draw one cached image per occupied point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Text.RegularExpressions;

using BelsaVo.Sgf.Wq;
using BelsaVo.Sgf.Xq;
using BelsaVo.Sgf.Yq;

namespace BelsaVo.Sgf
{
    public static class SgfEx
    {

        #region Fields

        /// <summary>
        /// Each key group is a comma-separated literal split into an array; the groups overlap (AN,
        /// for example, appears in three of them), so they are merged without duplicates in the
        /// static constructor.
        /// </summary>
        public static string[] RootKeys_Vital =
            "GM,FF,AP,CA,ST,VW,SZ,TYPE".Split(',');

        public static string[] RootKeys_General =
            "GN,SO,JVG".Split(',');

        public static string[] RootKeys_Story =
            "AN,RID,VID".Split(',');

        public static string[] RootKeys_知识题 =
            "Q,QSND".Split(',');

        public static string[] RootKeys题目 =
            "NSEQ,ALLOWKO,AUTOANSWER,AUTOSHOW,A,ASND,ASEQ".Split(',');

        public static string[] RootKeys棋谱 =
            "GC,EV,ON,OT,RO,DT,PC,PB,BR,BT,PW,WR,WT,KM,HA,RU,TM,RE,AN,RC,CP,US,MOVECOUNT".Split(',');

        public static string[] RootKeys课件 =
            "GN,SO,DT,PC,PB,PW,RE,AN,MOVECOUNT".Split(',');

        /// <summary>
        /// Stays null until the static constructor runs; it holds every root key group in
        /// declaration order, each key once.
        /// </summary>
        public static List<string> RootKeys = null;

        public static string[] NodeKeys =
            "N,T,FEN,PL,AB,AW,AE,B,W,C,SND,Q,QSND,FRH,PIC,P,MN,KEEPMARK,IDIOM,M".Split(',');

        public static string[] MarkKeys_Standard =
            "CR,LB,MA,SQ,TR,TB,TW".Split(',');

        public static string[] MarkKeys_Region =
            "AR,DD,LN,SL".Split(',');

        public static string[] MarkKeys_Extended =
            "RM,DIAMOND,STAR,FORBID,SAD,NORMAL,GLAD,FRAME".Split(',');

        /// <summary>
        /// Union of the standard, region and extended mark keys, built once by the static
        /// constructor; the setter is private, so callers can only read it.
        /// </summary>
        public static List<string> MarkKeys
        {
            get;
            private set;
        }

        public static char[] SpecialChars = new char[] { ';', '[', ']' };

        public const string Default题目要求文本 = "(请输入题目要求)";

        #endregion  //Fields


        #region Methods

        /// <summary>
        /// Static field initializers run before this body, so every key array already exists when
        /// the merge starts.
        /// </summary>
        static SgfEx()
        {
            RootKeys = new List<string>(RootKeys_Vital);
            // Except drops keys already collected and also removes repeats within the source
            // group, so an overlapping key such as AN or GN stays at its first position.
            RootKeys.AddRange(RootKeys_General.Except(RootKeys));
            RootKeys.AddRange(RootKeys_Story.Except(RootKeys));
            RootKeys.AddRange(RootKeys题目.Except(RootKeys));
            RootKeys.AddRange(RootKeys棋谱.Except(RootKeys));
            RootKeys.AddRange(RootKeys课件.Except(RootKeys));

            // Union keeps the first occurrence of each key, so the order is standard, then region,
            // then extended.
            MarkKeys = new List<string>(
                MarkKeys_Standard.Union(MarkKeys_Region).Union(MarkKeys_Extended));
        }

        /// <summary>
        /// Converts a game whose GM code is 60 or higher into the newer form: a smaller GM code
        /// plus a PTYPE value, both chosen by the switch. The text is parsed again through SgfFile,
        /// and its FileText is returned.
        /// </summary>
        public static string Temp_故事旧转新(string gameText)
        {
            string ptype;
            int gm = GetGM(gameText);
            // Codes below 60 are not converted; Gbl.Break is called and null is returned.
            if (gm < 60)
            {
                Gbl.Break();
                return null;
            }
            int gmx;
            switch (gm)
            {
                #region MyRegion
                case 90:
                    gmx = 51;
                    ptype = "故事";
                    break;
                case 91:
                    gmx = 51;
                    ptype = "棋道";
                    break;
                case 92:
                    gmx = 51;
                    ptype = "儿歌";
                    break;
                case 99:
                    gmx = 51;
                    ptype = "知识题";
                    break;
                case 80:
                    gmx = 57;
                    ptype = "故事";
                    break;
                case 81:
                    gmx = 57;
                    ptype = "棋道";
                    break;
                case 82:
                    gmx = 57;
                    ptype = "儿歌";
                    break;
                case 89:
                    gmx = 57;
                    ptype = "知识题";
                    break;
                case 70:
                    gmx = 53;
                    ptype = "故事";
                    break;
                case 71:
                    gmx = 53;
                    ptype = "棋道";
                    break;
                case 72:
                    gmx = 53;
                    ptype = "儿歌";
                    break;
                case 79:
                    gmx = 53;
                    ptype = "知识题";
                    break;
                case 60:
                    gmx = 50;
                    ptype = "历史兵法";
                    break;
                case 61:
                    gmx = 50;
                    ptype = "动物兵法";
                    break;
                case 62:
                    gmx = 50;
                    ptype = "弟子规";
                    break;
                case 69:
                    gmx = 50;
                    ptype = "知识题";
                    break;
                #endregion  ///MyRegion
                default:
                    // A code of 60 or more that has no entry in the table throws, so new codes
                    // must be added as cases here.
                    throw Gbl.Exception();
            }
            // For 知识题 the text may already hold a PTYPE, so its value is overwritten in place;
            // string Replace swaps every "GM[old]" occurrence, not only the first.
            if (ptype == "知识题")
            {
                string sgf1 = gameText.Replace(
                    string.Format("GM[{0}]", gm), string.Format("GM[{0}]", gmx));
                string sgf2 = Regex.Replace(
                    sgf1, @"PTYPE\[(?<Val>.*?)\]",
                    match => "PTYPE[" + ptype + "]");
                SgfFile sf = new SgfFile(sgf2);
                return sf.FileText;
            }
            // The other types must not already carry PTYPE, because PTYPE is inserted straight
            // after GM: GM[80] becomes GM[57]PTYPE[故事].
            if (gameText.Contains("PTYPE")) throw Gbl.Exception();
            string sgfx = gameText.Replace(
                string.Format("GM[{0}]", gm), string.Format("GM[{0}]PTYPE[{1}]", gmx, ptype));
            SgfFile sfx = new SgfFile(sgfx);
            return sfx.FileText;
        }

        /// <summary>
        /// Reads only a GM value written at the very start of a game, as "(;GM[digits]"; with no
        /// match the result is 0, which GetType maps to Unknown.
        /// </summary>
        public static int GetGM(string gameText)
        {
            Match match = Regex.Match(gameText, @"\(;GM\[(?<Val>\d+?)\]");
            return match.Success ? Parser.ToInt(match.Groups["Val"].Value, 0) : 0;
        }

        public static SgfType 检测类型(string gameText)
        {
            int gm = GetGM(gameText);
            // The pattern is not anchored, so it also matches inside "PTYPE[...]"; only the first
            // TYPE or PTYPE value in the text is used.
            Match match = Regex.Match(gameText, @"TYPE\[(?<Val>.*?)\]");
            string type = match.Success ? match.Groups["Val"].Value : null;
            return GetType(gm, type);
        }

        /// <summary>
        /// For GM 1, 7 and 3 a missing type means 棋谱 and any unrecognized non-null type means 题目.
        /// For GM 51, 57, 53 and 50 an unrecognized type gives Unknown, as does any other GM code.
        /// </summary>
        public static SgfType GetType(int gm, string type)
        {
            switch (gm)
            {
                case 1:
                    switch (type)
                    {
                        case null:
                            return SgfType.W棋谱;
                        case "课件":
                            return SgfType.W课件;
                        case "复盘":
                            return SgfType.W复盘;
                        case "局面":
                            return SgfType.W局面;
                        default:
                            return SgfType.W题目;
                    }
                case 7:
                    switch (type)
                    {
                        case null:
                            return SgfType.X棋谱;
                        case "课件":
                            return SgfType.X课件;
                        case "复盘":
                            return SgfType.X复盘;
                        case "局面":
                            return SgfType.X局面;
                        default:
                            return SgfType.X题目;
                    }
                case 3:
                    switch (type)
                    {
                        case null:
                            return SgfType.Y棋谱;
                        case "课件":
                            return SgfType.Y课件;
                        case "复盘":
                            return SgfType.Y复盘;
                        case "局面":
                            return SgfType.Y局面;
                        default:
                            return SgfType.Y题目;
                    }
                case 51:
                    switch (type)
                    {
                        case "故事": return SgfType.W故事;
                        case "棋道": return SgfType.W棋道;
                        case "儿歌": return SgfType.W儿歌;
                        case "知识题": return SgfType.W知识题;
                        case "视频": return SgfType.W视频;
                        case "成语": return SgfType.W成语;
                        default: return SgfType.Unknown;
                    }
                case 57:
                    switch (type)
                    {
                        case "故事": return SgfType.X故事;
                        case "棋道": return SgfType.X棋道;
                        case "儿歌": return SgfType.X儿歌;
                        case "知识题": return SgfType.X知识题;
                        case "视频": return SgfType.X视频;
                        case "成语": return SgfType.X成语;
                        default: return SgfType.Unknown;
                    }
                case 53:
                    switch (type)
                    {
                        case "故事": return SgfType.Y故事;
                        case "棋道": return SgfType.Y棋道;
                        case "儿歌": return SgfType.Y儿歌;
                        case "知识题": return SgfType.Y知识题;
                        case "视频": return SgfType.Y视频;
                        case "成语": return SgfType.Y成语;
                        default: return SgfType.Unknown;
                    }
                case 50:
                    switch (type)
                    {
                        case "历史兵法": return SgfType.V历史兵法;
                        case "动物兵法": return SgfType.V动物兵法;
                        case "弟子规": return SgfType.V弟子规;
                        case "知识题": return SgfType.V知识题;
                        case "视频": return SgfType.V视频;
                        case "成语": return SgfType.V成语;
                        default: return SgfType.Unknown;
                    }
            }
            return SgfType.Unknown;
        }

        /// <summary>
        /// Counts the game starts in the text, written as ";GM[digits]" or ";GaMe[digits]"; a text
        /// with no such start gives 0.
        /// </summary>
        public static int 检测数量(string gameText)
        {
            return Regex.Matches(gameText, @"(;GM|;GaMe)\[(?<Val>\d+?)\]").Count;
        }

        /// <summary>
        /// The string overloads and the SgfProp overloads below test the same key sets; IsInfo and
        /// IsMark depend on lists the static constructor fills.
        /// </summary>
        public static bool IsInfo(this string key)
        {
            return RootKeys.Contains(key);
        }

        public static bool IsStandard(this string key)
        {
            return key.In("B", "W");
        }

        public static bool IsSetup(this string key)
        {
            return key.In("AB", "AW", "AE", "HA", "FEN");
        }

        public static bool IsMark(this string key)
        {
            return MarkKeys.Contains(key);
        }

        public static bool IsFreehand(this string key)
        {
            return key == "FRH";
        }

        public static bool Is图像(this string key)
        {
            return key == "PIC";
        }

        public static bool IsInfo(this SgfProp prop)
        {
            return RootKeys.Contains(prop.Key);
        }

        public static bool IsStd(this SgfProp prop)
        {
            return prop.Key.In("B", "W");
        }

        public static bool IsSetup(this SgfProp prop)
        {
            return prop.Key.In("AB", "AW", "AE", "HA", "FEN");
        }

        public static bool IsMark(this SgfProp prop)
        {
            return MarkKeys.Contains(prop.Key);
        }

        public static bool IsFreehand(this SgfProp prop)
        {
            return prop.Key == "FRH";
        }

        public static bool Is图像(this SgfProp prop)
        {
            return prop.Key == "PIC";
        }

        /// <summary>
        /// Returns a display duration that grows more slowly for longer text and stops at 150.
        /// Worked values: length 5 gives 26, 15 gives 61, 25 gives 86, 40 gives 106, and every
        /// length from 84 up gives 150. Each band starts just above where the previous one ends (42
        /// at length 9, then 46 at 10).
        /// </summary>
        public static int GetCommentTextDuration(string commentText)
        {
            int len = commentText.Length;
            if (len < 10)
                return 6 + len * 4;
            else if (len < 20)
                return 46 + (len - 10) * 3;
            else if (len < 30)
                return 76 + (len - 20) * 2;
            else
                return Math.Min(150, 96 + (len - 30));
        }

        /// <summary>
        /// Scores an answer string in which each 'A' counts as correct, with a multiplier that
        /// rises with rating; all divisions are integer divisions.
        /// </summary>
        public static int 计算答题积分(decimal elo, string result)
        {
            Gbl.Assert(elo >= -500 && elo < 3500);
            // The cast truncates toward zero: elo 1000 gives 5 + 7 = 12, elo -300 gives -1 + 7 =
            // 6, and the lowest allowed elo of -500 gives 5.
            int times = (int)(elo / 200) + 7;
            int count = result.Length;
            int right = result.Count(c => c == 'A');
            // Worked case: 10 answers with 9 correct are not under 2 and not under 6 but are under
            // 10, so the score is 6 * times. An empty result string falls through to the last
            // branch and scores 0.
            if (right < count / 4)  //不足1/4不得分
            {
                return 0;
            }
            else if (right < count * 6 / 10)  //不足60%
            {
                return (count / 4) * times;
            }
            else if (right < count)  //未全对
            {
                return (count * 6 / 10) * times;
            }
            else  //全对
            {
                return count * times;
            }
        }

        /// <summary>
        /// Points for watching a course item: nothing below a quarter of the total time, then a
        /// factor of 0.25, 0.6 or 1 depending on how much was watched.
        /// </summary>
        public static int 计算课件积分(int 总时长, int 已观看)
        {
            if (已观看 < 总时长 / 4) return 0;
            float 系数 = 已观看 < 总时长 * 6 / 10 ? 0.25f : 已观看 < 总时长 ? 0.6f : 1;
            // The tiered amount is computed from a, one tenth of the total, and a is set before
            // the total is capped on the following line.
            int a = 总时长 / 10;  //10%
            if (总时长 > 1800) 总时长 = 1800;
            // Tiers for a: up to 180 earns factor/4 per unit, 180 to 600 earns factor/8, and above
            // that factor/12. Total 3000 fully watched gives a = 300, so 180 + (int)(120 / 8) =
            // 195; total 1000 with 700 watched gives factor 0.6 and (int)(0.6 * 100 / 4) = 15.
            if (a < 180)
                return (int)(系数 * a / 4f);
            else
            {
                a = a - 180;
                int 积分 = (int)(系数 * 180);
                if (a < 420)
                    return 积分 + (int)(系数 * a / 8f);
                else
                {
                    a = a - 420;
                    积分 += (int)(系数 * 420 / 2f);
                    return 积分 + (int)(系数 * a / 12f);
                }
            }
        }

        /// <summary>
        /// Steps up with the course size: 10 items allow 2 free, and anything over 50 allows 6.
        /// </summary>
        public static int 计算课程免费内容数量(int 总数量)
        {
            if (总数量 <= 3) return 0;
            if (总数量 <= 7) return 1;
            if (总数量 <= 12) return 2;
            if (总数量 <= 20) return 3;
            if (总数量 <= 30) return 4;
            if (总数量 <= 50) return 5;
            return 6;
        }

        /// <summary>
        /// Subtracts 100, 99, 98 and so on from a random value from 1 to 2999 until it reaches zero
        /// or below, and returns 150 minus the last amount subtracted. A value of 50 gives 50; 150
        /// needs two steps and gives 51; 2999 needs 37 steps and gives 86, so results lie from 50
        /// to 86 and lower values are the most likely.
        /// </summary>
        public static int 获取随机钻石数()
        {
            Random r = new Random();
            int n = r.Next(1, 3000);
            int cost = 100;
            for (; ; )
            {
                n = n - cost;
                if (n <= 0)
                {
                    return 150 - cost;
                }
                cost -= 1;
            }
        }

        /// <summary>
        /// Builds the next name in a series: "第3课 …" becomes "第4课 …"; otherwise a name ending in
        /// two digits gets that number incremented, and any other name is returned unchanged.
        /// </summary>
        public static string GetNext同类型名称(string name)
        {
            const string ptn = "第(?<Num>[0-9]+)(?<Name>[关|课|题|例|轮])";
            int num;
            Match match = Regex.Match(name, ptn);
            if (match.Success && int.TryParse(match.Groups["Num"].Value, out num))
            {
                string s1 = match.Groups[0].Value;
                string s2 = "第" + (num + 1) + match.Groups["Name"].Value;
                return name.Replace(s1, s2);
            }
            else if (name.Length > 2 && int.TryParse(name.Right(2), out num))
            {
                // The number is incremented and formatted with at least two digits, so "09"
                // becomes "10" and "99" becomes "100".
                return name.LeftMinus(-2) + (num + 1).ToString("00");
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// Elo-style change: r2 is the expected score, 1 / (1 + 10^((opp - my) / 400)), and K
        /// shrinks as the average of the two ratings rises. Equal ratings of 1500 give r2 = 0.5 and
        /// K = 30, so a win returns 15.0 and a loss -15.0.
        /// </summary>
        public static decimal MakeEloDelta(decimal myElo, decimal oppElo, decimal 比赛结果)
        {
            // The exponent is capped at 3, so against a much stronger opponent the expected score
            // never falls below about 0.001.
            double n = Math.Min(3, (double)(oppElo - myElo) / 400);
            decimal r2 = 1m / (1 + (decimal)Math.Pow(10, n));
            decimal K = 45 - (myElo + oppElo) / 2 / 100;
            return Math.Round(K * (比赛结果 - r2), 1);
        }

        /// <summary>
        /// Reads the opponent rating and both scores from the PkElm record and picks the match
        /// result before delegating to the core formula.
        /// </summary>
        public static decimal MakeEloDelta(string 项目,
            decimal myElo, PkElm lc)
        {
            decimal oppElo = lc.Decimal("对手等级分");
            decimal 比赛结果;
            int 得分 = lc.Int("得分");
            int 对手得分 = lc.Int("对手得分");
            if (项目 == "围棋")
            {
                // For 围棋 only a lower score counts as a loss; equal scores count as a win.
                比赛结果 = 得分 < 对手得分 ? 0m : 1m;
            }
            else
            {
                //象棋
                string 执红黑 = lc.Attr("执黑白");
                // A non-null 执黑白 attribute shifts the opponent rating by 40: down when it is "白",
                // up for any other value.
                if (执红黑 != null)
                    oppElo = oppElo + (执红黑 == "白" ? -40 : 40);
                // In this branch equal scores count as a draw worth 0.5.
                比赛结果 = 得分 < 对手得分 ? 0m : 得分 > 对手得分 ? 1m : 0.5m;
            }
            return MakeEloDelta(myElo, oppElo, 比赛结果);
        }

        /// <summary>
        /// Estimates a whole event's change by treating every 2 points as one win against a single
        /// opponent rating; other 项目 values throw.
        /// </summary>
        public static decimal MakeEloDelta(
            string 项目,
            int 总轮次, int my积分, decimal myElo, decimal oppElo)
        {
            if (项目 == "围棋")
            {
                // With 5 rounds and 6 points: 3 wins and 2 losses, so the result is 3 * deltaWin +
                // 2 * deltaLose.
                int winc = my积分 / 2;
                int losec = 总轮次 - winc;
                if (losec < 0) losec = 0;
                decimal deltaWin = MakeEloDelta(myElo, oppElo, 1);
                decimal deltaLose = MakeEloDelta(myElo, oppElo, 0);
                return winc * deltaWin + losec * deltaLose;
            }
            else
            {
                throw Gbl.Exception();
            }
        }

        /// <summary>
        /// Fills the winner's and the loser's rating changes from the gap between the two ratings,
        /// with extra handling for ratings at or below the rating of 10级.
        /// </summary>
        public static void 计算双方等级分调整值(
            decimal win等级分, decimal lost等级分,
            out decimal delta胜方, out decimal delta负方)
        {
            #region Locals

            decimal elo10级 = RankW.Text2Elo("10级");
            // The gap is clamped to -100..100 and delta is then clamped to 2..14: a loser rated 60
            // above the winner gives 8 + 4 = 12.
            decimal 等级分差 = lost等级分 - win等级分;
            if (等级分差 < -100) 等级分差 = -100;
            else if (等级分差 >= 100) 等级分差 = 100;
            decimal delta = 8m + 等级分差 / 15;
            if (delta > 14) delta = 14;
            else if (delta < 2) delta = 2;

            #endregion  //Locals

            // A winner at or below the 10级 rating gets a bonus of 6 - 0.5 per 100 points, at least
            // 1 and rounded: a rating of 200 adds 5, and a negative rating is treated as 0 and
            // adds 6.
            delta胜方 = win等级分 > elo10级 ? delta
                : delta + Math.Round(Math.Max(1, 6 - 0.5m * (win等级分 < 0 ? 0 : win等级分 / 100)),
                    0, MidpointRounding.AwayFromZero);
            // A loser at or below the 10级 rating changes by the larger of -delta and 8 - rating /
            // 70, or 8 when the rating is negative. Both values are then rounded half away from
            // zero.
            delta负方 = lost等级分 > elo10级 ? -delta
                : Math.Max(-delta, lost等级分 < 0 ? 8 : 8 - lost等级分 / 70);
            //等级分调整值只能四舍五入取整数，不能使用浮点数（精度太高）
            delta胜方 = Math.Round(delta胜方, 0, MidpointRounding.AwayFromZero);
            delta负方 = Math.Round(delta负方, 0, MidpointRounding.AwayFromZero);
        }

        #region 缩略图

        /// <summary>
        /// Piece images keyed by name, loaded by InitThumbnailsX and InitThumbnailsY the first time
        /// an X or Y thumbnail is drawn, and shared by all later calls.
        /// </summary>
        static NameCollection<Bitmap> ThumbnailsX, ThumbnailsY; //省去频繁打开图片

        /// <summary>
        /// Dispatches on the runtime type; X and Y games are drawn from the root node's FEN, and
        /// any other type throws.
        /// </summary>
        public static Bitmap CreateThumbnailBitmap(SgfGameP seq)
        {
            #region Locals

            SgfWp seqW = seq as SgfWp;
            SgfXp seqX = seq as SgfXp;
            SgfYp seqY = seq as SgfYp;

            #endregion  //Locals

            if (seqW != null) return CreateThumbnailBitmapW(seqW);

            if (seqX != null) return CreateThumbnailBitmapX(seqX.Root.Fen);
            if (seqY != null) return CreateThumbnailBitmapY(seqY.Root.Fen);

            throw Gbl.Exception();
        }

        /// <summary>
        /// 绘制围棋缩略图
        /// </summary>
        public static Bitmap CreateThumbnailBitmapW(SgfWp seq, int mapSize = 64)
        {
            // Draws only the area the position uses, 7 pixels per point, at the starting position
            // (seq.Begin), and then scales the result to a mapSize square.
            WpEffectiveArea area = WpEffectiveArea.Calc有效区域(seq);
            Wq.StoneBoard board = new Wq.StoneBoard(seq.Begin);

            int n = area.Size;
            Bitmap bmp = new Bitmap(n * 7, n * 7);
            float dia = 7.0f;
            float f = dia;
            // The canvas is exactly n * 7 wide, so L works out to 0 and R to the canvas width.
            float L = (bmp.Width - dia * n) / 2;
            float R = L + n * dia;
            int xx = 1, yy = 1;

            int X = board.Size;
            int Y = board.Size;

            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.FillRectangle(new SolidBrush(Color.FromArgb(240, 200, 150)),
                    L, L, n * dia, n * dia);
                // The loops below cover columns xx..X and rows yy..Y: a full board uses the whole
                // board, and a corner area covers n points from that corner. A 9-point top-right
                // area on a 19 board covers columns 11..19 and rows 1..9, and the border is drawn
                // on the two board-edge sides only.
                if (area.Is全盘)
                {
                    g.DrawRectangle(Pens.DarkRed, L, L, R - L - 1, R - L - 1);
                }
                else if (area.Is左上角)
                {
                    X = n;
                    Y = n;
                    g.DrawLines(Pens.DarkRed, new PointF[] {
                            new PointF(L, R - 1), new PointF(L, L), new PointF(R - 1, L)
                        });
                }
                else if (area.Is右上角)
                {
                    xx = board.Size - n + 1;
                    Y = n;
                    g.DrawLines(Pens.DarkRed, new PointF[] {
                            new PointF(L, L), new PointF(R-1, L), new PointF(R-1, R-1)
                        });
                }
                else if (area.Is左下角)
                {
                    X = n;
                    yy = board.Size - n + 1;
                    g.DrawLines(Pens.DarkRed, new PointF[] {
                            new PointF(L, L), new PointF(L, R - 1), new PointF(R - 1, R - 1)
                        });
                }
                else  //右下角
                {
                    xx = board.Size - n + 1;
                    yy = board.Size - n + 1;
                    g.DrawLines(Pens.DarkRed, new PointF[] {
                            new PointF(L, R - 1), new PointF(R - 1, R - 1), new PointF(R - 1, L)
                        });
                }


                #region 绘制每个交叉点

                // Board indexes are 1-based; subtracting xx and yy moves the area's first point to
                // the canvas origin.
                for (int y = yy; y <= Y; y++)
                {
                    for (int x = xx; x <= X; x++)
                    {
                        Wq.ST t = board[x, y];
                        if (t.IsEmpty) continue;
                        Brush brush = t.IsBlack ? Brushes.Black : Brushes.White;
                        g.FillEllipse(brush, L + (x - xx) * dia, L + (y - yy) * dia, f, f);
                    }
                }

                #endregion  //绘制每个交叉点

            }

            // The full-size drawing is scaled with bicubic interpolation into the returned bitmap
            // and then disposed; the caller owns the returned bitmap.
            Bitmap bmp2 = new Bitmap(mapSize, mapSize);
            using (Graphics g = Graphics.FromImage(bmp2))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(bmp, 0, 0, mapSize, mapSize);
            }
            bmp.Dispose();
            return bmp2;
        }


        /// <summary>
        /// Loads one image per name in Xq.ST.ChessNames, keyed by that name, so st.ToString() must
        /// produce one of these names.
        /// </summary>
        static void InitThumbnailsX()
        {
            ThumbnailsX = new NameCollection<Bitmap>();
            foreach (string pn in Xq.ST.ChessNames)
                ThumbnailsX.Add(pn, Wf.Gbl.Page.ReadBitmap((ResKey)("XqMisc." + pn)));
        }

        public static Bitmap CreateThumbnailBitmapX(string fen)
        {
            return CreateThumbnailBitmapX(new Xq.StoneBoard(fen));
        }

        /// <summary>
        /// 绘制象棋缩略图，7像素每格
        /// </summary>
        public static Bitmap CreateThumbnailBitmapX(Xq.StoneBoard board)
        {
            // Loads the cache on the first call; each later call reads the same images.
            if (ThumbnailsX == null) InitThumbnailsX();

            Font font = new Font("宋体", 22);
            // 63 by 70 pixels gives 9 columns and 10 rows of 7-pixel boxes, and each piece image
            // is drawn unscaled at its box's top-left corner.
            int xlen = 63;
            int ylen = 70;
            int box = 7;
            Bitmap bmp = new Bitmap(xlen, ylen);
            using (var g = Graphics.FromImage(bmp))
            {
                //标准彩色棋盘
                DrawBoardX(g, xlen, ylen, box);

                //标注棋子
                for (int y = 0; y < 10; y++)
                {
                    int py = y * box;
                    for (int x = 0; x < 9; x++)
                    {
                        Xq.ST st = board[x + 1, y + 1];
                        if (st.IsEmpty) continue;
                        int px = x * box;
                        string key = st.ToString();
                        // The cached bitmap is shared by every caller, so drawing from it is
                        // serialized per image across threads.
                        lock (ThumbnailsX[key])
                        {
                            g.DrawImageUnscaled(ThumbnailsX[key], px, py);
                        }
                    }
                }
            }
            return bmp;
        }

        /// <summary>
        /// Fills the background and draws the frame and the grid lines; x0 and y0 are 3, half of a
        /// 7-pixel box with integer division.
        /// </summary>
        private static void DrawBoardX(Graphics g, int xlen, int ylen, int box)
        {
            Pen pen = Pens.DeepSkyBlue;

            int x0 = box / 2;
            int y0 = box / 2;
            int y9 = y0 + 8 * box;
            int x9 = x0 + 9 * box;
            Brush brush = new SolidBrush(Color.FromArgb(255, 192, 64));
            g.FillRectangle(brush, 0, 0, xlen, ylen);

            //外框
            g.DrawRectangle(Pens.Blue, x0, y0, 8 * box, 9 * box);

            //横线
            for (int y = 1; y < 9; y++)
            {
                int py = y0 + y * box;
                g.DrawLine(pen, x0, py, y9, py);
            }

            //竖线
            for (int x = 1; x < 8; x++)
            {
                int px = x0 + x * box;
                // Each vertical line is split into two pieces, leaving the band between rows 4 and
                // 5 without vertical lines.
                g.DrawLine(pen, px, y0, px, y0 + 4 * box);
                g.DrawLine(pen, px, y0 + 5 * box, px, x9);
            }
        }

        /// <summary>
        /// Same caching scheme as InitThumbnailsX, keyed by the names in Yq.ST.ChessNames with the
        /// YqMisc resources.
        /// </summary>
        static void InitThumbnailsY()
        {
            ThumbnailsY = new NameCollection<Bitmap>();
            foreach (string pn in BelsaVo.Sgf.Yq.ST.ChessNames)
                ThumbnailsY.Add(pn, Wf.Gbl.Page.ReadBitmap((ResKey)("YqMisc." + pn)));
        }

        public static Bitmap CreateThumbnailBitmapY(string fen)
        {
            return CreateThumbnailBitmapY(new Yq.StoneBoard(fen));
        }

        /// <summary>
        /// 绘制跳棋缩略图，8像素每格
        /// </summary>
        public static Bitmap CreateThumbnailBitmapY(Yq.StoneBoard board)
        {
            // 8 by 8 boxes of 8 pixels fill a 64-pixel square; board[x + 1, y + 1] converts the
            // loop's 0-based indexes to the board's 1-based ones.
            if (ThumbnailsY == null) InitThumbnailsY();

            Font font = new Font("宋体", 22);
            int xlen = 64;
            int ylen = 64;
            int box = 8;
            Bitmap bmp = new Bitmap(xlen, ylen);
            using (var g = Graphics.FromImage(bmp))
            {
                //标准彩色棋盘
                DrawBoardY(g, box);

                //标注棋子
                for (int y = 0; y < 8; y++)
                {
                    int py = y * box;
                    for (int x = 0; x < 8; x++)
                    {
                        Yq.ST st = board[x + 1, y + 1];
                        if (st.IsEmpty) continue;
                        int px = x * box;
                        string key = st.ToString();
                        lock (ThumbnailsY[key])
                        {
                            g.DrawImageUnscaled(ThumbnailsY[key], px, py);
                        }
                    }
                }
            }
            return bmp;
        }

        /// <summary>
        /// Paints a checkerboard: squares where x + y is odd, such as (1,2), get the darker brush.
        /// </summary>
        private static void DrawBoardY(Graphics g, int box)
        {
            Brush bg = new SolidBrush(Color.FromArgb(236, 122, 82));
            Brush br = new SolidBrush(Color.FromArgb(194, 87, 49));
            g.FillRectangle(bg, 0, 0, 8 * box, 8 * box);
            for (int x = 1; x <= 8; x++)
            {
                for (int y = 1; y <= 8; y++)
                {
                    if ((x + y) % 2 == 1)
                        g.FillRectangle(br,
                        (x - 1) * box, (y - 1) * box, box, box);
                }
            }
            // The frame is one pixel smaller than the board so its right and bottom edges stay
            // inside the 64-pixel bitmap.
            g.DrawRectangle(Pens.Blue, 0, 0, 8 * box - 1, 8 * box - 1);
        }


        #endregion  //缩略图


        #endregion  //Methods

    }
}
