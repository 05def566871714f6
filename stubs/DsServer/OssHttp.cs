// OSS, the stand-in for the product's Aliyun OSS bucket: serves data/oss/<bucket>/<key> over HTTP on this machine, path style
// as the OssClient (stubs/Aliyun.OSS) asks for an IP endpoint: GET (whole or "Range: bytes=a-b" → 206) and HEAD; signatures unchecked.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace DsServer
{
    static class OssHttp
    {
        public static void Start(string root, int port)
        {
            root = Path.GetFullPath(root);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://{Program.Host}:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var ctx = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx, root));
                }
            }) { IsBackground = true }.Start();
        }

        static void Handle(HttpListenerContext ctx, string root)
        {
            var req = ctx.Request;
            var resp = ctx.Response;
            try
            {
                var file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/')));
                bool head = req.HttpMethod == "HEAD";
                // A missing object gets a bare 404 with no body, whereas OSS answers with an XML
                // error body naming NoSuchKey.
                if (!head && req.HttpMethod != "GET") resp.StatusCode = 405;
                else if (!file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file)) resp.StatusCode = 404;
                else
                {
                    var bytes = File.ReadAllBytes(file);
                    long start = 0, end = bytes.Length - 1;
                    var range = req.Headers["Range"];
                    if (range != null && range.StartsWith("bytes="))
                    {
                        var ab = range.Substring(6).Split('-');
                        start = ab[0] == "" ? Math.Max(0, bytes.Length - long.Parse(ab[1])) : long.Parse(ab[0]);
                        if (ab[0] != "" && ab[1] != "") end = Math.Min(end, long.Parse(ab[1]));
                        if (start > end) { resp.StatusCode = 416; resp.Close(); Log(req, 416); return; }
                        resp.StatusCode = 206;
                        resp.Headers["Content-Range"] = $"bytes {start}-{end}/{bytes.Length}";
                    }
                    // Only Content-MD5 is set here, whereas OSS also sends ETag and
                    // x-oss-hash-crc64ecma, so a client's ETag and Crc64 stay null against this
                    // server.
                    using (var md5 = MD5.Create()) resp.Headers["Content-MD5"] = Convert.ToBase64String(md5.ComputeHash(bytes));
                    resp.ContentType = "application/octet-stream";
                    resp.ContentLength64 = end - start + 1;
                    if (!head) resp.OutputStream.Write(bytes, (int)start, (int)(end - start + 1));
                }
                Log(req, resp.StatusCode);
                resp.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine($"OSS {req.HttpMethod} {req.Url.AbsolutePath}: {e.Message}");
                try { resp.Abort(); } catch { }
            }
        }

        static void Log(HttpListenerRequest req, int status)
            => Console.WriteLine($"OSS {req.RemoteEndPoint} <- {req.HttpMethod} {req.Url.AbsolutePath}{(req.Headers["Range"] is string r ? " " + r : "")}  -> {status}");
    }
}
