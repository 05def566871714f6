/*
 * Six display options; 默认 is zero and therefore the enum default.
 */
namespace BelsaVo.Sgf.Wq
{
    public enum BoardSequenceType
    {
        默认,
        使用表情指示最后一手,
        不显示,
        使用数字指示最后一手,
        使用数字指示最后五手,
        显示所有棋子顺序,
    }
}
