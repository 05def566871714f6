/*
 * Builds and reads eight-character resource IDs: a one-letter type prefix from a RidRule, five
 * characters from a content hash, and two characters that encode a bucketed content length, all
 * written with Gbl.SetN60 as base-60 digits. The static constructor fills TypeList with one rule
 * per Res8.Type before any member runs. The static helpers then look a rule up by prefix or type,
 * classify an ID by its first letter, map it to a file extension and path, and save content there.
 * Sound IDs use their own layout, which carries a rate index and a duration. A separate section
 * packs XML text and PNG bytes into one buffer and splits them again.
 */
using System;
using System.Text;
using Aliyun.OSS;
using BelsaVo.Wf;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using BelsaVo;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Wj
{
#nullable enable
    #region class Res8
    public static class Res8
    {
        #region 系数 1024
        public const int FigureCount = 6;
        public const int PhotoWidth = 100;
        public const int PhotoHeight = 150;
        public const int FaceWidth = 53;
        public const int FaceHeight = 51;
        /// <summary>
        /// Written as the first four bytes of every mixed-image buffer, and required by
        /// Parse混合图像Buffer before it reads anything else.
        /// </summary>
        public static int 混合图像DefaultHead = 0x4757545C;

        #region 系数
        /// <summary>
        /// Pairs a resource type with the one-letter prefix that starts its IDs.
        /// </summary>
        public class TypeInfo
        {
            public Res8.Type Type;
            public string Prefix;
        }
        /// <summary>
        /// Maps a content length onto a two-digit base-60 code from 0 to 3599 and back. Codes below
        /// 3000 step by 因子3000 bytes, and each later band (3000, 3100, ..., 3599) steps by a larger
        /// factor, starting where the previous band ends, at 基值xxxx.
        /// </summary>
        public class RidRule : TypeInfo
        {
            public int 因子3000;
            public int 基值3000;

            public int 因子3100 ;
            public int 基值3100 ;

            public int 因子3200 ;
            public int 基值3200 ;

            public int 因子3300 ;
            public int 基值3300 ;

            public int 因子3400 ;
            public int 基值3400 ;

            public int 因子3500 ;
            public int 基值3500 ;

            public int 因子3550 ;
            public int 基值3550 ;

            public int 因子3590 ;
            public int 基值3590 ;

            public int 因子3599 ;
            public int 基值3599 ;

            private const int 声音第4位倍数因子 = 16;
            /// <summary>
            /// Indexed by the base-60 value of an ID's fifth character. Entries 0 and 1 are -1, so
            /// those indices are rejected, and the remaining entries rise so that Get第4位倍数因子 can
            /// search for a bracket.
            /// </summary>
            private int[] 声音第4位倍数值 = new int[]
            {
                -1, -1,
                1, 2, 4, 6, 8, 10, 12, 14, 16, 20, 24, 28, 32, 40, 48, 56, 64, 72, 80,
                88, 96, 104, 112, 120, 128, 136, 144, 152, 160, 168, 176, 184, 192, 200,
                208, 216, 224, 232, 240, 248, 256, 272, 288, 304, 320, 336, 352, 368, 384, 400,
                416, 432, 448, 464, 480, 520, 600
            };

            /// <summary>
            /// val3000 is floored to a multiple of 3000, so it must be at least 3000 or
            /// Make文件长度3600 divides by zero; every rule in the static constructor passes 3000 or
            /// more. With val3000 = 3000 the factors are 1, 5, 10, 25, 50, 100, 500, 2500 and
            /// 20000, and the band starts are 3000, 3500, 4500, 7000, 12000, 22000, 47000, 147000
            /// and 327000. PhotoWidth (100) is used here only as a band-width multiplier.
            /// </summary>
            public RidRule(string prefix, Res8.Type type, int val3000)
            {
                this.Type = type;
                this.Prefix = prefix;

                因子3000 = val3000 / 3000;
                基值3000 = 因子3000 * 3000;

                因子3100 = 因子3000 * 5;
                基值3100 = 基值3000 + 因子3100 * PhotoWidth;

                因子3200 = 因子3000 * 10;
                基值3200 = 基值3100 + 因子3200 * PhotoWidth;

                因子3300 = 因子3000 * 25;
                基值3300 = 基值3200 + 因子3300 * PhotoWidth;

                因子3400 = 因子3000 * 50;
                基值3400 = 基值3300 + 因子3400 * PhotoWidth;

                因子3500 = 因子3000 * PhotoWidth;
                基值3500 = 基值3400 + 因子3500 * PhotoWidth;

                因子3550 = 因子3000 * 500;
                基值3550 = 基值3500 + 因子3550 * 50;

                因子3590 = 因子3000 * 2500;
                基值3590 = 基值3550 + 因子3590 * 40;

                因子3599 = 因子3000 * 20000;
                基值3599 = 基值3590 + 因子3599 * 9;
            }

            /// <summary>
            /// Inverse of Make文件长度3600: it returns the start of the bucket the code names, so the
            /// real length lies between the result and the result plus that band's factor. With the
            /// 3000 rule, code 3150 gives 3500 + 10 × 50 = 4000 for any length from 4000 to 4009.
            /// </summary>
            public int GetLength(string rid)
            {
                // rid最后两位：0-59
                // 根据值来计算最大字节数
                var back6 = rid[6];
                var back7 = rid[7];
                // Characters 6 and 7 are read as the high and low base-60 digits, giving a code
                // from 0 to 3599, so the ID must have at least eight characters.
                var val3600 = Gbl.GetN60(back6) * 60 + Gbl.GetN60(back7);
                if (val3600 < 3000)
                    return 因子3000 * val3600;
                else if (val3600 < 3100)
                    return 基值3000 + 因子3100 * (val3600 - 3000);
                else if (val3600 < 3200)
                    return 基值3100 + 因子3200 * (val3600 - 3100);
                else if (val3600 < 3300)
                    return 基值3200 + 因子3300 * (val3600 - 3200);
                else if (val3600 < 3400)
                    return 基值3300 + 因子3400 * (val3600 - 3300);
                else if (val3600 < 3500)
                    return 基值3400 + 因子3500 * (val3600 - 3400);
                else if (val3600 < 3550)
                    return 基值3500 + 因子3550 * (val3600 - 3500);
                else if (val3600 < 3590)
                    return 基值3550 + 因子3590 * (val3600 - 3550);
                else if (val3600 < 3599)
                    return 基值3590 + 因子3599 * (val3600 - 3590);
                else
                    return 基值3599;
            }

            /// <summary>
            /// A null array gives null. Otherwise the ID is the prefix, five hash digits and two
            /// length digits, so a one-letter prefix yields eight characters.
            /// </summary>
            public string GetRID(byte[] content)
            {
                if (content == null)
                    return null;

                var val3600 = Make文件长度3600(content.Length);
                return Prefix + GetCRC12345(content) + Gbl.SetN60(val3600 / 60).ToString() + Gbl.SetN60(val3600 % 60).ToString();
            }

            /// <summary>
            /// Same layout as the byte overload, but the hash is the string's GetHashCode and the
            /// length counted is the number of chars, not bytes.
            /// </summary>
            public string GetRID(string content)
            {
                if (content == null)
                    return null;

                var val3600 = Make文件长度3600(content.Length);
                return Prefix + GetCRC12345(content) + Gbl.SetN60(val3600 / 60).ToString() + Gbl.SetN60(val3600 % 60).ToString();
            }

            /// <summary>
            /// Finds the first band whose start the length has not reached, then divides the
            /// remainder by that band's factor, rounding down. Lengths of 基值3599 and above all
            /// saturate at 3599. Example with the 3000 rule: 4005 falls in [3500, 4500), so the
            /// code is 3100 + 505 / 10 = 3150.
            /// </summary>
            private int Make文件长度3600(int len)
            {
                if (len < 基值3000)
                    return len / 因子3000;
                else if (len < 基值3100)
                    return 3000 + (len - 基值3000) / 因子3100;
                else if (len < 基值3200)
                    return 3100 + (len - 基值3100) / 因子3200;
                else if (len < 基值3300)
                    return 3200 + (len - 基值3200) / 因子3300;
                else if (len < 基值3400)
                    return 3300 + (len - 基值3300) / 因子3400;
                else if (len < 基值3500)
                    return 3400 + (len - 基值3400) / 因子3500;
                else if (len < 基值3550)
                    return 3500 + (len - 基值3500) / 因子3550;
                else if (len < 基值3590)
                    return 3550 + (len - 基值3550) / 因子3590;
                else if (len < 基值3599)
                    return 3590 + (len - 基值3590) / 因子3599;
                else
                    return 3599;
            }

            private string GetCRC12345(string source)
            {
                // Reduces the hash modulo 60^5 and splits it into five base-60 digits, most
                // significant first. The cast through uint keeps negative hashes non-negative.
                var val = (int)((uint)source.GetHashCode() % 777600000);
                var back1 = val / 12960000;
                val %= 12960000;
                var back2 = val / 216000;
                val %= 216000;
                var back3 = val / 3600;
                val %= 3600;
                var back4 = val / 60;
                var back5 = val % 60;
                return Gbl.SetN60(back1).ToString() + Gbl.SetN60(back2).ToString() + Gbl.SetN60(back3).ToString() + Gbl.SetN60(back4).ToString() + Gbl.SetN60(back5).ToString();
            }

            /// <summary>
            /// Same five-digit split, applied to the byte hash from GetCRC12345_Core.
            /// </summary>
            private string GetCRC12345(byte[] source)
            {
                var val = (int)((uint)GetCRC12345_Core(source) % 777600000);
                var back1 = val / 12960000;
                val %= 12960000;
                var back2 = val / 216000;
                val %= 216000;
                var back3 = val / 3600;
                val %= 3600;
                var back4 = val / 60;
                var back5 = val % 60;
                return Gbl.SetN60(back1).ToString() + Gbl.SetN60(back2).ToString() + Gbl.SetN60(back3).ToString() + Gbl.SetN60(back4).ToString() + Gbl.SetN60(back5).ToString();
            }

            /// <summary>
            /// Polynomial hash (val × 31 + byte) over at most the first 2,000,000 bytes, sampling
            /// more sparsely as it goes: after each run of add reads, the stride grows from 1 to 3,
            /// 7, 15 and so on. Inputs above 500,000 bytes use runs of 10,000; others use 20,000. A
            /// 30,000-byte array reads bytes 0 to 19,999 one by one, then every third byte from
            /// 20,000, stopping once the index reaches 30,000. The array must not be empty, since
            /// the first read is at index 0.
            /// </summary>
            private int GetCRC12345_Core(byte[] source)
            {
                int val = 0;
                int back = Math.Min(2000_000, source.Length);
                int add = (back > 500_000 ? 10_000 : 20_000);
                int time = 1;
                int index = 0;
                while (true)
                {
                    for (int i = 0; i < add; i++)
                    {
                        val = 31 * val + source[index];
                        index += time;
                        if (index >= back)
                            return val;
                    }
                    time = time * 2 + 1;
                }
            }

            /// <summary>
            /// Byte size of a sound ID: the table entry selected by character 4, times 16, times
            /// the seconds encoded in characters 5 to 7 as a three-digit base-60 number. Example: a
            /// character-4 digit of 2 selects 1, giving 16 per second, and characters 5 to 7 worth
            /// 0, 1 and 30 give 90 seconds, so 1,440 bytes.
            /// </summary>
            public int GetBytes_声音资源(string rid)
            {
                var back4 = Gbl.GetN60(rid[4]);
                int num_16 = 声音第4位倍数值[back4] * 声音第4位倍数因子;
                // Indices 0 and 1 hold -1, so they produce a negative product and are rejected. An
                // index past the end of the table throws from the array access instead.
                if (num_16 < 0)
                    throw Gbl.Exception("声音Rid非法！");
                var sec = Gbl.GetN60(rid[5]) * 60 * 60 + Gbl.GetN60(rid[6]) * 60 + Gbl.GetN60(rid[7]);
                return sec * num_16;
            }

            /// <summary>
            /// Builds "S" plus seven base-60 digits: three from the byte hash modulo 60^3, one
            /// table index from the bytes-per-second ratio, and three from the duration. The
            /// duration is clamped to 215,999 (60^3 − 1) so it fits in three digits. GetBytes_声音资源
            /// reads these same positions, 4 to 7.
            /// </summary>
            public string GetRID_带时长的声音资源(byte[] source)
            {
                var duration = GetSndDuration(source);
                var val = (int)((uint)GetCRC12345_Core(source) % 216000);
                var back2 = val / 3600;
                val %= 3600;
                var back3 = val / 60;
                var back4 = val % 60;
                var back5 = Get第4位倍数因子(duration, source.Length);
                if (duration >= 216000)
                    duration = 215_999;
                var sec = duration;
                var back6 = sec / 3600;
                sec %= 3600;
                var back7 = sec / 60;
                var back8 = sec % 60;

                return "S" + Gbl.SetN60(back2) + Gbl.SetN60(back3) + Gbl.SetN60(back4)
                    + Gbl.SetN60(back5) + Gbl.SetN60(back6) + Gbl.SetN60(back7) + Gbl.SetN60(back8);
            }

            private int GetSndDuration(byte[] source)
            {
                TimeSpan timeSpan = TimeSpan.Zero;
                return (int)timeSpan.TotalSeconds;
            }

            /// <summary>
            /// Divides length by duration, then adds 15 and divides by 16, which rounds up to units
            /// of 16. It returns the index of the last table entry not above that value. A ratio
            /// under 15 is rejected, which keeps the result at index 2 or higher and away from the
            /// -1 entries; a value of 600 or more finds no bracket and throws. Example: 2,000 bytes
            /// per second gives 2,015 / 16 = 125, which lies between 120 and 128, so the index of
            /// 120 is returned.
            /// </summary>
            private int Get第4位倍数因子(int dur, int len)
            {
                int val_1 = len / dur;
                if (val_1 < 15)
                    throw Gbl.Exception("声音内容非法！");

                val_1 = (val_1 + 15) / 声音第4位倍数因子;
                for (int i = 3; i < 声音第4位倍数值.Length; i++)
                {
                    if (val_1 < (int)声音第4位倍数值[i])
                        return i - 1;
                }
                throw Gbl.Exception("声音内容非法：" + val_1.ToString());
            }
        }
        #endregion

        #region public static List<RidRule> TypeList { get; private set; }
        /// <summary>
        /// Filled once by the static constructor. Lookups use Single, which throws when no rule, or
        /// more than one rule, matches.
        /// </summary>
        public static List<RidRule> TypeList { get; private set; }
        #endregion

        /// <summary>
        /// Cached sound rule, used by Get声音资源字节数.
        /// </summary>
        public static RidRule Rule_Mp3 { get; private set; }

        #region 资源类型
        public enum Type
        {
            未定义 = 0,
            Xml配置 = 1,
            Csx代码 = 2,
            Sgf围棋 = 3,
            Sgf象棋 = 4,
            Sgf国象 = 5,
            Sgf故事 = 6,
            Jvg图像 = 7,
            Png图像 = 8,
            Bmp图像 = 9,
            Jpg图像 = 10,
            Gif图像 = 11,
            Pnx图像 = 12,
            Mp3声音 = 13,
            Swf动画 = 14,
            Dll资源 = 15,
            Wmv视频 = 16
        }

        static Res8()
        {
            // Each rule has a distinct prefix letter, and the first-letter tests further down
            // (Is文本, Is图像, Is声音 and the rest) depend on where these letters fall in the alphabet.
            TypeList = new List<RidRule>
            {
                new RidRule("A", Type.Xml配置, 6000), new RidRule("B", Type.Csx代码, 3000),
                new RidRule("D", Type.Sgf围棋, 3000), new RidRule("E", Type.Sgf象棋, 3000), new RidRule("F", Type.Sgf国象, 3000), new RidRule("I", Type.Sgf故事, 3000),
                new RidRule("J", Type.Jvg图像, 600_0), new RidRule("K", Type.Png图像, 6_0000), new RidRule("M", Type.Bmp图像, 12_0000), new RidRule("N", Type.Jpg图像, 6_0000),
                new RidRule("O", Type.Gif图像, 12_0000), new RidRule("P", Type.Pnx图像, 12_0000),
                new RidRule("S", Type.Mp3声音, 30000), new RidRule("T", Type.Swf动画, 6_0000), new RidRule("U", Type.Dll资源, 12_0000), new RidRule("Y", Type.Wmv视频, 300_0000)
            };
            // Must run after TypeList is filled; Single throws unless exactly one sound rule
            // exists.
            Rule_Mp3 = TypeList.Single(r => r.Type == Type.Mp3声音);
        }
        #endregion

        #region RID/文件内容/StringBuilder
        /// <summary>
        /// Maps the prefix letter to an extension. The four Sgf letters share "sgf", and any letter
        /// without a case throws.
        /// </summary>
        public static string GetFileExt(string rid)
        {
            if (rid == null)
                return null;

            switch (rid[0])
            {
                case 'A':
                    return "xml";
                case 'B':
                    return "csx";
                case 'D':
                case 'E':
                case 'F':
                case 'I':
                    return "sgf";
                case 'J':
                    return "jvg";
                case 'K':
                    return "png";
                case 'M':
                    return "bmp";
                case 'N':
                    return "jpg";
                case 'O':
                    return "gif";
                case 'P':
                    return "pnx";
                case 'S':
                    return "mp3";
                case 'T':
                    return "swf";
                case 'U':
                    return "dll";
                case 'Y':
                    return "wmv";
                default:
                    throw Gbl.Exception();
            }
        }

        public static bool Is文本(string rid) => rid[0] < 'K'; // 绘图文件是文本格式，插件代码是Byte格式

        public static bool IsXml(string rid) => rid[0] == 'A';
        public static bool IsSgf(string rid) => 'D' <= rid[0] && rid[0] < 'J';
        public static bool IsSvg(string rid) => 'J' == rid[0];
        public static bool Is图像(string rid) => 'K' <= rid[0] && rid[0] < 'P';
        public static bool IsPnx(string rid) => 'P' == rid[0];
        /// <summary>
        /// True for 'R' and 'S'.
        /// </summary>
        public static bool Is声音(string rid) { char c = rid[0]; return 'Q' < c && c <= 'S'; }
        public static bool Is视频(string rid) => 'Y' == rid[0];
        /// <summary>
        /// IDs with these letters go through Gbl.UnZip before SaveFileToAppData writes them.
        /// </summary>
        public static bool Is需要压缩(string rid) => rid[0].In('M', 'N', 'O', 'P', 'Q', 'U');

        /// <summary>
        /// These three inspect the first character of content rather than of an ID, so an empty
        /// string throws.
        /// </summary>
        public static bool IsXml文本(string resText) => resText[0].In('<', '&');
        public static bool IsSgf文本(string resText) => resText[0] == '(';
        public static bool Is内容文本(string resText) => resText[0].In('(', '<', '&');
        #endregion

        /// <summary>
        /// The assert checks that binary content is paired with a non-text type; the string
        /// overload checks the reverse.
        /// </summary>
        public static string MakeRID(Type type, byte[] content)
        {
            Gbl.Assert(!type.Is文本());
            var rule = TypeList.Single(r => r.Type == type);
            return rule.GetRID(content);
        }

        public static string MakeRID(Type type, string content)
        {
            Gbl.Assert(type.Is文本());
            var rule = TypeList.Single(r => r.Type == type);
            return rule.GetRID(content);
        }

        public static int Get声音资源字节数(string rid)=>Rule_Mp3.GetBytes_声音资源(rid);

        /// <summary>
        /// Uses only the first character, and an ID whose letter has no rule makes Single throw.
        /// </summary>
        public static Type GetType(string rid) => TypeList.Single(r => r.Prefix == rid.Substring(0, 1)).Type;

        public static string Get字母前缀(Res8.Type type) => TypeList.Single(r => r.Type == type).Prefix;

        // 在此添加新的资源类型
        public static Type GetTypeFromFileExt(string path)
        {
            // Takes the last three characters of the path, so "a.jpeg" yields "peg" and is
            // rejected at the end.
            var end = path.Substring(path.Length - 3);
            if (String.Equals(end,"sgf", StringComparison.CurrentCultureIgnoreCase))
            {
                // For sgf files the GM property decides the kind. The checks run in order, so the
                // GM[90] test that also requires the AP tag must come before the plain GM[90]
                // test, which maps to Sgf围棋.
                var text = File.ReadAllText(path);
                if (text.Contains("GM[") || text.Contains("GaMe["))
                {
                    if (text.Contains("GM[1]")) return Type.Sgf围棋;
                    if (text.Contains("GM[3]")) return Type.Sgf国象;
                    if (text.Contains("GM[7]")) return Type.Sgf象棋;

                    if (text.Contains("GM[90]") && text.Contains("AP[BelsaVo:SgfParser.V2]")) return Type.Sgf故事;
                    if (text.Contains("GM[60]")) return Res8.Type.Sgf故事;
                    if (text.Contains("GM[61]")) return Res8.Type.Sgf故事;
                    if (text.Contains("GM[62]")) return Res8.Type.Sgf故事;
                    if (text.Contains("GM[69]")) return Res8.Type.Sgf故事;

                    if (text.Contains("GM[70]")) return Res8.Type.Sgf国象;
                    if (text.Contains("GM[71]")) return Res8.Type.Sgf国象;
                    if (text.Contains("GM[72]")) return Res8.Type.Sgf国象;
                    if (text.Contains("GM[79]")) return Res8.Type.Sgf国象;

                    if (text.Contains("GM[80]")) return Res8.Type.Sgf象棋;
                    if (text.Contains("GM[81]")) return Res8.Type.Sgf象棋;
                    if (text.Contains("GM[82]")) return Res8.Type.Sgf象棋;
                    if (text.Contains("GM[89]")) return Res8.Type.Sgf象棋;

                    if (text.Contains("GM[90]")) return Res8.Type.Sgf围棋;
                    if (text.Contains("GM[91]")) return Res8.Type.Sgf围棋;
                    if (text.Contains("GM[92]")) return Res8.Type.Sgf围棋;
                    if (text.Contains("GM[99]")) return Res8.Type.Sgf围棋;
                    throw Gbl.Exception("不可识别的Sgf文件内容！");
                }
                else
                    switch (DzData.项目)
                    {
                        // Files without any GM tag fall back to the current project setting in
                        // DzData.项目.
                        case "围棋": return Type.Sgf围棋;
                        case "象棋": return Type.Sgf象棋;
                        case "国象": return Type.Sgf国象;
                        default: throw Gbl.Exception();
                    }
            }

            // Other extensions match the first enum name that starts with them, ignoring case: for
            // example, "png" gives Png图像 and "mp3" gives Mp3声音.
            foreach (Res8.Type type in Enum.GetValues(typeof(Type)))
                if (type.ToString().StartsWith(end, StringComparison.CurrentCultureIgnoreCase))
                    return type;

            throw Gbl.Exception("不可识别的资源后缀：" + path);
        }
        #endregion

        #region 存取文件
        // 资源在固定位置的路径
        public static string GetPath(string rid) => Ad.GetCommon8Path(rid + "." + GetFileExt(rid));
        /// <summary>
        /// Picks the rule whose prefix starts the ID and decodes characters 6 and 7 through it; any
        /// exception passes on to the caller.
        /// </summary>
        public static int GetLength(string rid)
        {
            try
            {
                return TypeList.Single(r => rid.StartsWith(r.Prefix)).GetLength(rid);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // 保存制定文本内容到RID指定的路径
        public static bool SaveTextToAppData(string rid, string txt)
        {
            // Reports a failed write through Gbl.Error and returns false instead of throwing.
            var path = GetPath(rid);
            try
            {
                System.IO.File.WriteAllText(path, txt);
                return true;
            }
            catch (Exception e)
            {
                Gbl.Error(e);
                return false;
            }
        }

        // 保存制定内容到RID指定的路径
        public static bool SaveFileToAppData(string rid, byte[] buffer)
        {
            var path = GetPath(rid);
            try
            {
                // Types listed in Is需要压缩 are passed through Gbl.UnZip and the result is written;
                // all others are written as received.
                if (Is需要压缩(rid))
                    System.IO.File.WriteAllBytes(path, Gbl.UnZip(buffer));
                else
                    System.IO.File.WriteAllBytes(path, buffer);
            }
            catch (Exception e)
            {
                Gbl.Error(e);
                return false;
            }
            return true;
        }
        #endregion

        #region 客户端资源函数
        /// <summary>
        /// First three letters of the enum name, so all four Sgf types share "Sgf".
        /// </summary>
        public static string GetXmlElementName(Type type) => type.ToString().Substring(0, 3);
        public static string GetXmlElementName(string rid) => GetXmlElementName(GetType(rid));

        public static bool IsExists(string rid)
        {
            var file = rid + "." + GetFileExt(rid);
            // Lists matches for the exact file name in Ad.Common8Path, then keeps only paths that
            // end with that name under a case-sensitive culture comparison.
            var files = Directory.GetFiles(Ad.Common8Path, file);
            return files.Any(f => f.EndsWith(file, StringComparison.CurrentCulture));
        }

        #region 混合图像：[DefaultHead][xmlBytes.Length][xmlBytes][pngBytes]
        /// <summary>
        /// The path has no extension; the ".png" and ".xml" files beside it must both exist, or the
        /// read throws.
        /// </summary>
        public static byte[] Make混合图像Buffer(string path)
        {
            var pngPath = path + ".png";
            var xmlPath = path + ".xml";
            var pngContent = File.ReadAllBytes(pngPath);
            var xmlContent = File.ReadAllText(xmlPath);
            return Make混合图像Buffer(pngContent, xmlContent);
        }

        /// <summary>
        /// Layout: a 4-byte header constant, a 4-byte XML byte count, the XML as UTF-16, then the
        /// PNG bytes; a null PNG leaves the buffer ending after the XML. Example: XML "ab" is 4
        /// bytes, so with a 100-byte PNG the buffer is 8 + 4 + 100 = 112 bytes, and the PNG starts
        /// at offset 12.
        /// </summary>
        public static byte[] Make混合图像Buffer(byte[]? pngContent, string xmlContent)
        {
            var xmlBytes = Encoding.Unicode.GetBytes(xmlContent);

            int bufLen = 8 + xmlBytes.Length + (pngContent == null ? 0 : pngContent.Length);
            var buffer = new byte[bufLen];

            ExtendedMethods.ToBytes(混合图像DefaultHead, buffer, 0);
            ExtendedMethods.ToBytes(xmlBytes.Length, buffer, 4);
            xmlBytes.CopyTo(buffer, 8);
            if (pngContent != null)
                pngContent.CopyTo(buffer, 8 + xmlBytes.Length);
            return buffer;
        }

        /// <summary>
        /// Decodes the PNG section with BmpHelper.Bytes2Bitmap. On a bad header both outputs are
        /// null and false is returned.
        /// </summary>
        public static bool Parse混合图像Buffer(byte[] buf, out string xmlContent, out Image? png)
        {
            if (!Parse混合图像Buffer(buf, out xmlContent, out byte[] pngBytes))
            {
                png = null;
                return false;
            }

            png = BmpHelper.Bytes2Bitmap(pngBytes);
            return true;
        }

        public static bool Parse混合图像Buffer(byte[] buf, out string xmlContent, out byte[] png)
        {
            // A buffer that does not start with the header constant is rejected with null outputs,
            // after Gbl.Break.
            if(ExtendedMethods.ToInt(buf,0)!=混合图像DefaultHead)
            {
                Gbl.Break();
                xmlContent = null;
                png = null;
                return false;
            }

            int xmlLen = ExtendedMethods.ToInt(buf, 4);
            xmlContent = Encoding.Unicode.GetString(buf, 8, xmlLen);
            // Everything after the XML is taken as PNG, so a buffer made with a null PNG yields an
            // empty array.
            int pngLen = buf.Length - xmlLen - 8;
            png = new byte[pngLen];
            Array.Copy(buf, 8 + xmlLen, png, 0, pngLen);
            return true;
        }
        #endregion
        #endregion
    }
    #endregion // class Res8
}
