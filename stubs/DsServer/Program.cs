// A stand-in for the product's own servers (not the real ones), on this machine only: it answers the Ds launcher's Su
// (data/update, port 64432) and Sr (licence/payment, port 64435) requests from a data folder, with the client's own
// framing and Crypto2 (BelsaVo.Net.TransferPacket), and serves the OSS bucket folder data/oss over HTTP (OssHttp.cs).
//   DsServer [data folder] [--oss-port N]           serve; the data folder defaults to stubs/DsServer/data
//   DsServer --set-client-config <Ds.exe.config>    point the launcher at this server (appSettings DzMainUrl), then exit
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using BelsaVo;
using BelsaVo.Net;

namespace DsServer
{
    static class Program
    {
        public const int SuPort = 64432, SrPort = 64435;
        /// <summary>Every service listens on the loopback address only.</summary>
        public static readonly IPAddress Host = IPAddress.Loopback;

        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--set-client-config") { SetClientConfig(args[1]); return 0; }
            int ossPort = 64480;
            string data = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--oss-port" && i + 1 < args.Length) ossPort = int.Parse(args[++i]);
                else if (args[i].StartsWith("-")) { Console.Error.WriteLine("usage: DsServer [data folder] [--oss-port N] | --set-client-config <Ds.exe.config>"); return 2; }
                else data = args[i];
            }
            data = Path.GetFullPath(data ?? new[] { "stubs/DsServer/data", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../data") }
                .FirstOrDefault(Directory.Exists) ?? "stubs/DsServer/data");
            if (!Directory.Exists(data)) { Console.Error.WriteLine("no data folder: " + data); return 2; }

            var su = new Su(data, ossPort);
            Listen(SuPort, "Su", su.Handle);
            Listen(SrPort, "Sr", Sr.Handle);
            OssHttp.Start(Path.Combine(data, "oss"), ossPort);
            Console.WriteLine($"DsServer (stand-in): Su {Host}:{SuPort}, Sr {Host}:{SrPort}, OSS http://{Host}:{ossPort}/, data {data}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Writes appSettings DzMainUrl = this server's host into the launcher's .config (SocketBase.Host reads it).</summary>
        static void SetClientConfig(string path)
        {
            var doc = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("configuration"));
            var app = doc.Root.Element("appSettings");
            if (app == null) doc.Root.Add(app = new XElement("appSettings"));
            app.Elements("add").Where(e => (string)e.Attribute("key") == "DzMainUrl").Remove();
            app.Add(new XElement("add", new XAttribute("key", "DzMainUrl"), new XAttribute("value", Host.ToString())));
            doc.Save(path);
            Console.WriteLine($"{path}: DzMainUrl = {Host}");
        }

        static void Listen(int port, string name, Func<TransferElm, IPAddress, TransferElm> handle)
        {
            var listener = new TcpListener(Host, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, name, handle)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>One connection: frames in (TransferPacket.FromBuffer), one reply per query out; system packets get none.</summary>
        static void Serve(TcpClient client, string name, Func<TransferElm, IPAddress, TransferElm> handle)
        {
            var local = ((IPEndPoint)client.Client.LocalEndPoint).Address;
            var who = name + " " + client.Client.RemoteEndPoint;
            using (client)
            using (var stream = client.GetStream())
            {
                byte[] pending = null, chunk = new byte[65536];
                try
                {
                    int n;
                    while ((n = stream.Read(chunk, 0, chunk.Length)) > 0)
                    {
                        int old = pending?.Length ?? 0;
                        Array.Resize(ref pending, old + n);
                        Array.Copy(chunk, 0, pending, old, n);
                        while (pending != null && pending.Length >= 8)
                        {
                            var tp = TransferPacket.FromBuffer(ref pending);
                            if (tp.Is数据长度不足 || tp.Is正在下载资源) break; // wait for the rest of the frame
                            if (tp.Is系统包)
                            {
                                Console.WriteLine($"{who} <- {tp}");
                                if (tp.Is退出) return;
                                continue; // c登录请求, 测试连接, c错误反馈: no reply
                            }
                            var q = tp.Root;
                            TransferElm reply;
                            try { reply = handle(q, local); }
                            catch (Exception e) { reply = Fail(q, e.Message); }
                            Console.WriteLine($"{who} <- {q.Cmd}{Attrs(q)}  -> {(reply == null ? "(none)" : reply.Cmd + Attrs(reply))}");
                            if (reply == null) continue;
                            var bytes = new TransferPacket(reply).ToBuffer();
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
                catch (Exception e) { Console.WriteLine($"{who}: {e.Message}, connection closed"); }
            }
        }

        static string Attrs(TransferElm e)
        {
            var x = XElement.Parse(e.OuterXml);
            return " " + string.Join(" ", x.Attributes().Where(a => a.Name != "Cmd")
                .Select(a => a.Name + "=" + (a.Value.Length > 40 ? a.Value.Substring(0, 40) + "…" : a.Value)));
        }

        /// <summary>A reply to q: root named as the request (+ suffix) with Cmd on it (ClientSocket checks both); attrs are name/value pairs.</summary>
        public static TransferElm Reply(TransferElm q, string suffix = "", params string[] attrs) => Reply(q, suffix, null, attrs);

        public static TransferElm Reply(TransferElm q, string suffix, XElement child, params string[] attrs)
        {
            var x = new XElement(q.NodeName + suffix, new XAttribute("Cmd", q.Cmd + suffix), child);
            for (int i = 0; i + 1 < attrs.Length; i += 2)
                if (attrs[i + 1] != null) x.SetAttributeValue(attrs[i], attrs[i + 1]);
            return PkElm.Load<TransferElm>(x.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>A failure reply: Cmd ends with 失败 (TransferElm.Is失败) and Error says why.</summary>
        public static TransferElm Fail(TransferElm q, string error) => Reply(q, "失败", "Error", error);
    }

    /// <summary>Sr: the licence and payment server's stand-in refuses every query (prepay orders, activations, accounts) and pushes nothing.</summary>
    static class Sr
    {
        public static TransferElm Handle(TransferElm q, IPAddress local)
            => "mnopq".IndexOf(q.Cmd[0]) >= 0 ? Program.Fail(q, "本地替身服务器不受理在线支付与激活") : null;
    }
}
