/*
 * Extension listing PkElm attribute names that pass Gbl.Is中文字符 or start with "Is".
 */
using System.Collections.Generic;
using System.Linq;

using static BelsaVo.Gbl;

namespace BelsaVo
{
   public static class PkElmEx
   {
      public static IEnumerable<string> Enum中文属性(this PkElm elm)
      {
         return elm.AttrNames.Where(s => Gbl.Is中文字符(s) || s.StartsWith("Is"));
      }
   }
}
