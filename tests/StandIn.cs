using System;
using System.IO;
using System.Reflection;
using System.Threading;
using BelsaVo.Net;
using Xunit;

namespace Ds.Tests
{
    /// <summary>
    /// Tests that start MainForm or talk to the servers run one after another.
    /// </summary>
    [CollectionDefinition("Net", DisableParallelization = true)]
    public class NetCollection { }

    /// <summary>
    /// The stand-in of the product's servers (stubs/DsServer), started once in this process on 127.0.0.1 with its own
    /// copy of stubs/DsServer/data (Data), which tests may add files to; Use() points the client at it.
    /// </summary>
    static class StandIn
    {
        public static string Data { get; private set; }
        static readonly string DefaultHost = SocketBase.DzMainUrl;

        public static void Use()
        {
            lock (typeof(StandIn))
            {
                if (Data == null)
                {
                    // The process id in the folder name keeps test processes running at the same
                    // time from sharing data.
                    Data = Path.Combine(Path.GetTempPath(), "DsServerData." + System.Diagnostics.Process.GetCurrentProcess().Id);
                    Copy(Path.Combine(Dir, "../../../../stubs/DsServer/data"), Data);
                    var main = Assembly.LoadFrom(Path.Combine(Dir, "DsServer.exe")).EntryPoint;
                    // A background thread, so the server's loop does not keep the test process
                    // alive.
                    new Thread(() => main.Invoke(null, new object[] { new[] { Data } })) { IsBackground = true }.Start();
                    // Polls port 64432 for up to 100 × 50 ms = 5 s, and goes on without error if
                    // it never answers.
                    for (int i = 0; i < 100 && !Listening(); i++) Thread.Sleep(50);
                }
                // Set on every call, since Unuse may have restored the default host in between.
                SocketBase.DzMainUrl = System.Net.IPAddress.Loopback.ToString();
            }
        }

        /// <summary>The code's own host names again (no server reachable here).</summary>
        public static void Unuse() => SocketBase.DzMainUrl = DefaultHost;

        static string Dir => Path.GetDirectoryName(typeof(StandIn).Assembly.Location);

        static bool Listening()
        {
            // A connection that succeeds means the port is listening, and it is closed again at
            // once.
            try { using (new System.Net.Sockets.TcpClient(System.Net.IPAddress.Loopback.ToString(), 64432)) return true; }
            catch (System.Net.Sockets.SocketException) { return false; }
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
            foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }
}
