/*
 * Res8 wraps an eight-character resource identifier whose first letter selects a RidRule from
 * TypeList; that rule both builds identifiers from content and decodes an approximate byte size
 * back out of them. A generic identifier is the letter, five base-60 hash digits, then two base-60
 * digits holding a length bucket from 0 to 3599, while the sound, image and Sgf variants repurpose
 * positions for duration, pixel size or content category. The letter also fixes the file extension
 * and the path under Def.Common8Path, where the read and write methods work. The instance
 * accessors for durations and sizes depend on rule instances captured inside the TypeList
 * initializer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static BelsaVo.StrEx;
using static BelsaVo.Gbl;

namespace BelsaVo
{
    public class Res8
    {
        public const int FigureCount = 6;
        public const int PhotoWidth = 100;
        public const int PhotoHeight = 150;
        public const int FaceWidth = 53;
        public const int FaceHeight = 51;

        /// <summary>
        /// The whole identifier; every member reads it directly, and only the constructor checks
        /// its length.
        /// </summary>
        private string Val;

        /// <summary>
        /// Maps a content length to one of 3600 buckets with piecewise width: the first 3000
        /// buckets are 因子3000 wide and each later range is coarser, so two base-60 digits can span
        /// far larger sizes.
        /// </summary>
        public class RidRule : TypeInfo
        {
            public int 因子3000, 基值3000;
            public int 因子3100, 基值3100;
            public int 因子3200, 基值3200;
            public int 因子3300, 基值3300;
            public int 因子3400, 基值3400;
            public int 因子3500, 基值3500;
            public int 因子3550, 基值3550;
            public int 因子3590, 基值3590;
            public int 因子3599, 基值3599;

            public RidRule(string prefix, Type type, int val3000)
            {
                Type = type;
                Prefix = prefix;

                // val3000 is rounded down to a multiple of 3000. Each 基值 is the first length of
                // its range, that is the previous base plus the previous factor times that range's
                // bucket count (PhotoWidth, 100, serves as the count for the 100-bucket ranges).
                // With val3000=3000 the factors are 1,5,10,25,50,100,500,2500,20000 and the bases
                // 3000,3500,4500,7000,12000,22000,47000,147000,327000.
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
            /// 从Rid取实际值
            /// </summary>
            public virtual int GetBytes(string rid)
            {
                // Positions 6 and 7 hold the bucket as two base-60 digits, so n8 is 0..3599 and
                // the result is the lower bound of that bucket; with val3000=3000, bucket 3001
                // gives 3000+5*1=3005.
                var e = rid[6];
                var f = rid[7];
                var n8 = GetN60(e) * 60 + GetN60(f);

                if (n8 < 3000)
                    return 因子3000 * n8;

                if (n8 < 3100)
                    return 基值3000 + 因子3100 * (n8 - 3000);

                if (n8 < 3200)
                    return 基值3100 + 因子3200 * (n8 - 3100);

                if (n8 < 3300)
                    return 基值3200 + 因子3300 * (n8 - 3200);

                if (n8 < 3400)
                    return 基值3300 + 因子3400 * (n8 - 3300);

                if (n8 < 3500)
                    return 基值3400 + 因子3500 * (n8 - 3400);

                if (n8 < 3550)
                    return 基值3500 + 因子3550 * (n8 - 3500);

                if (n8 < 3590)
                    return 基值3550 + 因子3590 * (n8 - 3550);

                if (n8 < 3599)
                    return 基值3590 + 因子3599 * (n8 - 3590);

                // Bucket 3599 stands for everything from 基值3599 up, because larger contents
                // saturate there.
                return 基值3599;
            }

            /// <summary>
            /// Hash魔数
            /// </summary>
            public virtual Res8 GetRID(byte[] content)
            {
                // The string built below becomes a Res8 through the implicit conversion, whose
                // constructor asserts eight characters.
                if (content == null) throw Gbl.Exception();

                var len = Make文件长度3600(content.Length);
                return Prefix + GetCRC12345(content) + SetN60(len / 60) + SetN60(len % 60);
            }

            public virtual Res8 GetRID(string content)
            {
                if (content == null) throw Gbl.Exception();

                // For text the bucket comes from the character count, not from an encoded byte
                // count.
                var len = Make文件长度3600(content.Length);
                return Prefix + GetCRC12345(content) + SetN60(len / 60) + SetN60(len % 60);
            }

            /// <summary>
            /// Inverse of GetBytes: finds the range by comparing with the bases, then divides the
            /// offset into it by that range's factor. With val3000=3000 a 10000-byte file lies in
            /// [7000,12000) and gets 3300+3000/50=3360, and GetBytes(3360) gives 7000+50*60=10000
            /// back.
            /// </summary>
            protected int Make文件长度3600(int len)
            {
                if (len < 基值3000)
                    return len / 因子3000;
                if (len < 基值3100)
                    return 3000 + (len - 基值3000) / 因子3100;
                if (len < 基值3200)
                    return 3100 + (len - 基值3100) / 因子3200;
                if (len < 基值3300)
                    return 3200 + (len - 基值3200) / 因子3300;
                if (len < 基值3400)
                    return 3300 + (len - 基值3300) / 因子3400;
                if (len < 基值3500)
                    return 3400 + (len - 基值3400) / 因子3500;
                if (len < 基值3550)
                    return 3500 + (len - 基值3500) / 因子3550;
                if (len < 基值3590)
                    return 3550 + (len - 基值3550) / 因子3590;
                if (len < 基值3599)
                    return 3590 + (len - 基值3590) / 因子3599;
                return 3599;
            }

            protected virtual string GetCRC12345(string source)
            {
                // 777600000 is 60^5, so the hash is reduced to exactly five base-60 digits, split
                // most significant first by 60^4, 60^3, 60^2 and 60; the cast to uint first makes
                // a negative hash non-negative.
                var n8 = (int)((uint)source.GetHashCode() % 777600000);
                var n8_5 = n8 / 12960000;
                n8 = n8 % 12960000;

                var n8_4 = n8 / 216000;
                n8 = n8 % 216000;

                var n8_3 = n8 / 3600;
                n8 = n8 % 3600;

                var n8_2 = n8 / 60;
                var n8_1 = n8 % 60;

                return SetN60(n8_5).ToString() + SetN60(n8_4) + SetN60(n8_3) + SetN60(n8_2) + SetN60(n8_1);
            }

            private string GetCRC12345(byte[] source)
            {
                // Same five-digit split as the string overload, applied to the sampled byte hash.
                var n8 = (int)((uint)GetCRC12345_Core(source) % 777600000);
                var n8_5 = n8 / 12960000;
                n8 = n8 % 12960000;

                var n8_4 = n8 / 216000;
                n8 = n8 % 216000;

                var n8_3 = n8 / 3600;
                n8 = n8 % 3600;

                var n8_2 = n8 / 60;
                var n8_1 = n8 % 60;

                return SetN60(n8_5).ToString() + SetN60(n8_4) + SetN60(n8_3) + SetN60(n8_2) + SetN60(n8_1);
            }

            /// <summary>
            /// Hashes a sample rather than every byte: only the first 2,000,000 bytes count, and
            /// after each block of step samples the stride grows 1, 3, 7, 15 and so on. A
            /// 1,000,000-byte input uses step 10000: bytes 0..9999, then every 3rd byte for 10000
            /// samples, then every 7th, until the index reaches len. Each sample updates N = N*31 +
            /// byte.
            /// </summary>
            protected int GetCRC12345_Core(byte[] source)
            {
                int N = 0;
                var len = Math.Min(2000000, source.Length);
                var step = len > 500000 ? 10000 : 20000;
                int rule = 1, i = 0;
                while (true)
                {
                    for (int j = 0; j < step; j++)
                    {
                        N = N * 31 + source[i];
                        i = i + rule;
                        if (i >= len) return N;
                    }
                    rule = rule * 2 + 1;
                }
            }
        }

        /// <summary>
        /// Text rule with factor 1 (val3000 3000) that hashes through StrEx.Hash instead of
        /// string.GetHashCode.
        /// </summary>
        public class RidRule_文本 : RidRule
        {
            public RidRule_文本() : base("C", Type.Txt文本, 3000) { }

            protected override string GetCRC12345(string source)
            {
                var n8 = (int)((uint)StrEx.Hash(source) % 777600000);
                var n8_5 = n8 / 12960000;
                n8 = n8 % 12960000;

                var n8_4 = n8 / 216000;
                n8 = n8 % 216000;

                var n8_3 = n8 / 3600;
                n8 = n8 % 3600;

                var n8_2 = n8 / 60;
                var n8_1 = n8 % 60;

                return SetN60(n8_5).ToString() + SetN60(n8_4) + SetN60(n8_3) + SetN60(n8_2) + SetN60(n8_1);
            }
        }

        /// <summary>
        /// Sound identifier: R, three hash digits, a byte-rate index at position 4, and the
        /// duration as three base-60 digits at positions 5 to 7.
        /// </summary>
        private class RidRule_Mp3R : RidRule
        {
            const int 第4位倍数因子 = 16;
            /// <summary>
            /// Indexed by the position-4 digit; an entry times 16 is the estimated bytes per unit
            /// of duration. Entries 0 and 1 are -1 and mark digits that GetRID never produces.
            /// </summary>
            int[] 第4位倍数值 = new[]{
                 -1,  -1,   1,   2,   4,   6,   8,  10,  12,  14,
                 16,  20,  24,  28,  32,  40,  48,  56,  64,  72,
                 80,  88,  96, 104, 112, 120, 128, 136, 144, 152,
                160, 168, 176, 184, 192, 200, 208, 216, 224, 232,
                240, 248, 256, 272, 288, 304, 320, 336, 352, 368,
                384, 400, 416, 432, 448, 464, 480, 520, 600
            };

            public RidRule_Mp3R(int val3000) : base("R", Type.Mp3声音R, val3000) { }

            /// <summary>
            /// 从Rid取实际值
            /// </summary>
            public override int GetBytes(string rid)
            {
                var c4 = rid[4];
                var n4 = GetN60(c4);
                var f4 = 第4位倍数值[n4];
                if (f4 < 0) throw Gbl.Exception("声音Rid非法！");

                // Estimated size is duration times entry times 16; e.g. digit 10 (entry 16) and
                // duration 60 give 60*256=15360.
                f4 *= 第4位倍数因子;
                var duration = Get时长(rid);
                var value = duration * f4;

                return value;
            }

            /// <summary>
            /// Hash魔数
            /// </summary>
            public override Res8 GetRID(byte[] source)
            {
                // The duration feeds both the duration digits and the rate digit; a zero duration
                // makes the rate calculation divide by zero.
                var dur = Def.GetSndDuration(source);

                var n8 = (int)((uint)GetCRC12345_Core(source) % 216000);//  60 * 60 * 60
                var n8_3 = n8 / 3600;
                n8 = n8 % 3600;

                var n8_2 = n8 / 60;
                var n8_1 = n8 % 60;

                // The rate digit is taken from the unclamped duration, before the cap below.
                var f4 = Get第4位倍数因子(dur, source.Length);

                // The cap at 215999 keeps the duration within three base-60 digits, split as
                // dur/3600, the remainder's sixties, and the last remainder.
                if (dur >= 216000) dur = 216000 - 1;
                var d3 = dur / 60 / 60;
                dur = dur % 3600;

                var d2 = dur / 60;
                var d1 = dur % 60;

                return "R" + SetN60(n8_3) + SetN60(n8_2) + SetN60(n8_1) + SetN60(f4) + SetN60(d3) + SetN60(d2) + SetN60(d1);
            }

            int Get第4位倍数因子(int dur, int len)
            {
                // len/dur is bytes per unit of duration; a ratio under 15 throws.
                var f = len / dur;
                if (f < 15) throw Gbl.Exception("声音内容非法！");

                // Adding 15 before dividing by 16 rounds up, and the loop then returns the index
                // whose entry is the largest not above f. E.g. len 1,920,000 and dur 60000 give
                // f=32, then 47/16=2, so index 3 (entry 2) is returned and GetBytes gives
                // 60000*2*16 back.
                f = (f + 15) / 第4位倍数因子;

                for (int i = 3; i < 第4位倍数值.Length; i++)
                {
                    if (f < 第4位倍数值[i])
                        return i - 1;
                }
                // Reached when f is at or above the last entry, 600.
                throw Gbl.Exception("声音内容非法：" + f);
            }

            public int Get时长(string rid)
            {
                // Reassembles positions 5 to 7 as base-60 digits, most significant first.
                return GetN60(rid[5]) * 60 * 60 + GetN60(rid[6]) * 60 + GetN60(rid[7]);
            }
        }

        private class RidRule_PngL : RidRule
        {
            /// <summary>
            /// Indexed by the position-5 digit: bytes per pixel times 100, with index 0 marking an
            /// invalid digit.
            /// </summary>
            int[] 第5位倍数值 = new[]{
                -1, 1,   2,   3,   4,   5,   6,   7,   8,   9,
                10, 20,  30,  40,  50,  60,  70,  80,  90, 100,
               110,120, 130, 140, 150, 160, 170, 180, 190, 200,
               210, 220, 230, 240, 250, 260, 270, 280, 290, 300,
               310, 320, 330, 340, 350, 360, 370, 380, 390, 400,
               420, 440, 460, 480, 500, 600, 700, 800, 900, 1000
            };

            /// <summary>
            /// Approximate side lengths in pixels, indexed by the digits at positions 6 and 7;
            /// index 0 is a placeholder, and 1920 is the largest value a side can be given.
            /// </summary>
            int[] 图像大小近似值 = new[]{
                      -1,
                1,    3,   6,  10,  15,  20,  25,  30,  35,  40,
               45,   50,  55,  60,  65,  70,  80,  90, 100, 110,
              120,  130, 140, 150, 160, 170, 180, 190, 200, 220,
              240,  260, 280, 300, 320, 340, 360, 380, 400, 450,
              500,  550, 600, 650, 700, 750, 800, 850, 900, 950,
              1000, 1100, 1200, 1300, 1400, 1500, 1700, 1920, 1920
            };

            public RidRule_PngL(int val3000) : base("L", Type.Png图像L, val3000) { }

            /// <summary>
            /// 从Rid取实际值
            /// </summary>
            public override int GetBytes(string rid)
            {
                var c5 = rid[5];
                var n5 = GetN60(c5);
                var f5 = 第5位倍数值[n5];
                if (f5 < 0) throw Gbl.Exception("图像Rid非法！");

                // The area is built from the bucketed sides, not the real ones, and then scaled by
                // entry/100; e.g. sides 100 and 150 with entry 200 give 15000*200/100=30000.
                var size = Get大小(rid);
                var Len = size.Width * size.Height;
                var value = Len * f5 / PhotoWidth;

                return value;
            }

            /// <summary>
            /// Hash魔数
            /// </summary>
            public override Res8 GetRID(byte[] source)
            {
                var bitmapSize = GetBitmapSize(source);

                // Four hash digits fit here (modulo 60^4); they fill positions 1 to 4, followed by
                // the bytes-per-pixel digit and the width and height indices.
                var n8 = (int)((uint)GetCRC12345_Core(source) % 12960000);
                var n8_5 = n8 / 216000;
                n8 = n8 % 216000;

                var n8_3 = n8 / 3600;
                n8 = n8 % 3600;

                var n8_2 = n8 / 60;
                var n8_1 = n8 % 60;

                // Each side maps to the index whose entry is the largest not above it: width 100
                // gives index 19 (100) and height 150 gives 24 (150). With a 30000-byte file the
                // ratio is 30000*100/15000=200, which is index 29.
                var widthFactor = Get图像大小近似值因子(bitmapSize.Width);
                var heightFactor = Get图像大小近似值因子(bitmapSize.Height);
                var f4 = Get第5位倍数因子(图像大小近似值[widthFactor] * 图像大小近似值[heightFactor], source.Length);

                return "L" + SetN60(n8_5) + SetN60(n8_3) + SetN60(n8_2) + SetN60(n8_1) + SetN60(f4) + SetN60(widthFactor) + SetN60(heightFactor);
            }

            private Size GetBitmapSize(byte[] source)
            {
                // Image data that cannot be decoded is logged and treated as 1x1, so RID creation
                // still completes.
                using (var ws = new MemoryStream())
                {
                    ws.Write(source, 0, source.Length);
                    ws.Position = 0;
                    try
                    {
                        var img = Image.FromStream(ws);
                        var size = img.Size;
                        img.Dispose();
                        return size;
                    }
                    catch (Exception e)
                    {
                        Gbl.Error(e);
                        return new Size(1, 1);//挽救
                    }
                }
            }

            private int Get第5位倍数因子(int approxArea, int len)
            {
                // Ratios at or above the last entry saturate at 59 instead of throwing.
                var f = len * PhotoWidth / approxArea;

                for (int i = 2; i < 第5位倍数值.Length; i++)
                {
                    if (f < 第5位倍数值[i])
                        return i - 1;
                }
                return 59;
            }

            private int Get图像大小近似值因子(int len)
            {
                // Sides of 1920 or more also saturate at index 59.
                for (int i = 2; i < 图像大小近似值.Length; i++)
                {
                    if (len < 图像大小近似值[i])
                        return i - 1;
                }
                return 59;
            }

            public Size Get大小(string rid)
            {
                return new Size(图像大小近似值[GetN60(rid[6])], 图像大小近似值[GetN60(rid[7])]);
            }
        }

        private class RidRule_Sgf棋类 : RidRule
        {
            public RidRule_Sgf棋类(string prefix, Type type, int val3000) : base(prefix, type, val3000) { }

            public static SgfType GetSgfType(string prefix2)
            {
                throw Gbl.Exception();
            }
        }

        private class RidRule_Sgf故事 : RidRule
        {
            public RidRule_Sgf故事(int val3000) : base("V", Type.Sgf故事, val3000) { }

            public static SgfType GetSgfType(string prefix2)
            {
                throw Gbl.Exception();
            }
        }

        public class TypeInfo
        {
            public Type Type;//枚举值
            public string Prefix;//前缀
        }

        public enum Type
        {
            未定义,
            Xml配置, Csx代码, Txt文本,
            Sgf对局D, Sgf对局E, Sgf对局F, Yml对局G, Yml课件H,
            Svg图像, Jvg图像, Png图像, Png图像L, Bmp图像, Jpg图像, Gif图像, Pnx图像,
            Mp3声音R, Mp3声音, Swf动画, Wmv视频,
            Dll资源, Sgf故事, Sgf围棋, Sgf中象, Sgf国象, Zip内容
        }

        public static StrDict Kata = (StrDict)@"ZJ47kbuY=&ZIp1Fjvj=BestNetwork\b6c96.txt.gz&Z0RUrbye=BestNetwork\b15c192.txt.gz&ZJEYQNyy=BestNetwork\b30c320.bin.gz&ZRIcbsyy=BestNetwork\b60c320.bin.gz";

        public static Res8 Cef => "ZeQ7JXyr";
        public static Res8 Cdp => "Zj6pC1w4";
        public static Res8 Cdp472 => "ZnmJfUwl";
        public static Res8 Gl2 => "ZqeS0Uyi";

        /// <summary>
        /// One rule per prefix letter, and no rule uses Q; lookups use Single, so each Type and
        /// each prefix must occur only once. Rule_PngL and Rule_Mp3R are set by the assignments
        /// inside this list, and because those properties have no initializers of their own, later
        /// static initialization does not overwrite them.
        /// </summary>
        public static List<RidRule> TypeList { get; private set; } = new List<RidRule>
        {
            new RidRule("A",Type.Xml配置,6000),new RidRule("B",Type.Csx代码,3000),new RidRule_文本(),
            new RidRule("D",Type.Sgf对局D,3000),new RidRule("E",Type.Sgf对局E,3000),
            new RidRule("F",Type.Sgf对局F,3000),new RidRule("G",Type.Yml对局G,3000),
            new RidRule("H",Type.Yml课件H,3000),new RidRule("I",Type.Svg图像,6000),
            new RidRule("J",Type.Jvg图像,6000),
            new RidRule("K",Type.Png图像,60000),(Rule_PngL = new RidRule_PngL(60000)),new RidRule("M",Type.Bmp图像,120000),
            new RidRule("N",Type.Jpg图像,60000),new RidRule("O",Type.Gif图像,120000),new RidRule("P",Type.Pnx图像,120000),
            (Rule_Mp3R = new RidRule_Mp3R(30000)),new RidRule("S",Type.Mp3声音,30000),new RidRule("T",Type.Wmv视频,3000000),
            new RidRule("U",Type.Dll资源,120000),
            new RidRule_Sgf故事(3000),new RidRule_Sgf棋类("W",Type.Sgf围棋,3000),
            new RidRule_Sgf棋类("X",Type.Sgf中象,3000),new RidRule_Sgf棋类("Y",Type.Sgf国象,3000),
            new RidRule("Z",Type.Zip内容,1200000)
        };

        #region 🔯静态方法

        public static Res8 MakeRID(Type type, byte[] content)
        {
            // Single throws when the type has no rule, as for 未定义.
            var r = TypeList.Single(r => r.Type == type);
            return r.GetRID(content);
        }

        public static Res8 MakeRID(Type type, string content)
        {
            var r = TypeList.Single(r => r.Type == type);
            return r.GetRID(content);
        }

        /// <summary>Sgf 内容（题目、局面、课件、棋谱、复盘、故事类）的 RID：首字母为项目（W 围棋、X 中象、Y 国象，
        /// 故事类为 V），第 2 位为内容分类（SgfTypes 中的序号），其后 4 位 Hash、2 位长度。</summary>
        public static Res8 MakeSgfRID(string sgf)
        {
            var type = BelsaVo.Sgf.SgfEx.检测类型(sgf);
            if (type == SgfType.Unknown) throw Gbl.Exception("不可识别的Sgf内容！");
            // Story content is tested first; anything that is not story, 围棋 or 中象 content is filed
            // as 国象.
            var resType = type.Is故事内容() ? Type.Sgf故事 : type.Is围棋内容() ? Type.Sgf围棋 : type.Is中象内容() ? Type.Sgf中象 : Type.Sgf国象;
            string rid = MakeRID(resType, sgf);
            // Keeps the letter, writes the category index at position 1 in place of the first hash
            // digit, and keeps positions 2 to 7. The index must stay under 60 for SetN60.
            return rid.Substring(0, 1) + SetN60(Array.IndexOf(SgfTypes, type)) + rid.Substring(2);
        }

        /// <summary>对局 Sgf 的 RID：D 围棋、E 中象、F 国象。</summary>
        public static Res8 MakeSgfRID对局(string sgf)
        {
            var type = BelsaVo.Sgf.SgfEx.检测类型(sgf);
            // Types that match none of the three games fall through to the throw.
            if (type.Is围棋内容()) return MakeRID(Type.Sgf对局D, sgf);
            if (type.Is中象内容()) return MakeRID(Type.Sgf对局E, sgf);
            if (type.Is国象内容()) return MakeRID(Type.Sgf对局F, sgf);
            throw Gbl.Exception("不可识别的对局Sgf内容！");
        }

        /// <summary>Sgf RID 第 2 位所表示的内容分类</summary>
        static readonly SgfType[] SgfTypes = (SgfType[])Enum.GetValues(typeof(SgfType));

        public static Res8 FromFile(string path, bool writeToCommon8 = false)
        {
            var t = GetTypeFromFileExt(path);

            // With writeToCommon8 the file is copied under its RID name only when no such file
            // exists, so identical content is stored once; text types are hashed from their text
            // and the rest from raw bytes.
            if (writeToCommon8)
            {
                if (t.Is文本())
                {
                    var txt = File.ReadAllText(path);
                    var rid = MakeRID(t, txt);
                    if (!rid.IsExist) File.Copy(path, rid.FullPath);
                    return rid;
                }
                else
                {
                    var data = File.ReadAllBytes(path);
                    var rid = MakeRID(t, data);
                    if (!rid.IsExist) File.Copy(path, rid.FullPath);
                    return rid;
                }
            }
            else
            {
                if (t.Is文本())
                {
                    return MakeRID(t, File.ReadAllText(path));
                }
                else
                {
                    return MakeRID(t, File.ReadAllBytes(path));
                }
            }
        }

        public static string Get字母前缀(Type type)
        {
            var r = TypeList.Single(r => r.Type == type);
            return r.Prefix;
        }

        public static Type GetTypeFromFileExt(string path)
        {
            // Only the last three characters count. yml and sgf files are read and classified by
            // their content, and png and mp3 are sent to the L and R variants, which the name
            // search below would not reach first.
            var ext = path.Right(3).ToLower();
            switch (ext)
            {
                case "yml":
                    var txt = File.ReadAllText(path);
                    return GetTypeFromYmlText(txt);
                // Builds a full Sgf RID only to read its type back from the prefix letter.
                case "sgf": return MakeSgfRID(File.ReadAllText(path)).ResType;
                case "png": return Type.Png图像L;
                case "mp3": return Type.Mp3声音R;
            }

            // Any other extension takes the first Type, in declaration order, whose name starts
            // with it case-insensitively; e.g. "jpg" gives Jpg图像, and no match gives 未定义.
            foreach (Type t in Enum.GetValues(typeof(Type)))
                if (t.ToString().StartsWith(ext, StringComparison.CurrentCultureIgnoreCase))
                    return t;

            return Type.未定义;
        }

        public static Type GetTypeFromYmlText(string yml)
        {
            // Characters 7 and 8 hold the category word; a text shorter than 9 characters throws
            // from Substring.
            var c3 = yml.Substring(7, 2);
            if (c3.In("棋谱", "复盘"))
                return Type.Yml对局G;
            else if (c3.In("走子", "死活", "标记", "问答", "成语", "知识", "课件", "局面"))
                return Type.Yml课件H;
            else if (c3.In("故事", "棋道", "儿歌", "视频", "弟子", "历史", "动物"))
                return Type.Yml课件H;
            else
                throw new YmlException($"不可识别的Yml类型：{c3}");
        }

        /// <summary>
        /// RID 转为xml元素的名称
        /// </summary>
        public static string GetXmlElementName(Type type)
        {
            // The first three characters of the enum name; e.g. Png图像L gives "Png".
            return type.ToString().Substring(0, 3);
        }

        /// <summary>
        /// RID 转为xml元素的名称
        /// </summary>
        public static string GetXmlElementName(Res8 rid)
        {
            return GetXmlElementName(rid.ResType);
        }

        //RID类型可以与string类型自动转换
        public static implicit operator Res8(string rid)
        {
            // A null string converts to null; any other string passes through the constructor's
            // length assertion.
            return rid == null ? null : new Res8(rid);
        }

        public static implicit operator string(Res8 rid)
        {
            return rid?.Val;
        }

        public static bool operator ==(Res8 rid1, Res8 rid2)
        {
            // Compares by Val, so null operands are handled without throwing, and two nulls
            // compare equal.
            return rid1?.Val == rid2?.Val;
        }

        public static bool operator !=(Res8 rid1, Res8 rid2)
        {
            return rid1?.Val != rid2?.Val;
        }

        public override bool Equals(object obj)
        {
            return (obj as Res8)?.Val == Val;
        }

        public override int GetHashCode()
        {
            // Hashes Val so equal identifiers hash alike, as Equals requires.
            return Val.GetHashCode();
        }

        #endregion

        #region 🔯实例属性

        /// <summary>
        /// These letter tests follow the order of prefixes in TypeList: A to J and V to Y are the
        /// text-based types, and K to O are bitmap images.
        /// </summary>
        public bool Is文本 => Val[0] < 'K' || Val[0].Between('V', 'Y');
        public bool IsXml => Val[0] == 'A';
        public bool IsXml类 => Val[0].In('A', 'I', 'J');
        public bool IsSgf => Val[0].Between('D', 'F') || Val[0].Between('V', 'Y');
        public bool IsYml => Val[0].In('G', 'H');
        public bool Is围棋Sgf => Val[0].In('D', 'W');
        public bool Is中象Sgf => Val[0].In('E', 'X');
        public bool Is国象Sgf => Val[0].In('F', 'Y');
        public bool Is其他Sgf => Val[0] == 'V';
        public bool IsSvg => Val[0].In('I', 'J');
        public bool Is图像 => Val[0].Between('K', 'O');
        public bool Is图像或Svg => Is图像 || IsSvg;
        public bool IsPnx => Val[0] == 'P';
        public bool Is声音 => Val[0].Between('R', 'S');
        public bool Is声音R => Val[0] == 'R';
        public bool Is视频 => Val[0] == 'T';
        public char Prefix => Val[0];//西文前缀

        public string FullPath => Path.Combine(Def.Common8Path, Val + "." + FileExt);

        public bool IsExist
        {
            get
            {
                // The file name is passed as the search pattern and the suffix is then rechecked
                // case-insensitively; Def.Common8Path must exist or GetFiles throws.
                var file = Val + "." + FileExt;
                var a = Directory.GetFiles(Def.Common8Path, file);
                return a.Any(f => f.EndsWith(file, true, CultureInfo.CurrentCulture));
            }
        }

        /// <summary>
        /// 含扩展名
        /// </summary>
        public string FileName => Val + "." + FileExt;

        public string FileExt
        {
            get
            {
                // Must stay in step with the TypeList prefixes; a letter missing here, such as Q,
                // throws.
                switch (Val[0])
                {
                    case 'A': return "xml";
                    case 'B': return "csx";
                    case 'C': return "txt";
                    case 'D': case 'E': case 'F': return "sgf";
                    case 'G': case 'H': return "yml";
                    case 'I': return "svg";           //信息矢量图
                    case 'J': return "jvg";           //Json矢量图
                    case 'K': return "png";
                    case 'L': return "png";
                    case 'M': return "bmp";
                    case 'N': return "jpg";
                    case 'O': return "gif";
                    case 'P': return "pnx";
                    case 'R': return "mp3";
                    case 'S': return "mp3";
                    case 'T': return "wmv";
                    case 'U': return "dll";
                    case 'V': case 'W': case 'X': case 'Y': return "sgf";  //围棋，中国象棋缩写，国际象棋，故事
                    case 'Z': return "zip";           //压缩文件
                    default: throw Gbl.Exception();
                }
            }
        }

        /// <summary>
        /// Finds the rule by first letter; a letter without a rule makes Single throw.
        /// </summary>
        public Type ResType => TypeList.Single(r => r.Prefix == StrEx.Left(Val, 1)).Type;

        public SgfType SgfType
        {
            get
            {
                switch (Prefix)
                {
                    case 'V': return RidRule_Sgf故事.GetSgfType(Val.Left(2));
                    case 'W': case 'X': case 'Y': return RidRule_Sgf棋类.GetSgfType(Val.Left(2));
                    case 'D': return SgfType.W对局;
                    case 'E': return SgfType.X对局;
                    case 'F': return SgfType.Y对局;
                    case 'T': return SgfType.V视频;
                    default: throw Gbl.Exception();
                }
            }
        }

        /// <summary>
        /// 从rid取近似值
        /// </summary>
        public int Bytes => TypeList.Single(r => Val.StartsWith(r.Prefix)).GetBytes(Val);

        /// <summary>
        /// 从rid取时长s
        /// </summary>
        public int Mp3R时长
        {
            get
            {
                // Only valid for R identifiers; the shared Rule_Mp3R instance decodes the digits.
                if (Val[0] != 'R') throw Gbl.Exception();
                return Rule_Mp3R.Get时长(Val);
            }
        }

        static RidRule_Mp3R Rule_Mp3R { get; set; }

        /// <summary>
        /// 从rid取常用分辨率宽高
        /// </summary>
        public Size PngL大小
        {
            get
            {
                // Only valid for L identifiers; the result is the bucketed size, not the exact
                // one.
                if (Val[0] != 'L') throw Gbl.Exception();
                return Rule_PngL.Get大小(Val);
            }
        }

        static RidRule_PngL Rule_PngL { get; set; }
        #endregion

        #region 🔯实例方法

        public Res8(string rid)
        {
            // Only the length is asserted; the letter and digits are stored unchecked.
            Gbl.Assert(rid.Length == 8);
            Val = rid;
        }

        public byte[] ReadBytes()
        {
            // A missing file triggers Gbl.Break and returns null, so callers must check for null.
            if (File.Exists(FullPath)) return File.ReadAllBytes(FullPath);
            else { Gbl.Break(); return null; }
        }

        public string ReadText()
        {
            if (File.Exists(FullPath)) return File.ReadAllText(FullPath);
            else { Gbl.Break(); return null; }
        }

        public string[] ReadLines()
        {
            if (File.Exists(FullPath)) return File.ReadAllLines(FullPath);
            else { Gbl.Break(); return null; }
        }

        public bool WriteText(string txt)
        {
            try
            {
                // Errors are logged through Gbl.Error and reported as false rather than thrown.
                File.WriteAllText(FullPath, txt);
            }
            catch (Exception e)
            {
                Gbl.Error(e); return false;
            }

            return true;
        }

        public bool WriteLines(IEnumerable<string> lines)
        {
            try
            {
                // Failures are logged and reported as false, like WriteText.
                File.WriteAllLines(FullPath, lines);
            }
            catch (Exception e)
            {
                Gbl.Error(e); return false;
            }

            return true;
        }

        public bool WriteBytes(byte[] data)
        {
            try
            {
                // Failures are logged and reported as false, like WriteText.
                File.WriteAllBytes(FullPath, data);
            }
            catch (Exception e)
            {
                Gbl.Error(e); return false;
            }

            return true;
        }

        public async Task WriteFileStream(FileStream fs)
        {
            using (var ws = File.OpenWrite(FullPath))
            {
                // Copies from fs's current position to its end; fs stays open and remains owned by
                // the caller.
                await fs.CopyToAsync(ws);
            }
        }

        #endregion

        public override string ToString()
        {
            return Val;
        }

        private static Type GetTypeFromSgfText(string sgf)
        {
            throw Gbl.Exception();
        }
    }
}
