/*
 * Wraps a Qy element. Most properties read its attributes directly, while contact fields come from
 * the nested "o杂项" object. Enum当前和上级棋院 derives the ancestor chain from the code alone by dropping
 * two characters per level.
 */
using System.Collections.Generic;

namespace BelsaVo
{
    public class QyElm : ElmBase<QyElm>
    {
        static QyElm()
        {
        }

        public static string 默认杂项名称列表 = "联系人,负责人,电话,地址,QQ,网站,邮箱";

        /// <summary>
        /// 从当前棋院开始依次列出上级棋院的编号
        /// </summary>
        public static IEnumerable<string> Enum当前和上级棋院(string 棋院号)
        {
            // Yields the starting code first, then removes two trailing characters at each step.
            // "0102" gives "0102", "01" and then "", and the loop stops once the empty code has
            // been yielded. The code is expected to be built from two-character segments.
            yield return 棋院号;
            while (棋院号 != "")
            {
                棋院号 = 棋院号.Substring(0, 棋院号.Length - 2);
                yield return 棋院号;
            }
        }

        public string 编号 { get { return Attr("编号"); } }

        public string Name { get { return Attr("简称"); } }

        public string 简称 { get { return this.Attr("简称"); } }

        public string 名称 { get { return this.Attr("名称"); } }

        /// <summary>
        /// Reads the "网站:Val" path inside the Misc object rather than a direct attribute. 地址 below
        /// does the same with "地址:Val".
        /// </summary>
        public string 网站 { get { return Misc.Attr("网站:Val"); } }

        public string 省份 { get { return this.Attr("省份"); } }

        public string 地区 { get { return this.Attr("地区"); } }

        public string 地址 { get { return Misc.Attr("地址:Val"); } }

        /// <summary>
        /// 图标的相对标识符，相对于GoStar.Misc文件夹而言
        /// </summary>
        public string r图标
        {
            get
            {
                // Falls back to a fixed identifier when the Misc object has no "r图标" attribute.
                return this.Misc.Attr("r图标") ?? "KaEt6UDA";
            }
        }

        /// <summary>
        /// 人机对弈代码
        /// </summary>
        public string Ma
        {
            get
            {
                return Attr("Ma");
            }
        }
        /// <summary>
        /// t:数据包对象标识
        /// </summary>
        public string MaOid
        {
            get
            {
                return Attr("MaOid");
            }
        }

        public MiscElm Misc { get { return this.AttrObj<MiscElm>("o杂项"); } }

        /// <summary>
        /// 服务器端自动生成
        /// </summary>
        public ElmList<MenuElm> L菜单 { get { return this.AttrList<MenuElm>("l菜单"); } }

        /// <summary>
        /// 有些棋院不允许输入下级棋院。
        /// 这个属性记录的是 二拖一 程序端记录的上级棋院的下级棋院情况
        /// </summary>
        public ElmList<QyElm> L下级棋院 { get { return this.AttrList<QyElm>("l下级棋院"); } }

        /// <summary>
        /// Decided by DzData from this element's 编号, not by any attribute of the element.
        /// </summary>
        public bool Is丹朱棋战队 { get { return DzData.Is棋战队(编号); } }
    }
}
