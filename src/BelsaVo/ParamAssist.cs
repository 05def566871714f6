/*
 * Parses a parameter string into a group name, an optional id and key/value pairs, then rebuilds
 * it as a RediElm. Strings with a dot or comma are split by hand: the part before the separator is
 * the name, the next segment is the id unless it holds '=', and the rest are key=value pairs.
 * Other strings go through RediElm's implicit conversion; their attributes are copied except Ns
 * and Jk, with Tc taken as the id.
 */
using System.Linq;

namespace BelsaVo {

   /// <summary>
   /// 参数处理的一些帮助方法
   /// </summary>
   public class ParamAssist {
      public static string GetNs(string p参数) => StrEx.Left(p参数, 2);
      public static RediElm ToRediElm(string p参数) => new ParamAssist(p参数).ToRediElm();

      string Text { get; set; }
      string Gn { get; set; }
      string Gid { get; set; }
      string UniqueText {
         get {
            return Gn + (Gid == null ? null : "." + Gid);
         }
      }
      StrDict AllParams { get; set; }
      string Ns {
         get {
            return Gn.Substring(0, 2);
         }
      }
      string Jk {
         get {
            return Gn.Substring(2);
         }
      }

      private ParamAssist(string param) {
         this.Text = param;
         if (param.Contains(".") || param.Contains(",")) { //含点或逗号的为GidParam组件
            // With a dot, every dot splits, so 'AbCd.7,X=1' gives ['AbCd', '7,X=1']; with only
            // commas, the split is at the first comma, so the remainder stays one segment.
            string[] arr = param.Contains(".") ? param.Split('.') : param.Split(new[] { ',' }, 2);
            this.Gn = arr[0];
            this.AllParams = new StrDict();
            if (arr.Length == 1)
               return;
            var arr2 = arr[1].Split(',');
            var begin = 0;
            // Example: '7,X=1' sets Gid to 7 and keeps X=1 as a parameter; 'X=1,Y=2' has no id and
            // both pairs are kept.
            if (!arr2[0].Contains("=")) {
               this.Gid = arr2[0];
               begin = 1;
            }
            for (var i = begin; i < arr2.Length; i++) {
               var arr3 = arr2[i].Split('=');
               this.AllParams.Add(arr3[0], arr3[1]);
            }
         } else { // 以Ns开头的 RediElm
            var re = (RediElm)param;
            this.Gn = re.Name;
            this.AllParams = new StrDict();
            foreach (var attr in re.AttrNames) {
               if (attr.In("Ns", "Jk"))
                  continue;
               else if (attr == "Tc") // Redi组件
                  this.Gid = re.Attr("Tc");
               else
                  this.AllParams.Add(attr, re.Attr(attr));
            }
         }
      }

      /// <summary>
      /// 把所有相关的属性加入Redi元素
      /// </summary>
      /// <returns></returns>
      RediElm ToRediElm() {
         // Ns + Jk puts Gn back together, so the name is split again into Ns and Jk by RediElm's
         // conversion, and Gid becomes Tc.
         var o = (RediElm)(Ns + Jk + "&Tc=" + Gid);
         foreach (var p in AllParams.AllKeys)
            o.SetAttr(p, AllParams[p]);
         return o;
      }

      public override string ToString() {
         return this.Text;
      }
   }
}
