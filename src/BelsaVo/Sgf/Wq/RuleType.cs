/*
 * Six rule choices; 未定义 is zero, so an unset field reads as it.
 */
namespace BelsaVo.Sgf.Wq
{
    public enum RuleType
    {
        未定义,
        中国,
        日本,
        应氏,
        韩国,
        美国
    }
}
