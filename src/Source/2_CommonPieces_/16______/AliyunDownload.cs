/*
 * Downloads a resource, and recursively the resources it references, from an OSS bucket with
 * temporary STS credentials, saving each into app data. StartDownload runs GetObj synchronously,
 * then hands either the success callback or the failure callback with a message to Invoker.Wait.
 * GetObj reads the whole object into memory; text resources are decoded as UTF-8 and saved as
 * text, and XML, SVG or SGF text is scanned for referenced resource keys, each missing one fetched
 * the same way. Binary resources are saved as bytes.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
namespace BelsaVo.Wf.DzSetup
{
    public class AliyunDownload
    {
        Aliyun.OSS.OssClient ossClient;

        public AliyunDownload(string endpoint, string accessId, string accessKey, string securityToken)
        {
            ossClient = new Aliyun.OSS.OssClient(
                endpoint,
                accessId,   // 用户获取STS临时授权到的accessKeyId
                accessKey,     // 用户获取STS临时授权到的accessKeySecret
                securityToken);  // STS临时授权Token
        }

        public void StartDownload(ResKey rk, Action callbackIfSuccess, Action<string> callbackIfFail)
        {
            // Get Object
            var isOk = GetObj(rk);
            if (isOk)
            {
                Invoker.Wait(callbackIfSuccess);
                return;
            }
            Invoker.Wait(callbackIfFail, "资源下载失败！");
        }

        private bool GetObj(ResKey rk)
        {
            bool ret = false;
            try
            {
                // The object key is a type folder, the RID and its extension, so a PNG resource
                // becomes "Pic/<rid>.<ext>".
                string objaddr = GetObjType(rk.RID) + "/" + rk.RID + "." + Res8.GetFileExt(rk.RID);
                var obj = ossClient.GetObject("res-gs", objaddr);
                byte[] buf = new byte[1024];
                using (obj)
                using (var stream2 = new MemoryStream())
                {
                    int actual;
                    // Copies the stream 1024 bytes at a time until Read returns 0, then reuses buf
                    // to hold the full content.
                    while ((actual = obj.Content.Read(buf, 0, 1024)) > 0)
                    {
                        stream2.Write(buf, 0, actual);
                    }
                    buf = stream2.ToArray();
                }
                if (rk.Is文本资源)
                {
                    var txt = Encoding.UTF8.GetString(buf);
                    // ret reflects only this file's save; the dependency loops below can turn the
                    // result into false but never into true.
                    ret = Res8.SaveTextToAppData(rk.RID, txt);
                    if (Res8.IsXml(rk.RID) || Res8.IsSvg(rk.RID))
                    {
                        var xrks = Regex.MatchXml资源(txt);
                        foreach (var xrk in xrks)
                        {
                            if (!GblRes.IsExists(xrk))
                            {
                                // Dependencies already present are skipped; a failed one returns
                                // false at once even though the parent file is already saved.
                                if (!this.GetObj(xrk))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    else if (Res8.IsSgf(rk.RID))
                    {
                        var parts = Regex.MatchSgf资源(txt);
                        foreach (var item in parts)
                        {
                            if (!GblRes.IsExists(item))
                            {
                                if (!this.GetObj(item))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    ret = Res8.SaveFileToAppData(rk.RID, buf);
                }
            }
            catch (Exception ex)
            {
                // Any exception is appended with a timestamp to DsError.txt under the temp path
                // and not rethrown, so the method returns false.
                File.AppendAllText(Path.GetTempPath() + @"\DsError.txt",
                    "[" + DateTime.Now + "]" + "获取资源失败！" + ex.Message + "\r\n");
            }
            return ret;
        }

        /// <summary>
        /// Maps the resource type to its bucket folder; any unlisted type falls under "Misc".
        /// </summary>
        private static string GetObjType(string rid)
        {
            switch (Res8.GetType(rid))
            {
                case Res8.Type.Png图像:
                case Res8.Type.Bmp图像:
                case Res8.Type.Jpg图像:
                case Res8.Type.Gif图像:
                    return "Pic";
                case Res8.Type.Pnx图像:
                    return "Pnx";
                case Res8.Type.Sgf围棋:
                case Res8.Type.Sgf象棋:
                case Res8.Type.Sgf国象:
                case Res8.Type.Sgf故事:
                    return "Sgf";
                case Res8.Type.Mp3声音:
                    return "Snd";
                case Res8.Type.Xml配置:
                    return "Xml";
                case Res8.Type.Jvg图像:
                    return "Jvg";
                default: return "Misc";
            }
        }
    }
}
