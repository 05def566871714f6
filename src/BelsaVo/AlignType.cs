/*
 * Lists the nine text placements a TextElm or TextGElm can take. Each member's trailing comment is
 * the attribute string TextElm writes for it, pairing an empty, half or full OrgWidth x with an
 * empty, half or full OrgHeight y.
 */
using System.ComponentModel;

namespace BelsaVo
{
    /// <summary>
    /// 文本对齐
    /// </summary>
    public enum AlignType
    {
        /// <summary>
        /// 左上 is what both text elements return when no Align attribute is set.
        /// </summary>
        [Description("左上角")]
        左上, // x=&y=&text-anchor=&dominant-baseline=hanging
        [Description("左边线")]
        左边, // x=&y={OrgHeight / 2}&text-anchor=&dominant-baseline=middle
        [Description("左下角")]
        左下, // x=&y={OrgHeight}&text-anchor=&dominant-baseline=ideographic
        [Description("上边线")]
        上边, // x={OrgWidth / 2}&y=&text-anchor=middle&dominant-baseline=hanging
        [Description("中间点")]
        中间, // x={OrgWidth / 2}&y={OrgHeight / 2}&text-anchor=middle&dominant-baseline=middle
        [Description("下边线")]
        下边, // x={OrgWidth / 2}&y={OrgHeight}&text-anchor=middle&dominant-baseline=ideographic
        [Description("右上角")]
        右上, // x={OrgWidth}&y=&text-anchor=end&dominant-baseline=hanging
        [Description("右边线")]
        右边, // x={OrgWidth}&y={OrgHeight / 2}&text-anchor=end&dominant-baseline=middle
        [Description("右下角")]
        右下, // x={OrgWidth}&y={OrgHeight}&text-anchor=end&dominant-baseline=ideographic
    }
}
