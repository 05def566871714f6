/*
 * Treats any Res8.Type whose numeric value is below 8 as text.
 */
using System;

namespace BelsaVo.Wj
{
    public static class Extend_Res8Type
    {
        public static bool Is文本(this Res8.Type type)
        {
            return (int)type < 8;
        }
    }

}
