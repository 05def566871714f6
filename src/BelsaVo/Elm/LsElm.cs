/*
 * Wraps teacher (LsElm) and student (XsElm) elements and gives their default lists of
 * miscellaneous field names. Get昵称 builds a form of address from a name and a list in Global.xml.
 */
using System;
using System.Linq;

namespace BelsaVo
{
    public class LsElm : ElmBase<LsElm>
    {
        static LsElm()
        { }

        public static string 默认杂项名称列表 = "电话,注册棋力,邮箱,QQ,身份证,生日,学历,职务";

        static Func<AdElm, bool> le;

        /// <summary>
        /// Builds the address from the name's first one or two characters plus "老师". For "张三丰",
        /// "张三," is looked up in the text of the single FamilyNames node with Type "Double". The
        /// result is "张三老师" if it is found and "张老师" if not. Names of two characters or fewer skip
        /// the lookup.
        /// </summary>
        public static string Get昵称(string 姓名)
        {
            var ad = AdElm.LoadAsReadOnly(Ad.Product.GetPath("Global.xml"));

            if (姓名.Length > 2)
            {
                string f2 = 姓名.Substring(0, 2);
                string f2d = f2 + ",";
                var e = ad.Single(e2 => e2.NodeName == "FamilyNames" && e2.Type == "Double").InnerText;
                if (e.Contains(f2d)) return f2 + "老师";
            }

            return 姓名.Substring(0, 1) + "老师";
        }

        public string 编号 { get { return Attr("编号"); } }

        public string 姓名 { get { return Attr("姓名"); } }

    }

    public class XsElm : ElmBase<XsElm>
    {
        static XsElm()
        { }

        public static string 默认杂项名称列表 = "电话,生日,邮箱,QQ";

        public static string 默认杂项名称列表_选手 = "电话,生日,棋友类别,机构名称,棋社地址";
    }
}
