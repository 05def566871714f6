/*
 * Links a teacher to a Qy element and exposes the branch, permission level and job details. Values
 * come from the element's own attributes unless the linked Qy object supplies them.
 */
namespace BelsaVo
{
    /// <summary>
    /// 将某老师和某棋院相关联，注意里面有一个链接 QYElm
    /// </summary>
    public class QlElm : ElmBase<QlElm>
    {
        static QlElm()
        {
        }

        public static string 默认任职情况名称列表 = "职务,任职日期";

        /// <summary>
        /// Resolves the linked object stored under "oQy". It may be null, which is why 简称 and
        /// Has下级棋院 check it first.
        /// </summary>
        public QyElm Qy { get { return this.AttrObj<QyElm>("oQy"); } }

        public string 分校 { get { return this.Attr("分校"); } }

        /// <summary>
        /// 优先使用si.Qy.简称；
        /// 其次才是si["简称"]
        /// </summary>
        public string 简称 { get { return Qy != null ? Qy.简称 : this.Attr("简称"); } }

        public string 老师 { get { return this.Attr("老师"); } }

        public string 姓名 { get { return Attr("姓名"); } }

        public int QxLevel { get { return Int("QxLevel"); } }

        /// <summary>
        /// "超级管理员", "老总", "系统管理员", "管理者", "无权"
        /// </summary>
        public string 权限 { get { return Qx.GetName(QxLevel); } }

        public MiscElm 任职情况 { get { return this.AttrObj<MiscElm>("o任职情况"); } }

        /// <summary>
        /// 服务器端自动生成
        /// </summary>
        public ElmList<MenuElm> L菜单 { get { return this.AttrList<MenuElm>("l菜单"); } }

        /// <summary>
        /// This is false when there is no linked Qy, so it is safe to read on an unlinked record.
        /// </summary>
        public bool Has下级棋院 { get { return Qy != null && Qy.Bool("Has下级棋院"); } }

        /// <summary>
        /// Joins the short name with the permission name, for example "简称(管理者)", using the same
        /// Qx.GetName lookup as 权限.
        /// </summary>
        public string 简称和权限 { get { return 简称 + "(" + Qx.GetName(QxLevel) + ")"; } }
    }
}
