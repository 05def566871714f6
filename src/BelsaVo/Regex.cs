using System.Linq;

namespace BelsaVo;

/// <summary>
/// Holds two durations and a count; ToString joins all three with commas, so new Twinkle(3, 5)
/// prints "3,5,0" because count defaults to 0.
/// </summary>
public class Twinkle
{
    public int Duration1 { get; set; }

    public int Duration2 { get; set; }

    public int Count { get; set; }

    public Twinkle(int duration1, int duration2, int count = 0)
    {
        Duration1 = duration1;
        Duration2 = duration2;
        Count = count;
    }

    public override string ToString()
    {
        return Duration1 + "," + Duration2 + "," + Count;
    }
}

/// <summary>
/// Subclass of the framework Regex that only forwards pattern and options to the base constructor;
/// the static members below are standalone helpers for pulling resource ids and placeholders out of
/// text and for checking input formats.
/// </summary>
public class Regex : System.Text.RegularExpressions.Regex
{
    #region ==构造==

    public Regex(string pattern, System.Text.RegularExpressions.RegexOptions options) : base(pattern, options) { }

    #endregion

    #region ==静态成员==

    /// <summary>
    /// Captures an 8-character Val from three kinds of attributes: a name starting with "r" plus a
    /// non-lowercase character, "rid", or "Href". "rid" needs its own alternative because its
    /// second letter is lowercase and so fails the first one. The closing quote must follow exactly
    /// 8 characters.
    /// </summary>
    public static string Xml资源 = @"\s+r[^a-z]\w*=""(?<Val>.{8})""|\s+rid=""(?<Val>.{8}?)""|\s+Href=""(?<Val>.{8}?)""";
    /// <summary>
    /// Lazy iterator, so nothing runs until enumeration. The id list runs from just after the first
    /// "&lt;$:" to the first '&gt;' in the whole text, so no '&gt;' may come before the marker. An
    /// empty list such as "&lt;$:&gt;" yields nothing. Otherwise each comma-separated piece is cast
    /// to Res8, e.g. "&lt;$:AAAAAAAA,BBBBBBBB&gt;" yields two ids.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<Res8> MatchSgf资源(string sgfText)
    {
        var s = sgfText.IndexOf("<$:"); if (s < 0) yield break;
        var e = sgfText.IndexOf(">"); if (s + 3 == e) yield break;
        var str = sgfText.Substring(s + 3, e - s - 3);
        foreach (string rid in str.Split(',')) yield return (Res8)rid;
    }

    /// <summary>
    /// Expands one level only: for each id that IsSvg reports as SVG, the ids found in its text
    /// come first and then the id itself. Repeats are not removed here.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<Res8> MatchSgf包括内嵌资源(string sgfText)
    {
        foreach (var rid in MatchSgf资源(sgfText))
        {
            if (rid.IsSvg)
            {
                foreach (var r in MatchXml资源(rid.ReadText())) yield return r;
            }
            yield return rid;
        }
    }

    /// <summary>
    /// Needs "Jvg:", "Pic:" or "Snd:", then exactly one whitespace character, then 8 characters.
    /// Distinct drops repeats as Res8 equality defines them.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<Res8> MatchYml资源(string ymlText)
    {
        var Yml资源 = @"(Jvg|Pic|Snd):\s(?<Val>.{8})";
        System.Collections.Generic.IEnumerable<Res8> Items()
        {
            var ms = System.Text.RegularExpressions.Regex.Matches(ymlText, Yml资源);
            foreach (System.Text.RegularExpressions.Match m in ms)
                yield return (Res8)m.Groups["Val"].Value;
        }
        return Items().Distinct();
    }

    /// <summary>
    /// Same scan as MatchYml资源 but with the Xml资源 pattern. Repeated ids are dropped through
    /// Distinct.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<Res8> MatchXml资源(string xmlText) 
    {
        System.Collections.Generic.IEnumerable<Res8> Items()
        {
            var ms = System.Text.RegularExpressions.Regex.Matches(xmlText, Xml资源);
            foreach (System.Text.RegularExpressions.Match m in ms)
                yield return (Res8)m.Groups["Val"].Value;
        }
        return Items().Distinct();
    }

    /// <summary>
    /// Matches {Key} or {Key(Par)}, including surrounding whitespace. Key allows CJK ideographs,
    /// ASCII letters, digits, underscore and dot. Val holds the whole Key(Par) text.
    /// </summary>
    public static string 大括号参数 = @"\s*\{(?<Val>(?<Key>[\u4e00-\u9fa5a-zA-Z0-9_\.]+)(\((?<Par>.*?)\))?)\}\s*"; //备忘：不支持嵌套
    /// <summary>
    /// Val is everything between the outer braces and may hold inner {...} groups nested up to two
    /// levels, e.g. "{a{b}c}" gives Val "a{b}c".
    /// </summary>
    public static string 大括号参数_支持嵌套 = @"\{(?<Val>({({[^}]*?}|[^}])*?}|[^}])*?)\}";

    /// <summary>
    /// Uses the nesting pattern and returns each distinct inner text once, in order of first
    /// appearance.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<string> Match大括号参数(string text)
        => System.Text.RegularExpressions.Regex.Matches(text, 大括号参数_支持嵌套).OfType<System.Text.RegularExpressions.Match>().Select(m => m.Groups["Val"].Value).Distinct();

    public static System.Collections.Generic.IEnumerable<string> Match大括号参数Old(string text)
    {
        foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(text, 大括号参数)) yield return m.Groups["Val"].Value;
    }

    public static string Replace大括号参数(string text, PkElm elm)
    {
        // The matches are materialised before the loop because text is reassigned inside it. Since
        // string.Replace replaces every occurrence, Distinct keeps each placeholder to a single
        // pass. For example, "Hi {name}" becomes "Hi " plus elm.Attr("name").
        var ss = Match大括号参数(text).ToArray();
        foreach (var dic in ss) text = text.Replace($"{{{dic}}}", elm.Attr(dic));
        return text;
    }
    public static string Replace大括号参数(string text, System.Func<string,string> func)
    {
        // Empty input returns null, not an empty string. After that check, func gets each distinct
        // placeholder text once.
        if (string.IsNullOrEmpty(text)) return null;
        var ss = Match大括号参数(text).ToArray();
        foreach (var dic in ss) text = text.Replace($"{{{dic}}}", func(dic));
        return text;
    }

    /// <summary>
    /// Removes spaces and tabs only when they sit right before a CRLF. Lines ending in a bare LF
    /// are left as they are.
    /// </summary>
    public static string Replace行尾空白(string text) => System.Text.RegularExpressions.Regex.Replace(text, @"[ \t]+\r\n", "\r\n");

    /// <summary>
    /// 在内容中替换阿里云上y图片路径，图片上传到阿里云后，回填上传后的路径
    /// </summary>
    /// <param name="xml"></param>
    /// <returns></returns>
    public static string Replace阿里云图片(string xml)
    {
        // The match is case-sensitive on "Href", and each replacement writes lowercase "href".
        // Running this again therefore skips links it has already rewritten. Each value becomes a
        // fixed image-host path with ".png" appended.
        var strRegex = "Href=\"(?<Val>.*?)\"";
        var matches = System.Text.RegularExpressions.Regex.Matches(xml, strRegex);
        foreach (System.Text.RegularExpressions.Match match in matches)
        {
            var val = "href=\"https://res.oss-host.example/Pic/" + match.Groups["Val"].Value + ".png\"";
            xml = xml.Replace(match.Value, val);
        }
        return xml;
    }

    public static bool Match用户密码(string pwd)
    {
        // Null or empty input returns false before the regex runs. The pattern then allows only 6
        // to 16 ASCII letters and digits.
        if (string.IsNullOrEmpty(pwd)) return false;
        return System.Text.RegularExpressions.Regex.IsMatch(pwd, "^[a-z0-9A-Z]{6,16}$");
    }

    //移动：134 135 136 137 138 139 147 150 151 152 157 158 159 178 182 183 184 187 188 195 198
    //联通：130 131 132 155 156 166 175 176 185 186
    //电信：133 153 173 177 180 181 189 199
    public static bool Match手机号码(string number)
    {
        // Needs 11 digits in total: a 1, a two-digit prefix from the listed ranges, then 8 digits.
        // For example, 13912345678 passes and 14412345678 fails because 4 must be followed by 5–9.
        // Regex.IsMatch throws on a null number.
        var pattern = @"^1(3[0-9]|4[5-9]|5[0-35-9]|66|7[0-9]|8[0-9]|9[0-9])\d{8}$";
        return System.Text.RegularExpressions.Regex.IsMatch(number, pattern);
    }

    public static bool Match姓名(string str)
    {
        // Two to four CJK ideographs, followed by either up to two digits or any run of 'T'.
        // "张三12" passes; "张三1T" fails because digits and T cannot be mixed.
        var pattern = @"^[\u4e00-\u9fa5]{2,4}(\d{0,2}|T*)$";
        var reg = new System.Text.RegularExpressions.Regex(pattern);
        return reg.IsMatch(str);
    }

    public static bool Match邮箱(string email)
    {
        var pattern = @"^(\w)+(\.\w+)*@(\w)+((\.\w{2,3}){1,3})$";
        var reg = new System.Text.RegularExpressions.Regex(pattern);
        return reg.IsMatch(email);
    }

    public static bool MatchQQ(string QQ)
    {
        // Accepts 6 to 12 ASCII digits and nothing else. Leading zeros are allowed.
        var pattern = @"^\d{6,12}$";
        var reg = new System.Text.RegularExpressions.Regex(pattern);
        return reg.IsMatch(QQ);
    }
    #endregion
}



/// <summary>
/// Codes are read from their end. The second-to-last character picks the level of the last
/// two-character segment by character range. The level fields are plain static ints, and several
/// share a value (课程 and 联赛 are 5, 赛事 is 6).
/// </summary>
public static class Bh
{
    //=====================
    /// <summary>0</summary>
    public static int 手谈 = 0;
    /// <summary>0，01</summary>
    public static int 体系 = 1;
    /// <summary>0，01，89</summary>
    public static int 地区 = 2;
    /// <summary>0，01，89，789</summary>
    public static int 棋院 = 3;
    /// <summary>0，01，89，789，AGHK</summary>
    public static int 分校 = 4;
    /// <summary>0，01，89，789，AGHK，AGK</summary>
    public static int 学期 = 5;
    /// <summary>0，01，89，789，AGHK，AGK，AGKP，AGKUV</summary>
    public static int 班级 = 6;
    /// <summary>0，01，89，789，AGHK，AGK，AGKP，AGKUV，AGKUV12</summary>
    public static int 课堂 = 7;
    /// <summary>0，01，89，789，AGHK，AGK，AGKP，AGKUV，AGKUV12，C02</summary>
    public static int 课程 = 5;
    /// <summary>0，01</summary>
    public static int 联赛 = 5;
    /// <summary>0，01，89，789，ABKO，ABHKO，ABHKCO</summary>
    public static int 赛事 = 6;

    /// <summary>NSG 级位测试全套课程队列代号</summary>
    public static string 级位测试全套课程 = "DZFWKB";

    /// <summary>
    /// Each test reads dzh[Length-2], so codes shorter than 2 characters throw. The ranges follow
    /// ASCII order, so '6'–'E' also covers ":;&lt;=&gt;?@". 学期, 书册 and 联赛 use the same K–O range,
    /// so the caller must already know what kind of code it has.
    /// </summary>
    public static bool Is地区(string dzh) => dzh[dzh.Length - 2].InRange('2', '5');
    public static bool Is棋院(string dzh) => dzh[dzh.Length - 2].InRange('6', 'E');
    public static bool Is分校(string dzh) => dzh[dzh.Length - 2].InRange('F', 'J');
    public static bool Is棋院或分校(string dzh) => dzh[dzh.Length - 2].InRange('6', 'J');
    public static bool Is学期(string dzh) => dzh[dzh.Length - 2].InRange('K', 'O');
    public static bool Is班级(string dzh) => dzh[dzh.Length - 2].InRange('P', 'T');
    public static bool Is课堂(string dzh) => dzh[dzh.Length - 2] >= 'U';
    public static bool Is班级或课堂(string dzh) => dzh[dzh.Length - 2] >= 'P';
    public static bool Is书册(string dzh) => dzh[dzh.Length - 2].InRange('K', 'O');
    public static bool Is课程(string dzh) => dzh[dzh.Length - 2].InRange('P', 'T');
    public static bool Is联赛(string dzh) => dzh[dzh.Length - 2].InRange('K', 'O');
    public static bool Is赛事(string dzh) => dzh[dzh.Length - 2].InRange('P', 'T');
    public static bool Is轮次(string dzh) => dzh[dzh.Length - 2] >= 'U';
    /// <summary>
    /// 老师公众号码有效性验证
    /// </summary>
    /// <param name="p">段</param>
    /// <returns>是否有效</returns>
    public static bool Is老师公众号参数(string p) => p.StartsWith("F") || p.StartsWith("G") || p.StartsWith("H");

    /// <summary>
    /// 学生公众号码有效性验证
    /// </summary>
    /// <param name="p">段</param>
    /// <returns>是否有效</returns>
   
    public static bool Is学生公众号参数(string p) => p.StartsWith("K") || p.StartsWith("L") || p.StartsWith("M");

    //=====================

    /// <summary>获取编号的层级</summary>
    /// <param name="dzh"></param>
    /// <returns></returns>
    public static int GetLv(string dzh)
    {
        // Length 0 or 1 gives 0, and length 2 gives 1. Longer codes are ranked by their
        // second-to-last character; for "01AG" that is 'A', which falls at or below 'E' and gives
        // 棋院 (3). 班级 (6) is the highest value ever returned, and 课堂 never is.
        if (dzh.Length <= 2) return dzh.Length / 2;

        var a = dzh[dzh.Length - 2];
        if (a <= '5') return 地区;
        if (a <= 'E') return 棋院;
        if (a <= 'J') return 分校;
        if (a <= 'O') return 学期;
        return 班级;
    }

    /// <summary>获取编号的分类</summary>
    /// <param name="dzh"></param>
    /// <returns></returns>
    public static string Get分类(string dzh)
    {
        // Empty gives 系统, and length 1 or 2 gives 体系. The "CY" check comes after the 分校 threshold,
        // so 赛事 codes are handed to Get赛事分类 only when their second-to-last character is 'K' or
        // above.
        if (dzh.Length <= 2) return dzh == "" ? "系统" : "体系";

        var a = dzh[dzh.Length - 2];
        if (a < '2') return "系统";
        if (a < '6') return "地区";
        if (a < 'F') return "棋院";
        if (a < 'K') return "分校";
        if (dzh.StartsWith("CY")) return Get赛事分类(dzh);
        if (a < 'P') return "学期";
        return "班级";
    }

    /// <summary>
    /// Beyond 联赛, the character at Length-4 (the earlier segment) is also read, so such codes need
    /// at least 4 characters. Example: "CYKAPB" has a = 'P' and b = 'K', which gives 小组.
    /// </summary>
    public static string Get赛事分类(string dzh)
    {
        var a = dzh[dzh.Length - 2];
        if (a < 'P') return "联赛";

        var b = dzh[dzh.Length - 4];
        if (a < 'U') return b < 'P' ? "小组" : "赛事";

        return b < 'P' ? "比赛" : "轮次";
    }
    //========================
    /// <summary>取编号对应的棋院编号段</summary>
    /// <param name="dzh"></param>
    /// <returns></returns>
    public static string Get棋院号(string dzh)
    {
        // Each pass asks StrEx.Left for two fewer characters, dropping one segment, until GetLv
        // reports 棋院 or lower or only two characters remain. For "01AGKP", 'K' is level 5, so the
        // code is cut to "01AG", which is level 3 and is returned.
        while (true)
        {
            if (GetLv(dzh) <= Bh.棋院) return dzh;
            if (dzh.Length <= 2) return dzh;

            dzh = StrEx.Left(dzh, dzh.Length - 2);
        }
    }

    /// <summary>取编号对应的分校编号段</summary>
    /// <param name="dzh"></param>
    /// <returns></returns>
    public static string Get分校号(string dzh)
    {
        // Same loop as Get棋院号, but it stops at 分校 level or lower.
        while (true)
        {
            if (GetLv(dzh) <= Bh.分校) return dzh;
            if (dzh.Length <= 2) return dzh;

            dzh = StrEx.Left(dzh, dzh.Length - 2);
        }
    }

    public static string Get学期号(string 班号)
    {
        // Needs more than 4 characters, and the character at Length-4 must be 'K' or above. The
        // result is the segment before the last one: "01AGKPUA" gives "KP".
        if (班号.Length <= 4) return null;

        var c = 班号[班号.Length - 4];
        if (c < 'K') return null;

        return 班号.Substring(班号.Length - 4, 2);
    }
    //
    public static string Get体系名称(string dzh)
    {
        // Empty or unknown prefixes fall back to 手谈. Only the first two characters are looked at.
        if (dzh == "") return "手谈";

        var a = StrEx.Left(dzh, 2);
        switch (a)
        {
            case "DZ": return "丹朱";
            case "BD": return "围棋宝典";
            case "BH": return "熊猫九段";
            case "BN": return "围棋十略";
        }
        return "手谈";
    }
    //==========

    public static int Get轮次(string dzh)
    {
        // For 'U' the round is the last letter's position, 'A' = 1 to 'Z' = 26. For 'V' it
        // continues from 27, so 'X' gives 50. A second-to-last character beyond 'V' throws.
        if (!Is轮次(dzh)) return 0;

        switch (dzh[dzh.Length - 2])
        {
            case 'U': return dzh[dzh.Length - 1] - 'A' + 1;
            case 'V': return dzh[dzh.Length - 1] - 'A' + 27;
            default: throw Gbl.Exception("不支持超过50轮的赛事！");
        }
    }

    /// <summary>
    /// Each read of these properties builds a new id; nothing is cached.
    /// </summary>
    public static string 对局Tid => GetTid("D");
    public static string 棋谱Tid => GetTid("E");
    public static string 凭证Tid => GetTid("P");
    public static string 资源Tid => GetTid("Z");

    public static string Tid(string 发布类型)
    {
        switch (发布类型)
        {
            case "Qr": return GetTid("Q");
            case "Fx": return GetTid("R");
            case "Fb": return GetTid("S");
            case "Ts": return GetTid("T");
            // Any 发布类型 other than the four listed throws.
            default: throw Gbl.Exception(null);
        }
    }


    /// <summary>
    /// Maps 0–9 to '0'–'9' and 10–35 to 'A'–'Z'. Callers must stay within 0–35.
    /// </summary>
    internal static char Base36Char(int n36) => (char)(n36 < 10 ? '0' + n36 : 'A' + n36 - 10);
    /// <summary>
    /// Builds a 10-character local-time id: prefix letter, then one base-36 character each for year
    /// minus 2020, month, day and hour, then four base-36 digits of milliseconds into the hour
    /// divided by 3, then a random character. The largest such value is 1,199,999, which fits in
    /// 36^4 = 1,679,616. At 14:00:09.000, n = 9000 / 3 = 3000, which gives the digits 0, 2, B, C.
    /// Calls within the same 3 ms differ only in the random last character.
    /// </summary>
    private static string GetTid(string 分类)
    {
        var now = System.DateTime.Now;
        int n = (int)(now - new System.DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0)).TotalMilliseconds / 3;

        var c = new char[10];
        c[0] = 分类[0];
        c[1] = Bh.Base36Char(now.Year - 2020);
        c[2] = Bh.Base36Char(now.Month);
        c[3] = Bh.Base36Char(now.Day);
        c[4] = Bh.Base36Char(now.Hour);

        c[5] = Bh.Base36Char(n / (36 * 36 * 36));
        n %= 36*36*36;
        c[6] = Bh.Base36Char(n / (36 * 36));
        n %= 36*36;
        c[7] = Bh.Base36Char(n / 36);
        c[8] = Bh.Base36Char(n % 36);

        c[9] = Bh.Base36Char(Gbl.Rand(36));

        return new string(c);
    }

    public static string NextDzh(string dzh)
    {
        // Digits count up to '9' and letters up to 'Z'. Below that limit, only the last character
        // is incremented, e.g. "A3" becomes "A4". An empty string throws on Last.
        var last = dzh.Last(); //0-999, 00A-999, 0AA-999, AAA-ZZZ
        var max = last < 'A' ? '9' : 'Z';
        if (last < max) return dzh.Substring(0, dzh.Length - 1) + $"{((char)(last + 1))}";

        // At the limit, the prefix from StrEx.LeftMinus(dzh, -2) is joined with the incremented
        // second-to-last character and then '0' or 'A', matching the last character's kind.
        var b = dzh[dzh.Length - 2];
        return StrEx.LeftMinus(dzh, -2) + $"{((char)(b + 1))}" + (max == '9' ? '0' : 'A');
    }

    public static string NextDzh3(string dzh)
    {
        var ss = dzh.Split('-');
        // Needs exactly one '-' and a 3-character tail; anything else throws.
        if (ss.Length != 2 || ss[1].Length != 3) throw Gbl.Exception("不可识别的编号3格式！");

        var tail = ss[1];

        // A numeric tail counts up with zero padding ("041" becomes "042"), and "999" rolls over
        // to "AAA". A letter tail carries like an odometer from right to left: "ABZ" becomes "ACA"
        // and "AZZ" becomes "BAA".
        if (tail[0] < 'A')
        {
            var t = int.Parse(tail) + 1;
            if (t == 1000) return ss[0] + "-AAA";
            else return ss[0] + "-" + (t.ToString("000"));
        }
        else if (tail[2] < 'Z') return ss[0] + "-" + StrEx.Left(tail, 2) + $"{((char)(tail[2] + 1))}";
        else if (tail[1] < 'Z') return ss[0] + "-" + $"{tail[0]}{((char)(tail[1] + 1))}" + "A";
        else return ss[0] + "-" + $"{((char)(tail[0] + 1))}" + "AA";
    }


}

/// <summary>
/// Levels 0–7 are also the indexes into Names, so the constants and the array must stay in the same
/// order.
/// </summary>
public static class Qx //每一级可以管理所有的下级
{
    public const int L0兼职老师 = 0;      /* 老师级权限 */
    public const int L1老师 = 1;
    public const int L2主管 = 2;
    public const int L3管理员 = 3;
    public const int L4超级管理员 = 4;        /* 体系级权限 */
    public const int L5地区管理员 = 5;
    public const int L6体系管理员 = 6;
    public const int L7系统管理员 = 7;

    public static string[] Names = new string[] { "兼职老师", "老师", "主管", "管理员", "超级管理员", "地区管理员", "体系管理员", "系统管理员" };

    public static string GetName(int level)
    {
        // A level outside 0–7 throws IndexOutOfRangeException.
        return Names[level];
    }

    public static int GetLevel(string name)
    {
        // Math.Max clamps a negative not-found index to 0, so an unknown name is treated as the
        // lowest level rather than an error.
        return System.Math.Max(0, Names.IndexOf(name));
    }
}

/// <summary>
/// Classifies SgfType values by their numeric value mod 100 or by the spelling of the enum member
/// name (first letter or suffix). Renaming a member changes these results.
/// </summary>
public static class SgfTypeEx
{
    /// <summary>
    /// Looks at the last two decimal digits only: a value of 112 gives 12 and returns true, while
    /// 205 gives 5 and returns false.
    /// </summary>
    public static bool Is故事内容(this SgfType type) => ((int)type) % 100 >= 10;

    public static bool Is围棋内容(this SgfType type) => type.ToString()[0] == 'W';
    public static bool Is中象内容(this SgfType type) => type.ToString()[0] == 'X';
    public static bool Is国象内容(this SgfType type) => type.ToString()[0] == 'Y';
    public static bool Is象棋内容(this SgfType type) => type.ToString()[0].In('X', 'Y');

    public static bool Is题目(this SgfType type) => type.ToString().EndsWith("题目");
    public static bool Is局面(this SgfType type) => type.ToString().EndsWith("局面");
    public static bool Is课件(this SgfType type) => type.ToString().EndsWith("课件");
    public static bool Is对局(this SgfType type) => type.ToString().EndsWith("对局");
    public static bool Is棋谱(this SgfType type) => type.ToString().EndsWith("棋谱");
    public static bool Is复盘(this SgfType type) => type.ToString().EndsWith("复盘");
    public static bool Is儿歌(this SgfType type) => type.ToString().EndsWith("儿歌");
    public static bool Is知识题(this SgfType type) => type.ToString().EndsWith("知识题");
    public static bool Is视频(this SgfType type) => type.ToString().EndsWith("视频");
    public static bool Is成语(this SgfType type) => type.ToString().EndsWith("成语");

    public static bool Is题目类(this SgfType type) => Is题目(type) || Is知识题(type) || Is成语(type);
    /// <summary>
    /// Defined as the complement of 棋谱类, so 题目 types also count as 课件类.
    /// </summary>
    public static bool Is课件类(this SgfType type) => !Is棋谱类(type);
    public static bool Is棋谱类(this SgfType type) => Is对局(type) || Is棋谱(type) || Is复盘(type);

    public static bool Is可播放内容(this SgfType type)
    {
        // Drops the leading category letter and needs an exact match on the rest, so "W课件" matches
        // through "课件".
        var s = type.ToString().Substring(1);
        return s.In("课件", "复盘", "故事", "棋道", "儿歌", "视频", "历史兵法", "动物兵法","弟子规");
    }

    public static void Get故事框宽高(this SgfType type, out int w, out int h)
    {
        switch (type)
        {
            case SgfType.V历史兵法: //fall through
            // The two 兵法 types share 700×480. Any type not listed gets 540×600.
            case SgfType.V动物兵法: w = 700; h = 480; break;
            case SgfType.W故事: w = 770; h = 530; break;
            case SgfType.W弟子规: w = 970; h = 560; break;
            case SgfType.W儿歌: w = 760; h = 386; break;
            default: w = 540; h = 600; break;
        }

    }

}

/// <summary>
/// Records a start time. TimeSpan is the time elapsed since then, Reset restarts it, and ToString
/// formats it through Msg.
/// </summary>
public class Duration
{
    System.DateTime Time;
    public static string Msg(System.TimeSpan ts)
    {
        // More than one whole day: up to 60 days is shown in days, up to 730 in 30-day months (90
        // days gives 3个月), and beyond that in 365-day years (800 days gives 2年).
        if (ts.Days > 1)
        {
            if (ts.Days <= 60) return ts.Days + "天";
            else if (ts.Days <= 730) return (ts.Days / 30) + "个月";
            else return (ts.Days / 365) + "年";
        }
        else
        {
            // Spans of at most one whole day, including negative ones, step down from hours to
            // milliseconds. For example, 1 day 3 hours gives 27小时, 2h05 gives 2小时5分, and 2.35 s
            // gives 2.3秒 because only tenths are kept.
            if (ts.TotalHours > 5) return $"{ts.Days * 24 + ts.Hours}小时";
            else if (ts.TotalMinutes > 60) return $"{ts.Hours}小时{(ts.Minutes % 60)}分";
            else if (ts.TotalMinutes > 5) return $"{ts.Minutes}分钟";
            else if (ts.TotalSeconds > 60) return $"{ts.Minutes}分{ts.Seconds % 60}秒";
            else if (ts.Milliseconds == 0 || ts.TotalSeconds > 10) return $"{ts.Seconds}秒";
            else if (ts.TotalSeconds >= 1 || ts.TotalSeconds <= -1) return $"{ts.Seconds}.{ts.Milliseconds / 100}秒";
            else return $"{ts.Milliseconds}毫秒";
        }
    }

    /// <summary>
    /// The argument is in tenths of a second: 25 becomes 2500 ms, which prints as 2.5秒.
    /// </summary>
    public static string Msg(int duration) => Msg(System.TimeSpan.FromMilliseconds(duration * 100));

    /// <summary>得到从当前系统启动，经历的时间，参数为tc(long)</summary>
    /// <param name="tc"></param>
    /// <returns></returns>
    public static string From(int tc) => Msg(System.TimeSpan.FromMilliseconds(System.Environment.TickCount - tc));

    public System.TimeSpan TimeSpan => System.DateTime.Now - Time;
    public Duration() : this(System.DateTime.Now) { }
    public Duration(System.DateTime time) { Time = time; }

    public void Reset()
    {
        Time = System.DateTime.Now;
    }

    public override string ToString()
    {
        return Msg(TimeSpan);
    }
}

/// <summary>
///  用于结果查询贮存
/// </summary>
/// <typeparam name="RESULT"></typeparam>
public class TaskResult<RESULT>
{
    public RESULT Result { get; private set; }
    /// <summary>
    /// A single source shared by every waiter; SetResult cancels it to wake them all.
    /// </summary>
    System.Threading.CancellationTokenSource Cts = new System.Threading.CancellationTokenSource();
    public string Key;
    public TaskResult(string key = null)
    {
        Key = key;
    }

    public async System.Threading.Tasks.Task<RESULT> Wait()
    {
        // This early return is required: once SetResult has disposed Cts, reading Cts.Token would
        // throw.
        if (Cts.IsCancellationRequested) return Result;
        // Waits about 24.8 days. Cancellation makes the await throw, and IsCanceled tells that
        // apart from other failures, so Result is returned.
        var task = System.Threading.Tasks.Task.Delay(int.MaxValue, Cts.Token);
        try
        {
            await task;
        }
        catch
        {
            if (task.IsCanceled) return Result;
        }
        throw Gbl.Exception(null);
    }

    public async System.Threading.Tasks.Task<RESULT> Wait(int second, System.Action onTimeout)
    {
        if (Cts.IsCancellationRequested) return Result;
        // If the delay ends without SetResult, onTimeout runs and default is returned. A later
        // SetResult still stores a value, but this caller has already gone.
        var task = System.Threading.Tasks.Task.Delay(second * 1000, Cts.Token);
        try
        {
            await task;
        }
        catch
        {
            if (task.IsCanceled) return Result;
            Cts.Dispose();
        }
        onTimeout?.Invoke();
        return default;
    }

    public void SetResult(RESULT rt)
    {
        // Result is stored before Cancel so that woken waiters read the new value. Call this at
        // most once, because Cancel on the disposed source throws.
        Result = rt;

        Cts.Cancel();
        Cts.Dispose();
    }
}

public class Win7StringComparer : System.Collections.Generic.IComparer<string>
{
    /// <summary>
    /// Natural-order comparison. Equal characters advance both positions. Digit runs are compared
    /// as long numbers, so "file2" sorts before "file10". Other differing characters use
    /// culture-aware string CompareTo. Runs longer than 19 digits overflow long.Parse.
    /// </summary>
    public static int Core(string s1, string s2)
    {
        var p1 = 0;
        var p2 = 0;
        while (p1 < s1.Length && p2 < s2.Length)
        {
            var ch1 = s1[p1];
            var ch2 = s2[p2];
            if (ch1 == ch2)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(ch1.ToString(), "[0-9]"))
                {
                    var digitLen1 = 1;
                    var digitLen2 = 1;
                    while (p1 + digitLen1 < s1.Length && System.Text.RegularExpressions.Regex.IsMatch(s1[p1 + digitLen1].ToString(), "[0-9]"))
                        digitLen1++;
                    while (p2 + digitLen2 < s2.Length && System.Text.RegularExpressions.Regex.IsMatch(s2[p2 + digitLen2].ToString(), "[0-9]"))
                        digitLen2++;
                    // Both runs started with the same digit. Equal values such as "01" and "001"
                    // consume different lengths and the scan continues.
                    var n1 = long.Parse(s1.Substring(p1, digitLen1));
                    var n2 = long.Parse(s2.Substring(p2, digitLen2));
                    if (n1 != n2)
                        return n1.CompareTo(n2);
                    p1 += digitLen1;
                    p2 += digitLen2;
                }
                else
                {
                    p1++;
                    p2++;
                }
            }
            else
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(ch1.ToString(), "[0-9]") && System.Text.RegularExpressions.Regex.IsMatch(ch2.ToString(), "[0-9]"))
                {
                    var digitLen1 = 1;
                    var digitLen2 = 1;
                    while (p1 + digitLen1 < s1.Length && System.Text.RegularExpressions.Regex.IsMatch(s1[p1 + digitLen1].ToString(), "[0-9]"))
                        digitLen1++;
                    while (p2 + digitLen2 < s2.Length && System.Text.RegularExpressions.Regex.IsMatch(s2[p2 + digitLen2].ToString(), "[0-9]"))
                        digitLen2++;
                    var n1 = long.Parse(s1.Substring(p1, digitLen1));
                    var n2 = long.Parse(s2.Substring(p2, digitLen2));
                    if (n1 != n2)
                        return n1.CompareTo(n2);
                    // The numbers are equal but spelled differently, so the first differing digit
                    // decides: "a01" versus "a1" compares '0' with '1' and sorts "a01" first.
                    return ch1.CompareTo(ch2);
                }
                else
                    return ch1.ToString().CompareTo(ch2.ToString());
            }
        }
        // One string ran out: the one with fewer characters left sorts first, so "file" comes
        // before "file2", and equal remainders give 0.
        return (s1.Length - p1).CompareTo(s2.Length - p2);
    }
    public int Compare(string x, string y)
    {
        return Core(x, y);
    }
}
public static class ResultTypeEx
{
    /// <summary>
    /// Each check tests membership in a fixed list of outcomes. 和棋 is in none of the three lists.
    /// </summary>
    public static bool Is黑胜(this ResultType type) => type.In(ResultType.黑胜, ResultType.黑中盘胜, ResultType.白超时黑胜, ResultType.白断线黑胜, ResultType.白弃权黑胜);
    public static bool Is白胜(this ResultType type) => type.In(ResultType.白胜, ResultType.白中盘胜, ResultType.黑超时白胜, ResultType.黑断线白胜, ResultType.黑弃权白胜);
    public static bool Is双方不得分的情况(this ResultType type) => type.In(ResultType.未设置, ResultType.双方弃权, ResultType.黑断线白放弃, ResultType.白断线黑放弃, ResultType.双方断线);

    /// <summary>
    /// Wins map to short codes ("B+", "B+R", "B+T" and the white equivalents), and 和棋 maps to "0".
    /// Forfeit and disconnect outcomes return the enum name, and any other value returns null.
    /// </summary>
    public static string ToStdMessage(this ResultType type)
    {
        switch (type)
        {
            case ResultType.黑胜: return "B+"; //"B+Won",
            case ResultType.黑中盘胜: return "B+R"; //"B+Resign",
            case ResultType.白超时黑胜: return "B+T";//"B+Time",
            case ResultType.白胜: return "W+"; //"W+Won",
            case ResultType.白中盘胜: return "W+R"; //"W+Resign",
            case ResultType.黑超时白胜: return "W+T";//"W+Time",
            case ResultType.和棋: return "0";
            case ResultType.双方弃权: //fall through
            case ResultType.双方断线: //fall through
            case ResultType.黑断线白放弃: //fall through
            case ResultType.白断线黑放弃: //fall through
            case ResultType.白断线黑胜: //fall through
            case ResultType.黑断线白胜: //fall through
            case ResultType.黑弃权白胜: //fall through
            case ResultType.白弃权黑胜: return type.ToString();
            default: return null;
        }
    }
}

public class JsonDic : System.Collections.Generic.Dictionary<string, object>
{
    /// <summary>
    /// Serialises the whole dictionary again on each read.
    /// </summary>
    public string Json { get => Def.Serialize(this); }
    public System.Collections.Generic.Dictionary<string, object> Data 
    {
        get
        {
            // A "data" entry that is not a Dictionary<string, object> throws InvalidCastException,
            // while a null entry yields null.
            return ContainsKey("data") ? (System.Collections.Generic.Dictionary<string, object>)this["data"] : null;
        }
    }
    public string Str(string key)
    {
        if (!ContainsKey(key)) return null;
        // A missing key and a null value both give null.
        return this[key]?.ToString();
    }
    public int Int(string key)
    {
        if (!ContainsKey(key)) return 0;
        // A missing key gives 0, but a present null value throws on ToString. The text is
        // converted by Parser.ToInt.
        return Parser.ToInt(this[key].ToString());
    }
}
