/*
 * Downloads a resource by id from the res-gs OSS bucket on a worker thread and writes it to the
 * local path that Res8 gives, reporting byte progress through ReceiveData. Text is decoded as
 * UTF-8. XML, SVG and SGF text is scanned for referenced resource ids, and each one not already
 * present is fetched by the same routine recursively. The top-level result then goes through
 * Mts.Wait to the success or failure callback.
 */
using System;
using System.Linq;
using System.Text;
using BelsaVo.Wf;
using Aliyun.OSS;
using System.IO;
using Aliyun.OSS.Model;

namespace BelsaVo.Wj
{
    /// <summary>
    /// 从阿里云文件系统下载资源
    /// </summary>
    public class AliyunDownload
    {
        /// <summary>
        /// 接收数据时调用，参数为本次接收的长度，值可以为负
        /// </summary>
        public event Action<int> ReceiveData;

        private OssClient ossClient;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="endpoint">访问域名</param>
        /// <param name="accessId">访问ID</param>
        /// <param name="accessKey">访问密钥</param>
        /// <param name="securityToken">stsToken</param>
        public AliyunDownload(string endpoint, string accessId, string accessKey, string securityToken)
        {
            // One client, built with the temporary security token passed in, serves every download
            // from this instance.
            ossClient = new OssClient(endpoint, accessId, accessKey, securityToken);
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        public void StartDownload(string rid, Action callbackIfSuccess, Action<string> callbackIfFail)
        {
            // GetObj runs inside Mts.RunWorker. The failure callback may be null, while the
            // success callback is handed to Mts.Wait as it is.
            Mts.RunWorker(() =>
            {
                bool b = GetObj(rid, false);
                if (b)
                {
                    Mts.Wait(callbackIfSuccess);
                }
                else
                {
                    Mts.Wait(() => { callbackIfFail?.Invoke("资源下载失败！"); });
                }
            });
        }
        /// <summary>
        /// isEmbed is true for resources pulled in by a parent text, and their bytes are not
        /// counted in ReceiveData batches. Returns false on an exception, a size mismatch or a
        /// failed nested fetch.
        /// </summary>
        bool GetObj(string rid, bool isEmbed)
        {
            bool suc = false;
            try
            {
                // 获取文件网络路径
                string ssp = GetObjType(rid) + "/" + rid + "." + Res8.GetFileExt(rid);
                // 获取文件
                var source = ossClient.GetObject("res-gs", ssp);
                // blockSize starts as the buffer length and is then overwritten with each Read's
                // byte count.
                int blockSize = 4096;
                byte[] b = new byte[blockSize];
                int len = 0;

                using (source)
                using (MemoryStream ms = new MemoryStream())
                {
                    // The loop ends after a Read that returns 0.
                    do
                    {
                        blockSize = source.Content.Read(b, 0, blockSize);
                        ms.Write(b, 0, blockSize);
                        if (isEmbed)
                        {
                        }
                        else
                        {
                            len += blockSize;
                            // Progress is batched and reported once 51200 bytes have built up,
                            // e.g. thirteen full 4096-byte reads (53248 bytes) raise one event.
                            if (len >= 51200)
                            {
                                ReceiveData?.Invoke(len);
                                len = 0;
                            }
                        }
                    } while (blockSize != 0);
                    b = ms.ToArray();
                }
                // Reports whatever remains below the batch threshold after the stream ends.
                if (len != 0)
                {
                    ReceiveData?.Invoke(len);
                    len = 0;
                }
                // When the byte count differs from ContentLength, the count is reported back as a
                // negative number, a line is appended to DsError.txt in the temp folder, and the
                // download fails.
                if (b.Length != source.ContentLength)
                {
                    ReceiveData?.Invoke(-1 * b.Length);


                    Mts.Invoke(() => File.AppendAllText(Path.GetTempPath() + @"\DsError.txt", "[" + DateTime.Now.ToString() + "]获取资源失败（" + rid + "）！资源大小不一致\r\n"));
                    return false;
                }


                if (Res8.Is文本(rid))
                {
                    // 文本
                    string txt = Encoding.UTF8.GetString(b);
                    // An existing local file is kept and counts as success, so only a missing file
                    // is written.
                    if (!File.Exists(Res8.GetPath(rid))) suc = Res8.SaveTextToAppData(rid, txt);
                    else suc = true;

                    // 匹配并下载文本中的资源
                    if (Res8.IsXml(rid) || Res8.IsSvg(rid))
                    {
                        // Each matched id that GblRes does not already have is fetched with
                        // isEmbed true. The first failed fetch makes this whole download return
                        // false.
                        foreach (var retRid in Regex.MatchXml资源(txt))
                        {
                            string strRid = (string)retRid;
                            if (GblRes.IsExists(strRid))
                            {
                                continue;
                            }
                            else
                            {
                                bool isSuc = GetObj(strRid, true);
                                if (!isSuc) return false;
                            }
                        }
                    }
                    else if (Res8.IsSgf(rid))
                    {
                        // Fetches dependencies of SGF text the same way, using the SGF matcher.
                        foreach (var retRid in Regex.MatchSgf资源(txt))
                        {
                            string strRid = (string)retRid;
                            if (GblRes.IsExists(strRid))
                            {
                                continue;
                            }
                            else
                            {

                                bool isSuc = GetObj(strRid, true);
                                if (!isSuc) return false;

                            }
                        }
                    }
                }
                else
                {
                    // For binary resources an existing file is left alone. Otherwise the bytes are
                    // unzipped first when Res8 marks the type as compressed.
                    if (!File.Exists(Res8.GetPath(rid)))
                    {
                        string path = Res8.GetPath(rid);
                        if (Res8.Is需要压缩(rid))
                        {
                            File.WriteAllBytes(path, Gbl.UnZip(b));
                        }
                        else
                        {
                            File.WriteAllBytes(path, b);
                        }
                        suc = true;
                    }
                    else
                    {
                        suc = true;
                    }
                }
            }
            // 异常处理
            catch (Exception ex)
            {
                // Exceptions are not rethrown. The message is appended to DsError.txt through
                // Mts.Invoke, and suc keeps the value it had.
                Mts.Invoke(() => File.AppendAllText(Path.GetTempPath() + @"\DsError.txt", "[" + DateTime.Now.ToString() + "]获取资源失败（" + rid + "）！" + ex.Message + "\r\n"));
            }
            return suc;
        }

        /// <summary>
        /// Maps the resource type to the bucket's top-level folder: the four common image types go
        /// to Pic, the four Sgf types to Sgf, and any unlisted type to Misc.
        /// </summary>
        static string GetObjType(string rid)
        {
            switch (Res8.GetType(rid))
            {
                case Res8.Type.Png图像: case Res8.Type.Bmp图像: case Res8.Type.Jpg图像: case Res8.Type.Gif图像: return "Pic";
                case Res8.Type.Pnx图像: return "Pnx";
                case Res8.Type.Sgf围棋: case Res8.Type.Sgf象棋: case Res8.Type.Sgf国象: case Res8.Type.Sgf故事: return "Sgf";
                case Res8.Type.Mp3声音: return "Snd";
                case Res8.Type.Xml配置: return "Xml";
                case Res8.Type.Jvg图像: return "Jvg";
                default: return "Misc";
            }
        }
    }
}
