/*
 * Sorts Res8.Type values into text or byte kinds: text means one of five listed members or a
 * member whose name starts with Sgf or Yml, and bytes means any other defined member.
 */
using System;

namespace BelsaVo {
   public static class Extend_Res8Type {
      public static bool Is字节(this Res8.Type type) {
         return type != Res8.Type.未定义 && !type.Is文本();
      }

      public static bool Is文本(this Res8.Type type) {
         return type.In(Res8.Type.Xml配置, Res8.Type.Csx代码, Res8.Type.Txt文本, Res8.Type.Svg图像, Res8.Type.Jvg图像) || type.IsSgf() || type.IsYml();
      }

      public static bool IsSgf(this Res8.Type type) {
         return type.ToString().StartsWith("Sgf");
      }

      public static bool IsYml(this Res8.Type type) {
         return type.ToString().StartsWith("Yml");
      }
   }
}
