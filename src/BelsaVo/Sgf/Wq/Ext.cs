/*
 * Converts between SGF-style game records and this program's Go enums and display text.
 * GetResultType classifies a result string, and GetResultDispMsg builds on it and on Get目数值Text to
 * show the winner plus the margin. GetRuleType and GetYmlText translate rule codes. Get目数值Text and
 * ParseFrom目数值DisplayMsg are matched halves: under 中国 one writes a margin as 子 fractions and the
 * other reads it back. EnumHandicaps lays out handicap stones as a lazy sequence, and the
 * remaining helpers return fixed numbers per count or per board size.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Sgf.Wq
{
    public static class Ex
    {
        public static ResultType GetResultType(string sgfText)
        {
            // A null result returns 未设置 here, before StartsWith is reached, since StartsWith would
            // throw on null.
            if (sgfText == null) return ResultType.未设置;
            // Exact SGF codes are tested first (R resign, T time), so "B+R" never reaches the
            // generic B+ prefix test below.
            switch (sgfText)
            {
            case "B+R": return ResultType.黑中盘胜;
            case "W+R": return ResultType.白中盘胜;
            case "B+T": return ResultType.白超时黑胜;
            case "W+T": return ResultType.黑超时白胜;
            case "B+" or "B": return ResultType.黑胜;
            case "W+" or "W": return ResultType.白胜;
            case "0": return ResultType.和棋;
            }
            // Any other text is judged by its prefix: "B+3.5" is a black win, and a W- prefix is
            // also read as black winning.
            if (sgfText.StartsWith("B+") || sgfText.StartsWith("W-")) return ResultType.黑胜;
            if (sgfText.StartsWith("W+") || sgfText.StartsWith("B-")) return ResultType.白胜;

            // Text with no recognised prefix goes to Parser.ToEnum with 未设置 as the fallback. Only
            // if that still gives 未设置 is the text searched for a Chinese win phrase, where 红胜
            // counts as a white win.
            var rt = Parser.ToEnum(sgfText, ResultType.未设置);
            if (rt == ResultType.未设置)
            {
                if (sgfText.Contains("黑胜")) return ResultType.黑胜;
                if (sgfText.Contains("白胜") || sgfText.Contains("红胜")) return ResultType.白胜;
            }
            return rt;
        }

        public static string GetResultDispMsg(string re, RuleType rule = RuleType.未定义)
        {
            var rt = GetResultType(re);
            switch (rt)
            {
            case ResultType.黑胜 or ResultType.白胜:
            {
                // For a plain win the margin comes from GetDiffNum and is rendered per rule. For
                // example, "B+3.5" with 中国 gives 3.5 → "1又3/4子", so the result is 黑胜 followed by
                // that text. Without a readable number, only the enum name is returned.
                return (GetDiffNum(re, out var num) ? rt + rule.Get目数值Text(num) : rt.ToString());
            }
            case ResultType.未设置:
                // An unclassified result is shown as the raw input, which may be null.
                return re;
            default:
                return rt.ToString();
            }
        }

        #region 规则

        public static bool Is默认规则(this RuleType rule) => rule == RuleType.中国;

        public static string GetYmlText(this RuleType rule)
        {
            // 未定义 is treated as 中国, so only unknown enum values reach the throwing default.
            if (rule == RuleType.未定义) rule = RuleType.中国;
            switch (rule)
            {
            case RuleType.中国: return "CHI";
            case RuleType.应氏: return "ING";
            case RuleType.日本: return "JAP";
            case RuleType.韩国: return "KOR";
            case RuleType.美国: return "US";
            default:
                throw Gbl.Exception("不可识别的对弈规则");
            }
        }

        public static RuleType GetRuleType(string sgfText)
        {
            // Matching is case-insensitive through ToUpper. Any unrecognised code falls back to
            // 中国, unlike GetYmlText, which throws on unknowns.
            string ab = sgfText.ToUpper();
            switch (ab)
            {
            case "CHINESE" or "CHI":
                return RuleType.中国;
            case "JAPANESE" or "JAP":
                return RuleType.日本;
            case "INGS" or "ING" or "GOE":
                return RuleType.应氏;
            case "KOREAN" or "KOR":
                return RuleType.韩国;
            case "AMERICA" or "US" or "USA":
                return RuleType.美国;
            default:
                return RuleType.中国;
            }
        }

        #endregion

        #region 贴目

        /// <summary>获取指定让子数情况下的默认贴目数，让子数从0-25</summary>
        public static decimal Get默认贴目数(int 让子数)
        {
            if (!让子数.Between(0, 25)) throw Gbl.Exception();
            // 0 gives 7.5, 1 gives no compensation, and from 2 upward the compensation equals the
            // handicap count, e.g. 4 → 4. Counts rejected by Between(0, 25) throw above.
            switch (让子数)
            {
            case 0: return 7.5m;
            case 1: return 0;
            default:
                return 让子数;
            }
        }

        /// <summary>
        /// 根据贴目数返回对应的语言描述
        /// </summary>
        public static string Get目数值Text(this RuleType rule, decimal num)
        {
            if (num == 0) return "(无)";
            if (rule == RuleType.未定义) rule = RuleType.中国;
            switch (rule)
            {
            case RuleType.中国:
            {
                // Under 中国 the margin is counted in quarter-stones: t = |num × 2| truncated, then
                // t / 4 whole stones and t % 4 quarters. For example, num 3.5 → t 7 → z 1, y 3 →
                // "1又3/4子", and num 5 → t 10 → "2子半". The sign is dropped, so callers such as
                // Get贴还目数值Text word negatives themselves.
                int t = Math.Abs((int)(num * 2));
                switch (t)
                {
                // Reached when num is nonzero but |num × 2| truncates to 0, e.g. 0.25.
                case 0: return "(无)";
                case 1: return "1/4子";
                case 2: return "半子";
                case 3: return "3/4子";
                default:
                    int z = t / 4;
                    int y = t % 4;
                    switch (y)
                    {
                    case 0: return $"{z}子";
                    case 1: return $"{z}又1/4子";
                    case 2: return $"{z}子半";
                    default:
                        return $"{z}又3/4子";
                    }
                }
            }
            case RuleType.应氏:
                // Other rules print the raw number with the "#.#" pattern, which keeps the sign
                // and at most one decimal and omits a leading zero, e.g. 0.5 → ".5".
                return $"{num.ToString("#.#")}点";
            default:
                return $"{num.ToString("#.#")}目";
            }
        }

        public static string Get贴还目数值Text(this RuleType rule, decimal num)
        {
            if (num == 0) return "无贴还";
            // Negative compensation is labelled 倒贴 and the magnitude text comes from Get目数值Text,
            // e.g. -7.5 under 中国 → 倒贴3又3/4子.
            var text = (num < 0 ? "倒贴" : "贴还");
            return text + Get目数值Text(rule, num);
        }

        public static float ParseFrom目数值DisplayMsg(string dispText, RuleType rule)
        {
            // Empty or unparseable text yields float.NaN rather than an exception.
            if (string.IsNullOrEmpty(dispText)) return float.NaN;
            switch (rule)
            {
            // 日本 and 应氏 expect a plain number with an optional trailing 目 or 点 respectively,
            // mirroring what Get目数值Text writes for them.
            case RuleType.日本:
            {
                if (dispText.EndsWith("目"))
                    dispText = dispText.Substring(0, dispText.Length - 1);
                if (float.TryParse(dispText, out var v)) return v;
                else return float.NaN;
            }
            case RuleType.应氏:
            {
                if (dispText.EndsWith("点"))
                    dispText = dispText.Substring(0, dispText.Length - 1);
                if (float.TryParse(dispText, out var v)) return v;
                else return float.NaN;
            }
            // Every other rule is read as 中国 stone text and converted back to the units Get目数值Text
            // takes, two per stone: "1又3/4子" → 1.5 + 1 × 2 = 3.5, and "2子半" → 1 + 2 × 2 = 5. A
            // bare 子 suffix only matches when the rest is an integer, so "半子" and "3/4子" fall
            // through to the exact checks below.
            default:
                int rt = 0;
                if (ParseInt("又四分之三子", ref rt)) return 1.5f + rt * 2;
                if (ParseInt("又3/4子", ref rt)) return 1.5f + rt * 2;
                if (ParseInt("子半", ref rt)) return 1 + rt * 2;
                if (ParseInt("又四分之一子", ref rt)) return 0.5f + rt * 2;
                if (ParseInt("又1/4子", ref rt)) return 0.5f + rt * 2;
                if (ParseInt("子", ref rt)) return 0 + rt * 2;

                // Fractions with no whole-stone count are matched as exact text, in both the
                // written-out and the numeric form.
                if (dispText == "四分之三子") return 1.5f;
                if (dispText == "3/4子") return 1.5f;
                if (dispText == "半子") return 1;
                if (dispText == "四分之一子") return 0.5f;
                if (dispText == "1/4子") return 0.5f;
                return float.NaN;

                // When dispText ends with the suffix, this tries to parse everything before it as
                // an integer into value. A non-integer prefix such as "3/4" makes it return false,
                // so the next suffix is tried.
                bool ParseInt(string text, ref int value)
                {
                    if (!dispText.EndsWith(text)) return false;
                    return Int32.TryParse(dispText.Left(dispText.Length - text.Length), out value);
                }
            }
        }

        /// <summary>定义从 0 - 25 子的让子系统</summary>
        public static IEnumerable<XY> EnumHandicaps(int boardSize, WqSetup setup)
        {
            // Unwraps the setup's value with ToInt and defers to the integer overload.
            return EnumHandicaps(boardSize, setup.Val.ToInt());
        }

        /// <summary>定义从 0 - 25 子的让子系统</summary>
        public static IEnumerable<XY> EnumHandicaps(int boardSize, int handicap)
        {
            // A handicap of 0 or 1 places no stones. The sequence is lazy, so nothing runs until
            // it is enumerated.
            if (handicap <= 1) yield break;
            // l1 is the star-point line (4, or 3 on 9×9), l2 its mirror and l3 the centre line: 19
            // gives 4, 16, 10; 13 gives 4, 10, 7; 9 gives 3, 7, 5.
            sbyte l1 = 4;
            if (boardSize == 9) l1--;
            sbyte l2 = (sbyte)(boardSize - l1 + 1);
            sbyte l3 = (sbyte)((boardSize + 1) / 2);
            for (int i = 1; i <= handicap; i++)
            {
                // Stones are emitted in order from 1 to handicap. The fifth or seventh stone goes
                // to the centre only when it is the last one; e.g. a handicap of 6 yields the four
                // corners plus (l1, l3) and (l2, l3).
                switch (i)
                {
                case 1: yield return new XY(l2, l1); break;
                case 2: yield return new XY(l1, l2); break;
                case 3: yield return new XY(l1, l1); break;
                case 4: yield return new XY(l2, l2); break;
                case 5: if (handicap == 5) yield return new XY(l3, l3); else yield return new XY(l1, l3); break; //部分国家或地区以[五子]定式为基础衍生多子定式
                case 6: yield return new XY(l2, l3); break;
                case 7: if (handicap == 7) yield return new XY(l3, l3); else yield return new XY(l3, l1); break;
                case 8: yield return new XY(l3, l2); break;
                case 9: yield return new XY(l3, l3); break;

                // From the tenth stone on, the coordinates are fixed numbers that do not depend on
                // boardSize.
                case 10: yield return new XY(3, 7); break;
                case 11: yield return new XY(17, 13); break;
                case 12: yield return new XY(7, 17); break;
                case 13: yield return new XY(13, 3); break;
                case 14: yield return new XY(7, 3); break;
                case 15: yield return new XY(13, 17); break;
                case 16: yield return new XY(3, 13); break;
                case 17: yield return new XY(17, 7); break;
                case 18: yield return new XY(3, 3); break;
                case 19: yield return new XY(17, 17); break;
                case 20: yield return new XY(3, 17); break;
                case 21: yield return new XY(17, 3); break;
                case 22: yield return new XY(7, 7); break;
                case 23: yield return new XY(13, 13); break;
                case 24: yield return new XY(7, 13); break;
                case 25: yield return new XY(13, 7); break;
                // Counts above 25 hit Gbl.Break and yield XY.Pass for each extra stone.
                default:
                    Gbl.Break();
                    yield return XY.Pass;
                    break;
                }
            }
        }

        #endregion

        public static int 对局有效要求手数(int boardSize)
        {
            // Fixed per-size move counts: 9 → 10, 13 → 20, any other size → 30.
            switch (boardSize)
            {
            case 9: return 10;
            case 13: return 20;
            default:
                return 30;
            }
        }

        #region private

        /// <summary>
        /// Reads the margin of a result such as "B+3.5". Null, or text of two characters or fewer,
        /// has no number. A trailing 目 is handled by LeftMinus first; then the two-character prefix
        /// is skipped and the rest is parsed as decimal, so "B+3.5" gives 3.5.
        /// </summary>
        private static bool GetDiffNum(string re, out decimal num)
        {
            if (re == null || re.Length <= 2)
            {
                num = default;
                return false;
            }
            if (re.EndsWith("目")) re = re.LeftMinus(-1);
            return decimal.TryParse(re.Substring(2), out num);
        }

        #endregion
    }
}
