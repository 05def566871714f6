/*
 * Builds and moves publish records as XML elements stored in the l发布数据 xml column of a given
 * table. PubElm's static factories create Ts, Qr and Fb elements stamped with a Gid and time and
 * filled with values taken from a RediMng. Adapter turns a table, a WHERE clause and an XPath into
 * SQL Server XML DML statements and runs them through AsyncSql. GetUrl turns a stored element into
 * a page address.
 */
using System;
using System.Threading.Tasks;
using BelsaVo.Wf;

namespace BelsaVo.Wf
{
    public class PubElm : PkElm
    {
        public PubElm(Builder bb) : base(bb) { }
        /// <summary>
        /// Holds one target, the table, its row filter and the XPath of the node, and generates
        /// select, insert, delete and replace statements for it. Which of Where and Xpath is
        /// required depends on the statement.
        /// </summary>
        public class Adapter
        {
            public Adapter(AsyncSql asql, string table, string where, string xpath)
            {
                Asql = asql;
                Table = table;
                Where = where;
                Xpath = xpath;
            }

            string Xpath, Where;
            AsyncSql Asql;
            string Table;

            public string GetSelecter()
            {
                // Selecting needs the XPath; the WHERE clause is optional, and without it every
                // row of the table is searched.
                if (Xpath == null)
                    throw Gbl.Exception();
                var w = (Where != null ? " WHERE " + Where : null);
                // Each matching node comes back as its own XML fragment through CROSS APPLY
                // nodes(); single quotes in the XPath are doubled to fit the SQL literal.
                return "SELECT N.query('.') FROM " + Table + " CROSS APPLY l发布数据.nodes('" + Xpath.Replace("'", "''") + "') AS NODE(N)" + w;
            }
            public string GetInserter(PubElm pub)
            {
                if (Where == null)
                    throw Gbl.Exception();
                // Inserts the element's OuterXml as the last child of the document's first
                // top-level node, only in rows matching Where.
                return "UPDATE " + Table + " SET l发布数据.modify('insert " + pub.OuterXml.Replace("'", "''") + " into (.)[1]') WHERE " + Where;
            }
            public string GetDeleter()
            {
                if (Xpath == null)
                    throw Gbl.Exception();
                if (Where == null)
                    throw Gbl.Exception();
                return "UPDATE " + Table + " SET l发布数据.modify('delete " + Xpath.Replace("'", "''") + "') WHERE " + Where;
            }
            public string GetReplacer(PubElm xin)
            {
                if (Xpath == null)
                    throw Gbl.Exception();
                if (Where == null)
                    throw Gbl.Exception();
                // Replacing is a delete and an insert sent as one batch, so every node matching
                // Xpath is removed before the new element is added.
                return GetDeleter() + "\n" + GetInserter(xin);
            }

            public async Task<PubElm> Load() => await Asql.RunElm<PubElm>(GetSelecter(), true);
            public async Task Insert(PubElm pub)
            {
                await Asql.RunNonQuery(GetInserter(pub), false);
            }
            public async Task Delete()
            {
                await Asql.RunNonQuery(GetDeleter(), false);
            }
            public async Task Replace(PubElm xin)
            {
                await Asql.RunNonQuery(GetReplacer(xin), false);
            }

            /// <summary>
            /// An existing element is returned unchanged; only when none is found is xin inserted
            /// and returned.
            /// </summary>
            public async Task<PubElm> LoadOrInsert(PubElm xin)
            {
                var pub = await Load();
                if (pub == null)
                    await Insert(pub = xin);
                return pub;
            }
            public async Task InsertOrReplace(PubElm xin)
            {
                var org = await Load();
                if (org == null)
                    await Insert(xin);
                else
                    await Replace(xin);
            }

            public async Task<string> LoadFbData()
            {
                var pub = await Load();
                if (pub == null) return null;
                // The rData attribute is converted to Res8 and its text is used as the Id for a
                // lookup in HtRes.dbo.Data; a missing node gives null, and a node without rData
                // throws.
                var r8 = (Res8)pub.Attr("rData");
                if (r8 == null) throw Gbl.Exception("未定义rData");
                return await Asql.RunString(string.Format("SELECT 文本 FROM HtRes.dbo.Data WHERE Id='{0}'", r8.ToString().Replace("'", "''")));
            }
        }

        static string UserName => null;

        public static Adapter CreateAda(AsyncSql asql, string table, string where, string xpath)
                                        => new Adapter(asql, table, where, xpath);

        /// <summary>
        /// Builds a Ts publish element named by the namespace plus the template's Jk, or redi's Jk
        /// when the template has none, then copies the parameters listed in the template's Pars
        /// from redi.
        /// </summary>
        public static PubElm FromTs(RediMng redi, TsElm ts)
        {
            var pub = Load<PubElm>("Ts");
            pub.SetAttr("Name", redi.Ns + (ts.Jk ?? redi.Jk));
            pub.SetAttr("Gid", Bh.Tid("Ts"));
            pub.SetAttr("操作员", UserName);
            pub.SetAttr("时间", DateTime.Now.yyyyMMdd_HHmmss());
            var pars = ts.Pars;
            if (pars != null)
            {
                // Pars is split on commas only, so "A, B" gives " B" with a leading space as a
                // name. Entries ending in "*" are copied even when redi has no value; any other
                // entry must have one, or the exception names it.
                foreach (var p in pars.Split(new char[] { ',' }))
                {
                    if (p.EndsWith("*"))
                    {
                        var a = p.LeftMinus();
                        var v = redi.GetAttr(a);
                        pub.SetAttr(a, v);
                    }
                    else
                    {
                        var v = redi.GetAttr(p);
                        if (v == null) throw Gbl.Exception("推送模板未定义参数：" + p);
                        pub.SetAttr(p, v);
                    }
                }
            }
            return pub;
        }

        public static PubElm FromQr(RediMng redi, QrElm qr)
        {
            var pub = Load<PubElm>("Qr");
            // Unlike FromTs, a Qr template's own Ns attribute takes precedence over redi.Ns.
            pub.SetAttr("Name", (qr.Attr("Ns") ?? redi.Ns) + (qr.Jk ?? redi.Jk));
            pub.SetAttr("Gid", Bh.Tid("Qr"));
            pub.SetAttr("操作员", UserName);
            pub.SetAttr("时间", DateTime.Now.yyyyMMdd_HHmmss());

            var pars = qr.Pars;
            if (pars != null)
            {
                foreach (var p in pars.Split(new char[] { ',' }))
                {
                    if (p.EndsWith("*"))
                    {
                        var a = p.LeftMinus();
                        var v = redi.GetAttr(a);
                        pub.SetAttr(a, v);
                    }
                    else
                    {
                        var v = redi.GetAttr(p);
                        if (v == null) throw Gbl.Exception("条码模板未定义参数：" + p);
                        pub.SetAttr(p, v);
                    }
                }
            }
            return pub;
        }

        public static PubElm FromName(string nameAndPars)
        {
            // The whole name-and-parameter string goes into the load string after "Fb&Name=", and
            // no Pars are copied.
            var pub = Load<PubElm>("Fb&Name=" + nameAndPars);
            pub.SetAttr("Gid", Bh.Tid("Fb"));
            pub.SetAttr("操作员", UserName);
            pub.SetAttr("时间", DateTime.Now.yyyyMMdd_HHmmss());

            return pub;
        }



        /// <summary>
        /// The first two letters of Name select the namespace and must be one of the six listed.
        /// The address is host + "/" + namespace + "Body.aspx?p=" + the URL-encoded Name plus
        /// "&amp;Tc=" and Gid, so a Name starting with "Ve" points to VeBody.aspx.
        /// </summary>
        public string GetUrl(string ve) //发布数据网址生成
        {
            var ns = Name.Left(2);
            if (!ns.In("Ve", "Sg", "Sj", "Sk", "Sl", "Vm"))
                throw Gbl.Exception();

            var host = RediElm.GetHost(ns, ve);
            var url = Str.ToUrlString(Name + "&Tc=" + Attr("Gid"));
            return host + "/" + ns + "Body.aspx?p=" + url;
        }
    }
}
