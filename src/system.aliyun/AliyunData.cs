/*
 * Derives edition flags and display names from the product code, product key and version.
 * DzProduct holds the code, and WjProduct interprets it.
 */
using System;

namespace BelsaVo
{
    public class DzProduct
    {
        /// <summary>
        /// A null code means the trial edition (see Is试用版). BatchCode and the edition checks read
        /// characters of this value.
        /// </summary>
        public static string Code;

        public static bool Is测试版本
        {
            get
            {
                // Versions such as "0.9" count as test builds.
                return Gbl.ProductVersion.StartsWith("0.");
            }
        }

        public static string BatchCode
        {
            get
            {
                // Returns the first four characters. The code must therefore be at least four
                // characters long.
                if (Code != null)
                    return Code.Substring(0, 4);
                else
                    return null;
            }
        }

        /// <summary>
        /// Only code in the same assembly can set this value.
        /// </summary>
        public static bool Is内部测试版 { get; internal set; }
    }

    public class WjProduct : DzProduct
    {
        public static bool IsWj丹朱系列
        {
            get { return Gbl.ProductKey.In("Wj1", "Wj2", "Wj3", "Wj4", "Wj5", "Wj6"); }
        }
        public static bool IsWj6
        {
            get { return Gbl.ProductKey.In("Wj6"); }
        }

        public static bool Is成才系列
        {
            get { return Gbl.ProductKey.In("Wj1A", "Wj1B"); }
        }

        /// <summary>
        /// 如果有多种不同的试用历史，设置为 老总
        /// </summary>
        public static string BossName
        {
            get
            {
                // BossName and the two lookups below index DzData tables by the current product
                // key.
                return DzData.BossNames[Gbl.ProductKey];
            }
        }

        public static string TeacherName
        {
            get
            {
                return DzData.TeacherNames[Gbl.ProductKey];
            }
        }

        public static string TeacherLevel
        {
            get
            {
                return DzData.TeacherLevels[Gbl.ProductKey];
            }
        }

        /// <summary>
        /// 试用版拥有该旗院、产品系列的一切权限 
        /// </summary>
        public static bool Is试用版
        {
            get
            {
                return DzProduct.Code == null;
            }
        }

        /// <summary>
        /// 老师免费版只拥有该旗院、产品系列的管理权限
        /// </summary>
        public static bool Is老师免费版
        {
            get
            {
                // True when the second character is '0', or when the first and third are both '0'.
                // "10…" and "0x0…" qualify. "123…" does not.
                return DzProduct.Code != null && (DzProduct.Code[1] == '0' || (DzProduct.Code[0] == '0' && DzProduct.Code[2] == '0'));
            }
        }

        /// <summary>
        /// 低于付费卡权限的正式版
        /// </summary>
        public static bool Is正式版
        {
            get
            {
                // BatchCode[1] is the code's second character. '1' through '7' is the full
                // edition. 配卡 ('2'–'4') and 网络销售 ('5'–'6') below are subsets of it, and a '0'
                // second character falls outside all three.
                return DzProduct.Code != null && DzProduct.BatchCode[1] >= '1' && DzProduct.BatchCode[1] <= '7';
            }
        }

        public static bool Is正式配卡版
        {
            get
            {
                return DzProduct.Code != null && DzProduct.BatchCode[1] >= '2' && DzProduct.BatchCode[1] <= '4';
            }
        }

        public static bool Is网络销售版
        {
            get
            {
                return DzProduct.Code != null && DzProduct.BatchCode[1] >= '5' && DzProduct.BatchCode[1] <= '6';
            }
        }

        public static string Get教室产品全称(string productKey)
        {
            // For "Wj3" the result is DzData.教室Name followed by "III-初级篇".
            return DzData.教室Name + "III-" + VersionNames[productKey];
        }

        /// <summary>
        /// Each entry is written as product key:version name and indexed by product key.
        /// </summary>
        public static NameCollection<string> VersionNames = Gbl.CreateCollection(
            "Wj1:启蒙篇",
            "Wj2:入门篇",
            "Wj3:初级篇",
            "Wj4:中级篇",
            "Wj5:高级篇",
            "Wj6:精英篇",
            "Wj7:英雄篇",
            "Wj8:豪杰篇",
            "Wj9:专业篇",
            "Wj1A:启蒙篇上",
            "Wj1B:启蒙篇下"
            );
    }
}
