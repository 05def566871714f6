/*
 * Wraps a Qr element's attributes and gets access tokens for an account. MeiHelper.GetAccessToken
 * reads the stored token and its expiry from the database, asks an HTTP token service for a
 * refresh when the token is missing or expired, and then reads the table again. GetTokenByOpenId
 * first finds which account and 棋院号 a user OpenId belongs to, searching the Qm views and then the
 * Qc views, and then calls GetAccessToken.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using BelsaVo.Wf;
using NVC = System.Collections.Specialized.NameValueCollection;


namespace BelsaVo.Wf
{
    public class QrElm : PkElm
    {
        /// <summary>
        /// Reads the value of the Msg child, or null when the child is absent.
        /// </summary>
        public string Msg => this["Msg"]?.Val;
        public string Title => this["Title"]?.Val;
        /// <summary>
        /// True when the element's Name ends with "T".
        /// </summary>
        public bool Is老师公众号 => Name.EndsWith("T");
        public string 有效期 => Attr("有效期");
        public bool Is永久 => Attr("有效期") == "永久";
        public string Jk => Attr("Jk");
        public string Table => Attr("Table");
        public string Where => Attr("Where");
        public string Pars => Attr("Pars");
        public QrElm(Builder bb) : base(bb) { }


        public static class MeiHelper
        {
            //公用访问信息（就目前而言没有加锁维护）
            public static async Task<string> GetAccessToken(PageMng page, string 棋院号, bool Is老师公众号)
            {
                string result; //XML数据

                //如果有40001错误，先从这开始排查
                var info = await dic();
                // When there is no row or no stored token, a refresh is requested and the table
                // read again; if the token is still missing, null is returned.
                if (info == null || info.Attr("AccessToken") == null)
                {
                    await did();
                    info = await dic();
                    return info?.Attr("AccessToken");
                }

                // The stored Expires is compared with local time; a token whose expiry has not
                // passed is returned without any network call.
                var expires = info.Attr("Expires").ToDateTime();
                if (expires > DateTime.Now)
                {
                    return info.Attr("AccessToken");
                }
                else
                {
                    await did();
                    info = await dic();
                    return info?.Attr("AccessToken");
                }

                #region Local

                // Reads the account row as a FOR XML RAW('Info') element, whose attributes are the
                // selected columns. One fixed account is used for the teacher flag; otherwise the
                // 棋院号 picks the view, the Qc database for numbers starting with "CY" and Qm for
                // the rest.
                async Task<PkElm> dic()
                {
                    string sql;
                    if (Is老师公众号)
                    {
                        sql = "SELECT 公众号,AppID,AppSecret,AccessToken,Expires FROM m资料表 WHERE 公众号='teacher@mail.example' FOR XML RAW('Info')";
                    }
                    else
                    {
                        sql = "SELECT M.公众号,AppID,AppSecret,AccessToken,Expires ";
                        if (棋院号.StartsWith("CY"))
                        {
                            sql += "FROM Qm.dbo.m资料表 AS M INNER JOIN Qc.dbo.b棋院视图 AS B ON M.公众号=B.公众号 ";
                        }
                        else
                        {
                            sql += "FROM Qm.dbo.m资料表 AS M INNER JOIN Qm.dbo.b棋院视图 AS B ON M.公众号=B.公众号 ";
                        }
                        sql += "WHERE 编号='" + 棋院号.Replace("'", "''") + "' FOR XML RAW('Info')";
                    }
                    return (await page.Asql.RunPk(sql, false));
                }

                // Sends a GET to the token service with type T or S and the 棋院号. Failures go to
                // page.Error and are not rethrown, so GetAccessToken still reads the table again,
                // and its return value always comes from dic(), not from this response.
                async Task did()
                {
                    try
                    {
                        var url = "http://token.example/Pay/TokenManager.ashx?type=" + (Is老师公众号 ? "T" : "S") + "&qyh=" + 棋院号;
                        var request = WebRequest.Create(url) as HttpWebRequest;
                        request.Method = "GET";
                        using (var response = await request.GetResponseAsync() as HttpWebResponse)
                        using (var sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        {
                            result = (await sr.ReadToEndAsync()).Trim();
                            sr.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        page.Error(ex);
                    }

                }

                #endregion
            }

            /// <summary>
            /// Finds the OpenId in the Qm user view first and only then in the Qc view. The 类别
            /// column chooses the teacher or student account, and the 棋院号 column feeds
            /// GetAccessToken. An OpenId found in neither view throws InvalidOperationException.
            /// </summary>
            public static async Task<string> GetTokenByOpenId(PageMng page, string openid)
            {
                // A null openid stays null here, and the SQL then compares OpenId with an empty
                // literal.
                var safeOpenId = openid?.Replace("'", "''");
                var sql = "SELECT U.公众号,棋院号=(SELECT TOP 1 编号 FROM b棋院表 AS S WHERE S.公众号=U.公众号),类别=(CASE WHEN U.公众号='teacher@mail.example' THEN '老师公众号' ELSE '学生公众号' END),AppID,AppSecret,AccessToken,Expires FROM Qm.dbo.m微信用户视图 AS U INNER JOIN m资料表 AS I ON U.公众号=I.公众号 WHERE OpenId='" + safeOpenId + "' FOR XML RAW('Info')";
                var elm = await page.Asql.RunPk(sql, false);
                if (elm == null)
                {
                    sql = "SELECT U.公众号,棋院号=(SELECT TOP 1 编号 FROM Qc.dbo.b棋院表 AS S WHERE S.公众号=U.公众号),类别=(CASE WHEN U.公众号='teacher@mail.example' THEN '老师公众号' ELSE '学生公众号' END),AppID,AppSecret,AccessToken,Expires FROM Qc.dbo.m微信用户视图 AS U INNER JOIN m资料表 AS I ON U.公众号=I.公众号 WHERE OpenId='" + safeOpenId + "' FOR XML RAW('Info')";
                    var elm2 = await page.Asql.RunPk(sql, false);
                    if (elm2 == null) throw new InvalidOperationException("OpenId not found in any user view: " + openid);
                    return await GetAccessToken(page, elm2.Attr("棋院号"), elm2.Attr("类别") == "老师公众号");
                }
                else
                {
                    return await GetAccessToken(page, elm.Attr("棋院号"), elm.Attr("类别") == "老师公众号");
                }
            }
        }
    }
}
