/*
 * Wraps a Redi element, a root element whose attributes describe a remote data call, and builds
 * one from short strings, types or URL parameters. The implicit string conversion chooses a form
 * by shape. Key=value text is loaded as it is. Names not starting with an uppercase letter
 * followed by a lowercase one become the Name attribute. Any other name is split into a two-letter
 * Ns and a Jk, with Ve set from the running environment. Ns and Ve then pick the host through
 * GetHost, and Url joins that host, the Ns page path and the escaped OuterXml.
 */
using System;
using System.Linq;

namespace BelsaVo {
   /// <summary>
   /// 远程详细数据地址元素。例：Redi&Name=系统登录&Ve=&Pf=Web&AKey=Journal
   /// 注意：Ns（业务名称空间）与Jk（接口方法名）二者取其一即可，
   /// 但当Ns如"启动"这样的中文二级时，应该使用完整的Jk即可取得对应的ns
   /// 当二者希望同时使用时，使用Ns指向另一个具有接口的业务名称空间
   /// </summary>
   public class RediElm :RootElm<RediElm> {

      /// <summary>
      /// 从中文省略名称转换为Redi元素
      /// </summary>
      /// <param name="pars"></param>
      /// <returns></returns>
      public static implicit operator RediElm(string pars) {
         // Null or empty input gives an element built from 'Redi' alone.
         if (string.IsNullOrEmpty(pars))
            return RootElm<RediElm>.Load((PkElm.RootBuilder)"Redi");
         var Left = StrEx.LeftIndex(pars, '&');
         // If the leading part up to '&' holds '=', the whole string is treated as Key=Val
         // attributes behind a 'Redi&' prefix, e.g. 'Name=系统登录&Pf=Web'.
         if ((Left).Contains('='))
            return Load((PkElm.RootBuilder)("Redi&" + pars));
         else if (!char.IsUpper(pars, 0) || !char.IsLower(pars, 1)) {
            return Load((PkElm.RootBuilder)("Redi&Name=" + pars));
         } else {
            // Example: 'SgQuery' gives Ns 'Sg' and Jk 'Query'.
            var Name = StrEx.Left(pars, 2);
            var R = Load((PkElm.RootBuilder)("Redi&Ns=" + Name + "&Jk=" + pars.Substring(2)));

            // In development, component content gets Ve -1, which GetHost sends to LocalHost, and
            // other names get 0. The test environment uses 0 for both, and production clears Ve.
            if (Gbl.Is组件内容(Name)) {
               switch (Gbl.运行环境) {
               case 运行环境State.开发环境:
                  R.Ve = "-1";
                  break;
               case 运行环境State.测试环境:
                  R.Ve = "0";
                  break;
               case 运行环境State.生产环境:
                  R.Ve = null;
                  break;
               }
            } else {
               switch (Gbl.运行环境) {
               case 运行环境State.开发环境:
                  R.Ve = "0";
                  break;
               case 运行环境State.测试环境:
                  R.Ve = "0";
                  break;
               case 运行环境State.生产环境:
                  R.Ve = null;
                  break;
               }
            }

            return R;
         }
      }

      /// <summary>
      /// 从类型中获取Ns和类型名称的Redi地址
      /// </summary>
      /// <param name="type"></param>
      /// <returns></returns>
      public static RediElm FromType(Type type) {
         // Takes the namespace segment just above the type if it has two characters; otherwise it
         // takes the one above that, cut to two characters. Example: X.Sgame.Models.Foo gives
         // 'Sg', so the result is 'SgFoo'.
         string Ns() {
            var a = type.FullName.Split('.');
            var b = a[a.Length - 2];
            if (b.Length == 2)
               return b;
            else {
               b = a[a.Length - 3];
               return b.Length == 2 ? b : StrEx.Left(b, 2);
            }
         }
         return (RediElm)(Ns() + type.Name);
      }

      /// <summary>
      /// 从 HttpContextEx.GetQueryString("r");
      /// </summary>
      public static RediElm FromUrlString(string para) {
         // A null decoded string or a failed load both return null.
         para = Str.FromUrlString(para);
         if (para == null) return null;

         var o = RootElm<RediElm>.Load((PkElm.RootBuilder)para);
         if (o == null) return null;
         return o;
      }

      public static string DzHost { get; set; } = "http://s.rank-service.example";
      public static string CyHost { get; set; } = "http://v.rank-service.example";
      public static string LocalHost { get; set; } = "http://localhost:53453";

      public static string GetHost(string ns, string ve) {
         // Ve '-1' always selects LocalHost, whatever the Ns.
         if (ve == "-1") {
            return LocalHost;
         } else {
            // Only these nine Ns values have a host; any other Ns reaches the 'throw' entry.
            var HostAndPort = ns.Switch("Ve=>" + CyHost,
                                        "Vf=>" + CyHost,
                                        "Vd=>" + DzHost,
                                        "Vm=>" + DzHost,
                                        "Sg=>" + DzHost,
                                        "Sl=>" + DzHost,
                                        "Sj=>" + DzHost,
                                        "Sk=>" + DzHost,
                                        "Sp=>" + CyHost,
                                        "throw");
            // The test environment adds port 62010 to the chosen host; any other Ve, including
            // null, keeps the host without a port.
            if (ve == "0")
               HostAndPort += ":62010";
            return HostAndPort;
         }
      }

      /// <summary>
      /// 用于Ns和Jk属性不存在而必须使用Name属性时使用
      /// 这种情况只可能发生在组件和服务器组件中
      /// </summary>
      public new string Name => base.Name ??
               (string.IsNullOrEmpty(Ns + Jk) ? null : Ns + Jk);

      /// <summary>
      /// 业务名称空间/业务标识
      /// </summary>
      public string Ns => AttrCore("Ns");

      /// <summary>
      /// 运行环境标识
      /// 开发=-1, 测试=0, 其余为线上
      /// </summary>
      public string Ve {
         get => AttrCore("Ve");
         set => SetAttr("Ve", value);
      }

      public bool Is开发环境 => Ve == "-1";
      public bool Is测试环境 => Ve == "0";
      public bool Is生产环境 => Ve.NotIn("-1", "0");

      /// <summary>
      /// 平台标识
      /// </summary>
      public string Pf {
         get => AttrCore("Pf");
         set => SetAttr("Pf", value);
      }

      /// <summary>
      /// 用户标识
      /// </summary>
      public string Yh => AttrCore("Yh");

      /// <summary>
      /// Guests are ids starting with 99 or #, and every other id is a user; user ids shorter than
      /// six characters count as neither teacher nor student. These checks read Yh directly, so
      /// they need the Yh attribute to be present.
      /// </summary>
      public bool Is老师 => Is用户 && Yh.Length == 6;
      public bool Is学生 => Is用户 && Yh.Length > 6;
      public bool Is游客 => Yh.StartsWith("99") || Yh.StartsWith("#");
      public bool Is用户 => !Is游客;

      /// <summary>
      /// 服务器标识
      /// </summary>
      public string Tc => AttrCore("Tc") ?? AttrCore("Gid");

      /// <summary>
      /// 姓名
      /// </summary>
      public string Xm => AttrCore("Xm");

      /// <summary>
      /// 访问分类
      /// </summary>
      public string Fl => AttrCore("Fl");
      public bool Is队制赛 => Fl == "队伍";

      /// <summary>
      /// Qy=区域
      /// </summary>
      public string Qy => AttrCore("Qy");

      /// <summary>
      /// 赛程阶段信息
      /// </summary>
      public string Sh => AttrCore("Sh");

      /// <summary>
      /// 班级
      /// </summary>
      public string Bj => AttrCore("Bj");

      /// <summary>
      /// 科目
      /// </summary>
      public string Kc => AttrCore("Kc");

      private int RowId => Int("RowId");
      /// <summary>
      /// Paging covers the 20 rows after the stored RowId: RowId 40 gives '41 AND 60'.
      /// </summary>
      public string RowId范围 => $"{RowId + 1} AND {RowId + 20}";
      public bool IsRowId分页 => HasAttr("RowId");

      /// <summary>
      /// 接口标识
      /// </summary>
      public string Jk {
         get => AttrCore("Jk");
         set => SetAttr("Jk", value);
      }

      /// <summary>
      /// 响应主键
      /// </summary>
      public string AKey {
         get => AttrCore("AKey");
         set => SetAttr("AKey", value);
      }

      public new RediElm SetAttr(string name, string val) {
         // Hides the base SetAttr so chained calls keep the RediElm type.
         return (RediElm)base.SetAttr(name, val);
      }

      public string HostAndPort => GetHost(Ns, Ve);

      public string UrlPath {
         get {
            return HostAndPort + "/" + Ns + "Body.aspx";
         }
      }

      public string Url {
         get {
            // The whole element travels as the 'r' query value on the Ns page; FromUrlString loads
            // such a value back.
            return UrlPath + "?r=" + Str.ToUrlString(OuterXml);
         }
      }

      public RediElm(PkElm.Builder bb) : base(bb) { }

      /// <summary>
      /// 浅拷贝，只复制两个字母（首字母大写）的系统属性，再加入 elmBuilder 中的 Key=Val 组合
      /// </summary>
      /// <returns></returns>
      public RediElm Clone系统属性(string elmBuilder = null) {
         // Starts from an empty Redi and copies only attributes named by one uppercase letter then
         // one lowercase letter, such as Ns, Jk, Ve or Yh; AKey and RowId are left out.
         var o = RootElm<RediElm>.Load((PkElm.RootBuilder)"Redi");
         foreach (var attr in AttrNames) {
            if (attr.Length == 2 && char.IsUpper(attr, 0) && char.IsLower(attr, 1)) {
               o.SetAttr(attr, Attr(attr));
            }
         }

         if (elmBuilder != null) {
            // Each '&'-separated piece must contain '='. An empty value after '=' is passed as
            // null, so 'Bj=3&Kc=' sets Bj to 3 and passes null for Kc.
            var ss = elmBuilder.Split('&');
            for (var i = 0; i < ss.Length; i++) {
               string s = ss[i];
               int p = s.IndexOf('=');
               if (p < 0)
                  throw Gbl.Exception("Key/Val组合必须包含等号！");
               string key() {
                  var val = s.Substring(p + 1);
                  return val == "" ? null : val;
               }
               o.SetAttr(StrEx.Left(s, p), key());
            }
         }

         return o; ;
      }

      /// <summary>
      /// 提供 WinForm 的查找条件用的
      /// 例如： Bj,TimeBegin*,Gid
      /// 有值的参数得到 @Key="Val"，无值且带 * 的得到 not (@Key)，无值又不带 * 的抛出异常
      /// </summary>
      public virtual string GetXpath(string pars) {
         // Null pars gives null. Example: 'Bj,TimeBegin*' with Bj=3 and no TimeBegin gives @Bj="3"
         // and not (@TimeBegin).
         return pars?.Split(',').Join(key => {
            var k1 = key.EndsWith("*") ? StrEx.LeftMinus(key, -1) : key;
            var d = Attr(k1);
            if (d != null)
               return $"@{k1}=\"{d}\"";
            else {
               if (!key.EndsWith("*"))
                  throw Gbl.Exception("未定义参数：" + k1);
               return $"not (@{k1})";
            }
         }, " and ");
      }

      public override string ToString() {
         // Short display form: Ns and Jk joined, then AKey and the remaining attributes shaped by
         // the '.#' and '(#)' patterns.
         return Ns + Jk +
            AKey.Fmt(".#") +
            GetAttrsString().Fmt("(#)");
      }

      /// <summary>
      /// 返回所有的除Ns、Jk、AKey以外的属性的字符串，用逗号分隔，等号联合Key和Val
      /// </summary>
      /// <returns></returns>
      string GetAttrsString() {
         var s = new Str(",");
         foreach (var attr in AttrNames) {
            if (attr.In("Ns", "Jk", "AKey")) continue;
            s.Join(attr + "=" + Attr(attr));
         }
         return (string)s;
      }

   } // End Class RediElm
} // End Namespace
