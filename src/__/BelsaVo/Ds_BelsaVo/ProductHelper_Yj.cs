/*
 * Installs a product by downloading its setup executable from Aliyun OSS in 10 MiB ranged chunks,
 * resuming after whatever whole chunks already sit in a temp file, and then starting it. 开始安装
 * first uses Get状态 to see whether the registry-reported install path is populated, then asks the
 * server through SuData for a download method, and only the OSS method goes on to download. The
 * download runs through Mts.RunWorker and posts progress, cancel and success back through
 * Mts.Invoke. The 需下载文件大小 and 已下载文件大小 fields carry the progress totals between the chunk loop and
 * Download.
 */
using Aliyun.OSS;
using static BelsaVo.Net.SuData;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace BelsaVo.Wf.Ds
{
    public class ProductHelper_Yj : ProductHelper
    {
        public ProductHelper_Yj(IProductElm productElm) : base(productElm)
        {
        }

        public ProductHelper_Yj(string productKey) : base(productKey)
        {
        }

        public override string Get状态()
        {
            // Counts as installed only if the registry key exists and its InstallPath holds
            // resources\app\package.json; a missing InstallPath value comes back null and
            // concatenates as an empty string.
            string regPath = "Software\\BelsaVo\\" + ProductKey + "\\Settings";
            RegistryKey rkl = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath, false);
            if (rkl != null)
            {
                string this_InstallPath = rkl.GetValue("InstallPath") as string;
                if (File.Exists(this_InstallPath + "\\resources\\app\\package.json"))
                {
                    return "运行软件";
                }
            }
            return "立即下载";
        }

        public override void 开始安装(Action callbackIfSuccess)
        {
            // Reset at the start of each install, so the worker's cancel path invokes only a
            // callback assigned after this point.
            this.取消成功Callback = null;
            if(Get状态()== "运行软件")
            {
                callbackIfSuccess?.Invoke();
                return;
            }
            productElm.SetCancel(true);

            if (!确认可安装()) return;

            this.Page.Prompt("正在下载安装文件...");
            SuData su = new SuData(Page);
            su.请求完成时自动关闭 = true;
            // The server's reply selects the path: 拒绝访问 fails, OSS方式 downloads, and any other type
            // is reported as unsupported.
            su.Query获取资源下载方式(
                resSize: 100000000,
                callback: delegate (Pk获取资源下载方式 rv)
                {
                    if (rv.Type == "拒绝访问")
                    {
                        productElm.Run安装失败();
                        this.Page.Error("无法下载安装文件，服务器拒绝...");
                        return;
                    }
                    if (rv.Type == "OSS方式")
                    {
                        使用OSS下载(rv);
                        return;
                    }
                    productElm.Run安装失败();
                    this.Page.Error("无法下载安装文件，不支持的下载方式...");
                },
                callbackIfFail: delegate (string err)
                {
                    productElm.Run安装失败();
                    this.Page.Error(err);
                }
                );

            bool 确认可安装()
            {
                // Windows 7 reports kernel version 6.1, which matches the message shown below.
                Version version6 = new Version("6.1");
                if (Environment.OSVersion.Version < version6)
                {
                    productElm.Run安装失败();
                    this.Page.Error("您的系统版本过低，该软件需要Win7及以上系统才能安装！");
                    return false;
                }
                return true;
            }

            void 使用OSS下载 (Pk获取资源下载方式 rv)
            {
                // The OSS connection details arrive encrypted from the server, and each is
                // decrypted with the same key before the client is built.
                string endpoint = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY", rv.Endpoint);
                string accessKeyId = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY", rv.AccessId);
                string accessKeySecret = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY", rv.AccessKey);
                string token = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY", rv.Token);
                var ossClient = new OssClient(endpoint, accessKeyId, accessKeySecret, token);
                var bucketName = "res-gs";
                var key = "Download/" + this.ProductKey + "Setup.exe";
                Mts.RunWorker(delegate ()
                {
                    try
                    {
                        var meta = ossClient.GetObjectMetadata(bucketName, key);
                        //估算文件名
                        long fileLength = meta.ContentLength;
                        // The temp file name comes from Res8.MakeRID over the product key plus the
                        // object's CRC64 and MD5, which ties the local file to those checksums.
                        string localFilePath = (string)Res8.MakeRID(Res8.Type.Txt文本, this.ProductKey + meta.Crc64 + meta.ContentMd5);
                        localFilePath = Path.Combine(Path.GetTempPath(), this.ProductKey + "_" + localFilePath + ".exe");
                        FileInfo fi = new FileInfo(localFilePath);
                        // A local file whose length already equals the object's length is treated
                        // as complete, and the download is skipped.
                        if (!fi.Exists || fi.Length != fileLength)
                        {
                            using (var localFs = new FileStream(localFilePath, FileMode.OpenOrCreate))
                            {
                                BufferedStream bufferedStream = new BufferedStream(localFs);
                                long localFileLen = localFs.Length;
                                this.已下载文件大小 = 0;
                                // Resuming keeps only whole chunks. For example, a 25 MiB local
                                // file and a 40 MiB object give currChunk 2: 20 MiB are kept and
                                // 20 MiB remain to fetch, overwriting the partial tail.
                                this.需下载文件大小 = (int)(fileLength - localFileLen / 10485760 * 10485760);
                                int totalChunkNum = GetChunkNum(fileLength, 10485760);
                                int currChunk = (int)(localFileLen / 10485760);
                                if (currChunk != totalChunkNum)
                                {
                                    for (int i = currChunk; i < totalChunkNum; i++)
                                    {
                                        // Cancellation is checked only between chunks, so a chunk
                                        // already in progress finishes first.
                                        if (this.Is取消安装)
                                        {
                                            break;
                                        }
                                        int startPos = 10485760 * i;    // 开始位置
                                        // Ranges are inclusive. For a 25,000,000-byte object,
                                        // chunk 2 starts at 20971520 and ends at 24999999, the
                                        // last byte.
                                        long endPos = (10485760 * i) + ((10485760 < fileLength - startPos) ? 10485760 : (fileLength - startPos)) - 1; // 结束位置
                                        Download(bufferedStream, startPos, endPos, localFilePath, key);
                                    }
                                    bufferedStream.Flush();
                                }
                            }
                        }
                        // On cancel the installer is not started, and the cancel callback is
                        // posted instead of the success callback.
                        if (this.Is取消安装)
                        {
                            Mts.Invoke(this.取消成功Callback);
                            return;
                        }
                        // The installer is started only when the returned process array is empty,
                        // meaning nothing with the temp file's base name is already running.
                        var pss = Process.GetProcessesByName(fi.NameWithoutExtension());
                        if (pss?.Length == 0) Process.Start(localFilePath);
                        Mts.Invoke(callbackIfSuccess);
                    }
                    catch (Exception ex)
                    {
                        Mts.Invoke(delegate 
                        {
                            productElm.Run安装失败();
                            this.Page.Error("下载文件失败！" + ex.Message);
                        });
                        return;
                    }
                });

                // Seeks the buffered stream to startPos and copies the ranged OSS response in 1
                // MiB reads. Each read is added to 已下载文件大小 and posts a progress update, and the
                // response stream is disposed even on failure.
                void Download(BufferedStream bufferedStream, long startPos, long endPos, string localFilePath, string fileKey)
                {
                    Stream content = null;
                    try
                    {
                        var request = new GetObjectRequest(bucketName, fileKey);
                        request.SetRange(startPos, endPos);
                        var ossObject = ossClient.GetObject(request);
                        byte[] buffer = new byte[1048576];
                        int readLen = 0;
                        bufferedStream.Seek(startPos, SeekOrigin.Begin);
                        content = ossObject.Content;
                        while ((readLen = content.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            bufferedStream.Write(buffer, 0, readLen);
                            this.已下载文件大小 += readLen;
                            Mts.Invoke(new Action(() => productElm.获取安装文件进度(this.已下载文件大小, this.需下载文件大小)));
                        }
                    }
                    finally
                    {
                        content?.Dispose();
                    }
                }
            }
        }

        private int 需下载文件大小;
        private int 已下载文件大小;
        /// <summary>
        /// Ceiling division, so a 25,000,000-byte file with 10485760-byte parts gives two full
        /// parts plus a remainder, 3 in total.
        /// </summary>
        internal static int GetChunkNum(long fileLength, long partSize)
        {
            int result = (int)(fileLength / partSize);
            if (fileLength % partSize != 0L)
            {
                result++;
            }
            return result;
        }

    }
}
