/*
 * User keeps a static current-user Code and two element wrappers over attribute data. InfoElm
 * reads a person's profile. Its contact and photo fields come from a linked misc element, and it
 * can be loaded from or saved to the app-data path "Users\<id>\Profile". TermElm works on
 * three-character term codes: a two-digit year plus a letter A–D. It turns a code into a display
 * name, gives the following term, and gives the term for today's date.
 */
namespace BelsaVo
{
    using System;
    using System.Text;
    using System.Security.Cryptography;

    public static class User
    {
        public static string Code { get; set; }

        public class InfoElm : ElmBase<InfoElm>
        {
            public string 编号 { get { return Attr("编号"); } }
            public string Name { get { return Attr("姓名"); } }
            public string 姓名 { get { return Name; } }
            /// <summary>
            /// Only the length of 编号 decides the role: more than six characters is a student,
            /// exactly six is a teacher, and shorter ids are neither.
            /// </summary>
            public bool Is学生 { get { return this.编号.Length > 6; } }
            public bool Is老师 { get { return this.编号.Length == 6; } }
            public string 性别 { get { return Attr("性别"); } }
            /// <summary>
            /// Any value other than "女" counts as male, including null or empty.
            /// </summary>
            public bool IsMale { get { return this.性别 != "女"; } }
            public QyElm 所属棋院 { get { return this.AttrObj<QyElm>("o所属棋院"); } }
            public string 省份 { get { return Attr("省份"); } }
            public string 地区 { get { return Attr("地区"); } }

            public ResKey r照片 { get { return (ResKey)this.Misc.Attr("r照片"); } }
            public ResKey r脸部 { get { return (ResKey)this.Misc.Attr("r脸部"); } }
            public MiscElm Misc { get { return this.AttrObj<MiscElm>("o杂项"); } }

            /// <summary>
            /// When the misc element has no nickname value, the nickname is derived from the full
            /// name.
            /// </summary>
            public string 昵称 { get { return this.Misc.Attr("昵称:Val") ?? LsElm.Get昵称(姓名); } }
            public string 权限 { get { return this.Misc.Attr("权限:Val"); } }
            public string 电话 { get { return this.Misc.Attr("电话:Val"); } }
            public string QQ { get { return this.Misc.Attr("QQ:Val"); } }
            public string 邮箱 { get { return this.Misc.Attr("邮箱:Val"); } }
            public string 生日 { get { return this.Misc.Attr("生日:Val"); } }
            public decimal 注册棋力Elo { get { return (decimal)this.Misc.Int("注册棋力:Val"); } }
            public decimal 等级分 { get { return this.Decimal("i等级分"); } }

            public string NameTitle { get { return this.Is学生 ? "学生" : "老师"; } }

            public bool IsNPC { get { return this.编号.StartsWith("10001"); } }

            public static InfoElm FromAppData(string dzh)
            {
                // dzh is used unchanged as the folder name under "Users", and the profile is
                // opened read-only before conversion.
                var elm = Ad.Company.OpenAsReadOnly("Users\\" + dzh + "\\Profile");
                return ElmBaseEx.Convert<InfoElm>(elm);
            }

            public void SaveToAppData()
            {
                // The save goes through an AdElm clone, so this instance is not changed. A path
                // that is already set is kept; otherwise the default path is built from 编号.
                var b = this.Clone<AdElm>();
                if (b.AppPath == null)
                    b.AppPath = "Users\\" + b.Attr("编号") + "\\Profile";
                b.Save();
            }
        }

        public class TermElm : ElmBase<TermElm>
        {
            /// <summary>
            /// Example: "24A" gives c1 "24", then the 'A' case builds "20" + 23 + "-" + "24",
            /// giving "2023-24寒假班". Letters other than A–D throw.
            /// </summary>
            public static string GetName(string code)
            {
                var c1 = code.Substring(0, 2);
                var name = "20" + c1 + "年";
                switch (code[2])
                {
                    case 'A': return ("20" + (int.Parse(c1) - 1) + "-" + c1 + "寒假班");
                    case 'B': return (name + "春季班");
                    case 'C': return (name + "暑假班");
                    case 'D': return (name + "秋季班");
                }
                throw Gbl.Exception();
            }
            /// <summary>
            /// Example: "24D" rolls over to the next year as "25A", and "24B" advances the letter
            /// to "24C".
            /// </summary>
            public static string NextCode(string code)
            {
                var c1 = code.Substring(0, 2);
                char c2 = code[2];
                if (c2 == 'D')
                {
                    return (int.Parse(c1) + 1).ToString() + 'A';
                }
                else
                {
                    return c1 + (char)(c2 + 1);
                }
            }
            public static string 当前套账代码
            {
                get
                {
                    string name;
                    var today = DateTime.Today;
                    name = (today.Year % 100).ToString("00");
                    // Day-of-year cut-offs: 1–31 is A, 32–180 is B, 181–240 is C, and later days
                    // are D. For example, 1 July in a non-leap year is day 182, which gives C.
                    var no = DateTime.Today.DayOfYear;
                    if (no <= 31)     // 1月1号-1月31号
                        return name + 'A';
                    if (no <= 180)
                        return name + 'B';
                    if (no <= 240)
                        return name + 'C';
                    return name + 'D';
                }
            }
            public static TermElm 当前套账
            {
                get { return FromCode(当前套账代码); }
            }

            public static TermElm FromCode(string code)
            {
                return FromXml("<Term 代码=\"" + code + "\" />");
            }

            public string Code { get { return Attr("代码"); } }
            public string Name { get { return GetName(this.Code); } }
        }

    }
}
