using System;

namespace BelsaVo {
   public static class Extend_Res8Type {
      public static bool Is字节(this Res8.Type type) {
         return type >= Res8.Type.SgfBinary && type < Res8.Type.SgfNew0;
      }

      public static bool Is文本(this Res8.Type type) {
         return type < Res8.Type.SgfBinary || type >= Res8.Type.SgfUtf8 && type <= Res8.Type.YmlUtf8;
      }

      public static bool IsSgf(this Res8.Type type) {
         return type.ToString().StartsWith("Sgf");
      }

      public static bool IsYml(this Res8.Type type) {
         return type.ToString().StartsWith("Yml");
      }
   }
}
