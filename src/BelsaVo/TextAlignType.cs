/*
 * Text placement values, with a check on value names.
 */
namespace BelsaVo
{
    public enum TextAlignType
    {
        左上, 左上自动换行, 左上自动缩小, 左边, 左边自动换行, 左边自动缩小, 左下,
        上边, 中间, 中间自动截断, 中间自动缩小, 中间自动换行, 下边,
        右上, 右边, 右下
    }

    public static class TextAlignTypeEx
    {
        /// <summary>
        /// Tests the name's suffix, so 左上自动缩小, 左边自动缩小 and 中间自动缩小 give true.
        /// </summary>
        public static bool Is自动缩小(this TextAlignType t) => t.ToString().EndsWith("自动缩小");
    }
}
