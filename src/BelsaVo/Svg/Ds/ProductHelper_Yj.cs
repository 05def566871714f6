/*
 * Installs a product by downloading its setup program from Aliyun OSS and starting it. Get状态
 * checks the current user's registry for the install path and a package.json under resources\app,
 * and so chooses between running and downloading. 开始安装 checks the OS version, asks the server
 * through SuData how to download, and decrypts the temporary OSS credentials from the reply. Then,
 * via Mts.RunWorker, it fetches the file into the temp folder in 10 MiB ranged parts, resuming
 * from the last whole part already on disk. Progress, cancellation and the outcome are passed back
 * through productElm and the callbacks with Mts.Invoke.
 */
using Aliyun.OSS;
using BelsaVo;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using BelsaVo.Wf;

namespace BelsaVo.Svg.Ds
{
    public class ProductHelper_Yj : ProductHelper
    {
        /// <summary>
        /// Bytes still to fetch in the current download and bytes fetched so far; together they
        /// drive productElm.获取安装文件进度.
        /// </summary>
        private int 需下载文件大小;
        private int 已下载文件大小;

        public ProductHelper_Yj(IProductElm productElm)
            : base(productElm)
        {
        }

        public ProductHelper_Yj(string productKey)
            : base(productKey)
        {
        }

        /// <summary>
        /// Returns 运行软件 only when the Settings key exists, has a string InstallPath, and that
        /// folder holds resources\app\package.json; a missing key, value or file each gives 立即下载.
        /// </summary>
        public override string Get状态()
        {
            var key = "Software\\BelsaVo\\" + ProductKey + "\\Settings";
            var sub = Registry.CurrentUser.OpenSubKey(key, false) as RegistryKey;
            if (sub != null)
            {
                string 安装路径 = sub.GetValue("InstallPath") as string;
                if (安装路径 != null && File.Exists(Path.Combine(安装路径, "resources", "app", "package.json")))
                    return "运行软件";
            }
            return "立即下载";
        }

        public override void 开始安装(Action callbackIfSuccess)
        {
            // Cancellation state is reset first so that a flag or callback left from an earlier
            // attempt does not affect this one.
            this.取消成功Callback = null;
            this.Is取消安装 = false;

            var status = Get状态();
            // Already installed: success is reported at once and nothing is downloaded.
            if (status == "运行软件")
            {
                callbackIfSuccess.Call();
                return;
            }

            productElm.SetCancel(true);

            System.Version V61 = new Version("6.1");

            bool is系统参数符合安装要求()
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version < V61) // Win7 = 6.1
                {
                    productElm.Run安装失败();
                    Page.Error("您的系统版本过低，该软件需要Win7及以上系统才能安装！");
                    return false;
                }

                return true;
            }


            if (is系统参数符合安装要求() == false)
                return;

            Page.Prompt("正在下载安装文件...");

            var su = new SuData(Page)
            {
                请求完成时自动关闭 = true
            };

            // OnSuccess and OnFail below receive the server's reply; only the OSS方式 type leads to
            // a download, and a refusal or any other type is reported as an install failure.
            su.Query获取资源下载方式(100000000, OnSuccess, e => OnFail(e));

            void OnSuccess(SuData.Pk获取资源下载方式 rv)
            {
                if (rv.Type == "拒绝访问")
                {
                    productElm.Run安装失败();
                    Page.Error("无法下载安装文件，服务器拒绝...");
                }
                else if (rv.Type == "OSS方式")
                {
                    HttpDownload(rv);
                }
                else
                {
                    productElm.Run安装失败();
                    Page.Error("无法下载安装文件，不支持的下载方式...");
                }
            }

            void OnFail(string err)
            {
                productElm.Run安装失败();
                Page.Error(err);
            }

            void HttpDownload(SuData.Pk获取资源下载方式 rv)
            {
                string endpoint = Crypto2.DecryptFromBase64("OSS_KEY_PLACEHOLDER", rv.Endpoint);
                string accessKeyId = Crypto2.DecryptFromBase64("OSS_KEY_PLACEHOLDER", rv.AccessId);
                string accessKeySecret = Crypto2.DecryptFromBase64("OSS_KEY_PLACEHOLDER", rv.AccessKey);
                string token = Crypto2.DecryptFromBase64("OSS_KEY_PLACEHOLDER", rv.Token);
                string bucketName = "res-gs";
                string key = "Download/" + ProductKey + "Setup.exe";


                OssClient ossClient = new OssClient(endpoint, accessKeyId, accessKeySecret, token);
                Mts.RunWorker(() =>
                {

                    try
                    {
                        // The object's length fixes the part count, and its CRC64 and MD5 go into
                        // the local file name; the download is skipped when a file of that name
                        // already has the same length.
                        ObjectMetadata metadata = ossClient.GetObjectMetadata(bucketName, key);
                        long fileLength = metadata.ContentLength;
                        string localFilePath = (string)Res8.MakeRID(Res8.Type.Txt文本, ProductKey + metadata.Crc64 + metadata.ContentMd5);

                        // 建立或打开本地文件
                        localFilePath = Path.Combine(Path.GetTempPath(), ProductKey + "_" + localFilePath + ".exe");
                        FileInfo fileInfo = new FileInfo(localFilePath);
                        if (fileInfo.Exists == false || fileInfo.Length != fileLength)
                        {
                            using (var fs = new FileStream(localFilePath, FileMode.OpenOrCreate))
                            {
                                var bufferedStream = new BufferedStream(fs);
                                long len = fs.Length;
                                this.已下载文件大小 = 0;
                                // The resume point is the last whole 10485760-byte part on disk.
                                // Example: a 25,000,000-byte object with 15,000,000 bytes local
                                // gives hasTime 1 and totalTime 3. Parts 1 and 2 are fetched,
                                // 需下载文件大小 is 25,000,000 - 10,485,760 = 14,514,240, and the partial
                                // second part is fetched again.
                                this.需下载文件大小 = (int)(fileLength - len / 10485760 * 10485760);
                                int totalTime = GetPartCount(fileLength, 10485760);
                                int hasTime = (int)(len / 10485760);
                                if (hasTime != totalTime)
                                {
                                    for (int i = hasTime; i < totalTime; i++)
                                    {
                                        // Cancellation is only seen between parts, so a part
                                        // already started finishes before the loop stops.
                                        if (this.Is取消安装)
                                        {
                                            break;
                                        }
                                        long startPos = 10485760 * i;
                                        // Ranges are inclusive: for the last part of that example,
                                        // start is 20,971,520 and the remaining 4,028,480 bytes
                                        // give an end of 24,999,999.
                                        long endPos = 10485760 * i + ((10485760 < (fileLength - startPos)) ? 10485760 : fileLength - startPos) - 1L;
                                        DownLoadPart(bufferedStream, startPos, endPos, localFilePath, key);
                                    }
                                    bufferedStream.Flush();
                                }
                            }
                        }
                        if (this.Is取消安装)
                        {
                            Mts.Invoke(this.取消成功Callback);
                        }
                        else
                        {
                            // The setup is started only when no process with the file's name
                            // (without extension) is running; success is reported either way.
                            Process[] arrayProcess = Process.GetProcessesByName(fileInfo.NameWithoutExtension());
                            if (arrayProcess?.Length == 0)
                                Process.Start(localFilePath);
                            Mts.Invoke(callbackIfSuccess);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in the metadata request, the download or the start ends here
                        // and is reported on productElm and Page.
                        Mts.Invoke(() =>
                        {
                            productElm.Run安装失败();
                            Page.Error("下载文件失败！" + ex.Message);
                        });
                    }
                });

                // Requests one byte range, writes it at startPos in the shared buffered stream in
                // 1 MiB reads, and reports the cumulative progress after each read.
                void DownLoadPart(BufferedStream bufferedStream, long startPos, long endPos, string localFilePath, string fileKey)
                {
                    Stream stream = null;
                    try
                    {
                        GetObjectRequest request = new GetObjectRequest(bucketName, fileKey);
                        request.SetRange(startPos, endPos);

                        var ossObject = ossClient.GetObject(request);
                        var bufferBytes = new byte[1024 * 1024];
                        int byteCount = 0;
                        // 从请求返回的输入流中获取文件内容
                        bufferedStream.Seek(startPos, SeekOrigin.Begin);
                        stream = ossObject.Content;
                        while ((byteCount = stream.Read(bufferBytes, 0, bufferBytes.Length)) > 0)
                        {
                            bufferedStream.Write(bufferBytes, 0, byteCount);
                            已下载文件大小 += byteCount;
                            Mts.Invoke(() => productElm.获取安装文件进度(已下载文件大小, 需下载文件大小));
                        }
                    }
                    finally
                    {
                        if (stream != null)
                        {
                            stream.Dispose();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ceiling division: 25,000,000 bytes in 10,485,760-byte parts gives 2 with a remainder, so
        /// 3; a zero length gives 0.
        /// </summary>
        internal static int GetPartCount(long fileLength, long partSize)
        {
            int num = (int)(fileLength / partSize);
            if (fileLength % partSize != 0L)
            {
                num++;
            }
            return num;
        }
    }
}
