/*
 * Lists the rule sets a game can use, starting with undefined.
 */
using System.Xml.Serialization;
namespace BelsaVo
{
    /// <summary>
    /// 用于设置规则的类型
    /// </summary>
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
