/*
 * Holds the fixed names, lookup lists and formulas for the club or team system, most keyed off the
 * game named in 项目. The names are computed properties, so changing 项目 at runtime changes them on
 * the next read. The StrDict lists map product keys such as Wj2 to display text.
 */
using System;
using System.Drawing;

namespace BelsaVo.Wf
{
    /// <summary>丹朱系统（棋友会或棋战队）自身有关的基础数据</summary>
    public class DzData
    {
        /// <summary>围棋 或 国象 或 中象 或 国跳</summary>
        [BelsaVoConfig]
        public static string 项目 = "围棋";
        /// <summary>围棋 或 国际象棋 或 中国象棋 或 国际跳棋</summary>
        public static string 项目Full => 项目 == "国象" ? "国际象棋" : 项目;
        /// <summary>Go 或 Gx 或 Xq 或 Gt</summary>
        public static string 项目Eng => 项目 switch {
            "围棋" => "Go",
            "中象" => "Xq",
            "国象" => "Gx",
            "国跳" => "Gt",
            _ => throw Gbl.Exception()
        };

        /// <summary>
        /// Built from 项目 on each read; the default 围棋 gives 丹朱围棋教室.
        /// </summary>
        public static string 教室Name => "丹朱" + 项目 + "教室";
        public static string 棋艺Name => "丹朱棋艺";
        public static string Get教室FullName(string productKey)
        {
            // The key must exist in VersionNames. For example, Wj2 with the default 项目 gives
            // 丹朱围棋教室III-入门篇.
            Gbl.Assert(VersionNames.ContainsKey(productKey));
            return 教室Name + "III-" + VersionNames[productKey];
        }

        public static string BelsaVoTeamName => 项目 + "之星超人战队";
        public static string BossTeamName => 项目 + "魔兽战队";
        public static string TeacherTeamName => "丹朱教官联盟";

        /// <summary>
        /// Each list is a StrDict converted from key=value pairs joined by &amp;. VersionNames,
        /// TeacherLevels and BossNames cover Wj1–Wj9 plus Wj1A and Wj1B, while TeacherNames covers
        /// Wj1A, Wj1B and Wj1–Wj6.
        /// </summary>
        public static StrDict VersionNames = "Wj1=启蒙篇&Wj2=入门篇&Wj3=初级篇&Wj4=中级篇&Wj5=高级篇&Wj6=精英篇&Wj7=英雄篇&Wj8=豪杰篇&Wj9=专业篇&Wj1A=启蒙篇上&Wj1B=启蒙篇下";
        public static StrDict TeacherNames = "Wj1A=犀牛拙拙&Wj1B=犀牛拙拙&Wj1=犀牛拙拙&Wj2=小狗若愚&Wj3=小象力力&Wj4=小兔巧巧&Wj5=小猴智智&Wj6=小鹿幽幽";
        public static StrDict TeacherLevels = "Wj1A=九品守拙&Wj1B=九品守拙&Wj1=九品守拙&Wj2=八品若愚&Wj3=七品斗力&Wj4=六品小巧&Wj5=五品用智&Wj6=四品通幽&Wj7=三品具体&Wj8=二品坐照&Wj9=一品入神";
        public static StrDict BossNames = "Wj1A=吸血虫&Wj1B=吸血虫&Wj1=吸血虫&Wj2=老鹰&Wj3=蚂蚁&Wj4=老狼&Wj5=鳄鱼&Wj6=老虎&Wj7=怪物7&Wj8=怪物8&Wj9=怪物9";

        public static string Url棋友会 = "www.club.example";
        public static string Url棋战队 = "www.team.example";

        public static string HttpUrl棋友会 => "http://" + Url棋友会;
        public static string HttpUrl棋战队 => "http://" + Url棋战队;
        public static Color Color苹果绿 => Color.FromArgb(143, 195, 31);

        public static string Prefix系统 = "[系统]";
        public static string Prefix信息 = "[信息]";
        public static string Prefix教官 = "[教官]";
        public static string Prefix丹朱 = "[丹朱]";
        public static string Prefix快乐猫 = "[快乐猫]";
        public static string Prefix智慧鼠 = "[智慧鼠]";

        public static int 棋力等级2智慧(int 棋力, int 等级)
        {
            // The strength is shifted by 25 before weighting, and the level term uses integer
            // division: 棋力 0 and 等级 10 give 100 + 25 × 6 + 10 × (2 + 2) = 290.
            var 棋力分 = 棋力 + 25;
            return 100 + 棋力分 * 6 + 等级 * (2 + 等级 / 5);
        }

        /// <summary>
        /// Holds 81 values, ending with 9999999.
        /// </summary>
        public static int[] 等级Need经验Table = new int[] {
            40, 90, 130, 190, 250, 320, 380, 440, 500, 560,
            620, 680, 1300, 1400, 1510, 1620, 1730, 1850, 1980, 2120,
            2260, 2420, 2550, 2720, 2890, 3050, 3220, 3390, 3630, 15920,
            4160, 4460, 4800, 5140, 5500, 5870, 6240, 6720, 7020, 7430,
            7850, 8280, 8710, 9160, 9630, 10100, 10580, 68450, 11570, 12090,
            12660, 13250, 13850, 14550, 15320, 16160, 17090, 18180, 19340, 185940,
            20700, 22200, 23800, 25600, 27600, 29800, 32300, 35000, 38000, 345000,
            416000, 454000, 494000, 536000, 580000, 627000, 677000, 730000, 787000, 769900,
            9999999,
        };
    }
}
