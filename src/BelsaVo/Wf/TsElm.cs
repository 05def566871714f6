/*
 * A push template element: it reads its Jk, Pars, Table and Where attributes and produces a URL
 * for a RediMng. Insert stores a PubElm built from the template in the table's l发布数据 column and
 * keeps it in Pub. After that, GetUrl points to the stored record by its Gid instead of carrying
 * the parameters in the address, so calling Insert before GetUrl changes the URL.
 */
using System;
using System.Threading.Tasks;

namespace BelsaVo.Wf
{
    public class TsElm : RootElm<TsElm>
    {
        public string Jk => Attr("Jk");
        public PkElm Msg => this["Msg"];
        public string Pars => Attr("Pars");
        /// <summary>
        /// False when Jk is missing; otherwise true when Jk ends with "T".
        /// </summary>
        public bool Is老师模板 => Jk?.EndsWith("T") ?? false;
        public string Token => Attr("Token");
        public string TmId => Attr("TmId");

        string Table => Attr("Table");
        string Where => Attr("Where");
        /// <summary>
        /// Only the presence of Table is checked, not its value.
        /// </summary>
        public bool Is发布数据 => HasAttr("Table");

        public TsElm(Builder bb) : base(bb) { }

        public PubElm Pub;

        public async Task<PubElm> Insert(RediMng redi)
        {
            if (Where == null) throw Gbl.Exception();

            var pub = PubElm.FromTs(redi, this);
            // The XPath selects Ts nodes by redi's name, with double quotes doubled for the XQuery
            // string literal; Where is required, checked above.
            var ada = PubElm.CreateAda(redi.Asql, Table, Where, "Ts[@Name=\"" + redi.Name?.Replace("\"", "\"\"") + "\"]");
            await ada.Insert(pub);
            // Storing the element in Pub makes later GetUrl calls use its Gid.
            return Pub = pub;
        }
        public string GetUrl(RediMng redi)
        {
            var ns = Attr("Ns") ?? redi.Ns;
            // The namespace comes from the template's own Ns attribute, or from redi when absent,
            // and must be one of the nine listed.
            if (ns.NotIn("Ve", "Vf", "Sp", "Sg", "Sj", "Sk", "Sl", "Vm", "Vd"))
                throw Gbl.Exception();

            //redi.Ve，等于-1或0是没有分站（即登录），否则是分站（默认空）。
            var host = RediElm.GetHost(ns, redi.Ve.In("-1", "0") ? "0" : "");
            var url = aho();
            return host + "/" + ns + "Body.aspx?p=" + Str.ToUrlString(url);

            string aho()
            {
                if (Jk == null) throw Gbl.Exception("Url节点未定义Jk！");
                // With a stored Pub the query is namespace + Jk + "&Tc=" + Gid; otherwise the
                // parameters themselves are appended.
                if (Pub != null)
                    return ns + Jk + "&Tc=" + Pub.Attr("Gid");
                else
                    return ns + Jk + ahp();
            }

            string ahp()
            {
                // Starts as null so that, when Pars is missing, the concatenation in aho adds
                // nothing.
                string word = null;
                var pars = Attr("Pars");
                if (pars != null)
                {
                    foreach (var p in pars.Split(new char[] { ',' }))
                    {
                        var a = p.EndsWith("*") ? p.LeftMinus() : p;
                        var v = redi.GetAttr(a);
                        if (v == null && !p.EndsWith("*"))
                            throw Gbl.Exception("未定义参数：" + p);
                        // With Pars "A,B" and values 1 and 2 on redi, the result is "&A=1&B=2". An
                        // entry ending in "*" that has no value still adds the name with an empty
                        // value.
                        word += "&" + a + "=" + v;
                    }
                }
                return word;
            }
        }

        #region 推送发送模板

        /// <summary>
        /// The access token is appended straight onto the end of these query strings.
        /// </summary>
        public static string UrlSend = "https://api.weixin.qq.com/cgi-bin/message/template/send?access_token=";
        public static string UrlAdd = "https://api.weixin.qq.com/cgi-bin/template/api_add_template?access_token=";

        #endregion
    }
}
