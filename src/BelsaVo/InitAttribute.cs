/*
 * Declares an attribute with no state, so applying it is its only effect.
 */
using System;

namespace BelsaVo
{
    /// <summary>
    /// 标记未初始化的变量表示需要在初始化时进行运算。
    /// </summary>
    public class InitAttribute : Attribute
    {
        public InitAttribute() { }
    }
}
