// Su, the stand-in for the product's data/update server (port 64432): every answer comes from the data folder and the request.
//   Update/<ProductKey>/<version>.zip (+ <version>.txt notes)  q更新检测, q更新检测V2, q获取更新包
//   Setup/<ProductKey>.zip                                     q获取安装文件, q获取安装文件大小
//   Common8/<rid>.<ext>                                        q获取资源8, q获取资源Ht, q获取资源列表Ht
//   cards.txt ("card=ProductKey" lines)                        q获取卡号或密码对应产品
//   oss/ (present: OSS方式 with this server's HTTP endpoint)   q获取资源下载方式
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using BelsaVo;
using BelsaVo.Net;

namespace DsServer
{
    class Su
    {
        /// <summary>The key the built client decrypts the OSS endpoint and credentials with (SuData_Yj.cs, ProductHelper_Yj.cs).</summary>
        const string OssKey = "OSS_KEY_PLACEHOLDER";
        readonly string Data;
        readonly int OssPort;
        /// <summary>Credentials of this run's OSS stand-in (OssHttp does not check them).</summary>
        readonly string OssId = Guid.NewGuid().ToString("N"), OssSecret = Guid.NewGuid().ToString("N"), OssToken = Guid.NewGuid().ToString("N");

        public Su(string data, int ossPort) { Data = data; OssPort = ossPort; }

        public TransferElm Handle(TransferElm q, IPAddress local)
        {
            switch (q.Cmd)
            {
                case "q更新检测":
                case "q更新检测V2":
                    {
                        var p = NewerPackage(q);
                        if (p == null) return Program.Reply(q, "", "Type", "没有文件");
                        var notes = Path.ChangeExtension(p.FullName, ".txt");
                        return Program.Reply(q, "", "Type", "有新版本", "Version", VersionOf(p).ToString(), "类型", "全量更新",
                            "iPacketSize", p.Length.ToString(), "Notes", File.Exists(notes) ? File.ReadAllText(notes) : null);
                    }
                case "q获取更新包":
                    {
                        var p = NewerPackage(q);
                        if (p == null) return Program.Fail(q, "没有更新包");
                        var r = Program.Reply(q, "", "Version", VersionOf(p).ToString(), "FileName", p.Name, "类型", "全量更新");
                        r.SetBinary("aPacketData", File.ReadAllBytes(p.FullName));
                        return r;
                    }
                case "q获取安装文件":
                case "q获取安装文件大小":
                    {
                        var file = Path.Combine(Data, "Setup", SafeName(q.Attr("ProductKey")) + ".zip");
                        if (!File.Exists(file)) return Program.Reply(q, "", "Type", "没有找到安装文件");
                        if (q.Cmd == "q获取安装文件大小") return Program.Reply(q, "", "PacketSize", new FileInfo(file).Length.ToString());
                        var r = Program.Reply(q);
                        r.SetBinary("aPacketData", File.ReadAllBytes(file));
                        return r;
                    }
                case "q获取资源下载方式":
                    if (!Directory.Exists(Path.Combine(Data, "oss")))
                        return Program.Reply(q, "", "Type", "Socket方式", "下载方式", local.ToString()); // resources over this socket server
                    return Program.Reply(q, "", "Type", "OSS方式",
                        "Endpoint", Crypto2.EncryptToBase64(OssKey, $"http://{local}:{OssPort}"),
                        "AccessId", Crypto2.EncryptToBase64(OssKey, OssId),
                        "AccessKey", Crypto2.EncryptToBase64(OssKey, OssSecret),
                        "Token", Crypto2.EncryptToBase64(OssKey, OssToken));
                case "q获取资源8":
                case "q获取资源Ht":
                    {
                        string rid = q.Attr("ResKey"), file = ResFile(rid);
                        if (file == null) return Program.Fail(q, "没有找到资源" + rid);
                        var r = Program.Reply(q, "", "Rid", rid, "Rk", rid);
                        bool ht = q.Cmd == "q获取资源Ht";
                        if (Is文本(rid, ht)) r.SetAttr("r文本内容", "." + File.ReadAllText(file)); // read as ResKey: the text is its Name
                        else r.SetBinary("a字节内容", ResBytes(rid, file, ht));
                        return r;
                    }
                case "q获取资源列表Ht":
                    {
                        var rids = (q.Attr("资源list") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        var missing = rids.FirstOrDefault(rid => ResFile(rid) == null);
                        if (missing != null) return Program.Fail(q, "没有找到资源" + missing);
                        var list = new XElement("l列表", rids.Select(rid => new XElement("资源", new XAttribute("Rid", rid),
                            new XAttribute("Byte数", new FileInfo(ResFile(rid)).Length),
                            Is文本(rid, true) ? new XAttribute("文本", File.ReadAllText(ResFile(rid))) : null)));
                        var r = Program.Reply(q, "", list);
                        foreach (var rid in rids.Where(rid => !Is文本(rid, true)))
                            r.SetBinary(rid, ResBytes(rid, ResFile(rid), true));
                        return r;
                    }
                case "q获取卡号或密码对应产品":
                    {
                        var card = (q.Attr("卡号或密码") ?? "").Trim();
                        var file = Path.Combine(Data, "cards.txt");
                        var key = (File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                            .Where(l => !l.TrimStart().StartsWith("#") && l.Contains("="))
                            .Select(l => l.Split(new[] { '=' }, 2))
                            .Where(kv => card.Length > 0 && kv[0].Trim() == card).Select(kv => kv[1].Trim()).FirstOrDefault();
                        return key == null ? Program.Fail(q, "卡号或密码不存在") : Program.Reply(q, "", "产品键", key);
                    }
                default:
                    return "mnopq".IndexOf(q.Cmd[0]) >= 0 ? Program.Fail(q, "本地替身服务器不受理此请求") : null;
            }
        }

        /// <summary>The newest Update/&lt;ProductKey&gt;/&lt;version&gt;.zip whose version is above the request's ProductVersion.</summary>
        FileInfo NewerPackage(TransferElm q)
        {
            var dir = new DirectoryInfo(Path.Combine(Data, "Update", SafeName(q.Attr("ProductKey"))));
            var current = ParseVersion(q.Attr("ProductVersion")) ?? new Version(0, 0, 0, 0);
            return !dir.Exists ? null : dir.GetFiles("*.zip").Where(f => VersionOf(f) > current).OrderBy(VersionOf).LastOrDefault();
        }

        static Version VersionOf(FileInfo f) => ParseVersion(Path.GetFileNameWithoutExtension(f.Name)) ?? new Version(0, 0, 0, 0);

        /// <summary>"4.7.0.0" or "4.7.1" → a 4-part version (missing parts 0); null if not a version.</summary>
        static Version ParseVersion(string s)
        {
            if (s == null || !Version.TryParse(s, out var v)) return null;
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }

        static string SafeName(string name)
            => name != null && System.Text.RegularExpressions.Regex.IsMatch(name, @"^[A-Za-z0-9_]+$") ? name : throw new ArgumentException("非法的名称：" + name);

        /// <summary>Common8/&lt;rid&gt;.&lt;any ext&gt;, or null.</summary>
        string ResFile(string rid)
        {
            var dir = Path.Combine(Data, "Common8");
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, SafeName(rid) + ".*").FirstOrDefault();
        }

        /// <summary>Text or bytes as the requesting client class reads them: q获取资源Ht by BelsaVo.Res8, q获取资源8 by BelsaVo.Wj.Res8.</summary>
        static bool Is文本(string rid, bool ht) => ht ? ((BelsaVo.Res8)rid).Is文本 : BelsaVo.Wj.Res8.Is文本(rid);

        /// <summary>The file's bytes; for q获取资源8 the types that Wj.Res8 unzips on saving are sent gzipped.</summary>
        static byte[] ResBytes(string rid, string file, bool ht)
        {
            var bytes = File.ReadAllBytes(file);
            bool packed = bytes.Length > 1 && ((bytes[0] == 'P' && bytes[1] == 'K') || (bytes[0] == 0x1f && bytes[1] == 0x8b));
            if (ht || packed || !BelsaVo.Wj.Res8.Is需要压缩(rid)) return bytes;
            using (var ms = new MemoryStream())
            {
                using (var gz = new GZipStream(ms, CompressionMode.Compress)) gz.Write(bytes, 0, bytes.Length);
                return ms.ToArray();
            }
        }
    }
}
