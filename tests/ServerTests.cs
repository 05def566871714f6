using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BelsaVo;
using BelsaVo.Net;
using BelsaVo.Svg;
using BelsaVo.Svg.Ds;
using Xunit;

namespace Ds.Tests
{
    /// <summary>
    /// The launcher's start against the stand-in servers: network and update checks, the update decision,
    /// failure replies, and the packets on the wire.
    /// </summary>
    [Collection("Net")]
    public class ServerTests
    {
        public ServerTests() { Common8.Install(); StandIn.Use(); }

        /// <summary>
        /// GetField returns null for a misspelt or renamed field, so a wrong name throws
        /// NullReferenceException here rather than failing an assertion.
        /// </summary>
        static T Get<T>(MainForm f, string name)
            => (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);

        static void Wait(Func<bool> done, int times = 500)
        {
            // Pumps the message loop between polls so that callbacks posted to the form's thread
            // can run. With the default of 500 × 20 ms it gives up after about 10 s without
            // failing; the caller's assertions then report.
            for (int i = 0; i < times && !done(); i++) { Application.DoEvents(); Thread.Sleep(20); }
        }

        /// <summary>The version Ds.exe sends (Application.ProductVersion of the launcher).</summary>
        static string DsVersion => typeof(MainForm).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

        /// <summary>The stand-in's folder of Ds update packages; removed again by the test that fills it.</summary>
        static string DsUpdates => Path.Combine(StandIn.Data, "Update", Def.ProductKey);

        /// <summary>A launcher form, not shown (no start checks): the client's main thread and page.</summary>
        static MainForm Form()
        {
            var f = new MainForm(new string[0]);
            Assert.NotEqual(IntPtr.Zero, f.Handle); // the client calls back on it
            return f;
        }

        static SuData.Pk更新检测 更新检测(MainForm f)
        {
            SuData.Pk更新检测 rv = null;
            string error = null;
            var su = new SuData(f.Page);
            su.Query更新检测(Def.ProductKey, DsVersion, r => rv = r, e => error = e);
            // If neither callback arrives in time, both stay null, and the caller's assertion on
            // the returned reply fails.
            Wait(() => rv != null || error != null);
            // Closed before the assertion so that a failing check does not leave the connection
            // open.
            su.Close();
            Assert.Null(error);
            return rv;
        }

        [Fact]
        public void TheStartPassesTheNetworkAndUpdateChecksAndShowsTheTabs()
        {
            using (var f = new MainForm(new string[0]))
            {
                f.Show();
                var doc = Get<JvgDoc>(f, "Doc");
                var layout = (LayoutElm)doc.Root;
                // The asserts below need the tabs in place, so this waits until the 围棋 tab's click
                // handler is registered.
                Wait(() => doc.ClickedHandler.ContainsKey(layout.z选项卡_围棋));
                Assert.True(BelsaVo.Wf.Gbl.Is外网连接);
                Assert.True(f.Visible);
                Assert.Equal(BtnState.Checked, layout.z选项卡_首页.BtnStatus);
                Assert.IsType<WnElm>(layout.ById("首页.Wn"));
                Wait(() => false, 25); // the check's connection closes: nothing may reach the info box
                Assert.Equal("", Get<BelsaVo.Wf.DisplayBox>(f, "tb信息").Text);
                // the page's animator thread outlives the form; it would post to the next test's form before its handle exists
                ((IDisposable)f.Page.Animator).Dispose();
            }
        }

        [Fact]
        public void TheUpdateCheckOffersOnlyANewerDsPackage()
        {
            // The informational version may carry a "+…" suffix, and only the part before it
            // parses as a Version.
            var v = new Version(DsVersion.Split('+')[0]);
            using (var f = Form())
            {
                Assert.Equal("没有文件", 更新检测(f).Type);
                Directory.CreateDirectory(DsUpdates);
                try
                {
                    // A package named exactly the running version is not newer, so the reply must
                    // stay "没有文件".
                    File.WriteAllBytes(Path.Combine(DsUpdates, v + ".zip"), new byte[] { 0 });
                    Assert.Equal("没有文件", 更新检测(f).Type);

                    // The build is raised by one, e.g. 1.2.3.x becomes 1.2.4.0.
                    var newer = new Version(v.Major, v.Minor, v.Build + 1, 0);
                    File.WriteAllBytes(Path.Combine(DsUpdates, newer + ".zip"), new byte[] { 0 });
                    var rv = 更新检测(f);
                    Assert.NotEqual("没有文件", rv.Type);
                    Assert.Equal(newer.ToString(), rv.Version);
                }
                finally { Directory.Delete(DsUpdates, true); }
            }
        }

        [Fact]
        public void AnUpdatePackageLargerThanTheReceiveBufferComesBackWholeAndUnzipsToTheNewExe()
        {
            // Twenty buffer lengths, so the reply can only arrive over many reads. Random bytes
            // barely compress, and the fixed seed makes every run send the same content.
            var exe = new byte[20 * SocketBase.BufferLength];
            new Random(4).NextBytes(exe);
            Directory.CreateDirectory(DsUpdates);
            try
            {
                using (var zip = ZipFile.Open(Path.Combine(DsUpdates, "99.0.0.0.zip"), ZipArchiveMode.Create))
                using (var s = zip.CreateEntry("Ds.exe").Open())
                    s.Write(exe, 0, exe.Length);
                using (var f = Form())
                {
                    // the request's header travels encrypted: its command is not in the bytes on the wire
                    var q = PkElm.Load<TransferElm>("q获取更新包");
                    var wire = new TransferPacket(q).ToBuffer();
                    Assert.DoesNotContain("q获取更新包", Encoding.UTF8.GetString(wire));
                    Assert.Equal("q获取更新包", TransferPacket.FromBuffer(ref wire).Root.Cmd);

                    SuData.Pk获取更新包 rv = null;
                    string error = null;
                    var su = new SuData(f.Page) { 请求完成时自动关闭 = true };
                    su.Query获取更新包(Def.ProductKey, DsVersion, r => rv = r, e => error = e);
                    Wait(() => rv != null || error != null);
                    Assert.Null(error);
                    Assert.Equal("99.0.0.0", rv.Version);
                    Assert.Equal(exe, BelsaVo.Gbl.UnZip(rv.PacketData));
                }
            }
            finally { Directory.Delete(DsUpdates, true); }
        }

        [Fact]
        public void AReadEndingTwoBytesIntoTheNextPacketYieldsTheFirstPacketAndKeepsTheStartOfTheNext()
        {
            var a = new TransferPacket(PkElm.Load<TransferElm>("q获取更新包")).ToBuffer();
            var b = new TransferPacket(PkElm.Load<TransferElm>("q更新检测")).ToBuffer();
            // Packet a followed by only the first two bytes of b.
            var wire = a.Concat(b.Take(2)).ToArray();
            // FromBuffer takes a by ref and leaves the two unread bytes of b in wire.
            Assert.Equal("q获取更新包", TransferPacket.FromBuffer(ref wire).Root.Cmd);
            wire = wire.Concat(b.Skip(2)).ToArray();
            Assert.Equal("q更新检测", TransferPacket.FromBuffer(ref wire).Root.Cmd);
            // Once nothing is left over, FromBuffer sets the buffer to null.
            Assert.Null(wire);
        }

        [Fact]
        public void AServerFailureReplyReachesPageError()
        {
            // "Ds.exe Upgrade Xj2": Xj2 has no update package, so q获取更新包 is answered q获取更新包失败 with its Error;
            // the upgrade form's page reports it (Page.Error), and passes it on to the launcher's page, its MessageUI
            using (var f = new MainForm(new[] { "Upgrade", "Xj2" }))
            {
                string error = null;
                f.Page.ErrorOccur += e => error = e;
                f.Show();
                Wait(() => error != null);
                // Single fails unless exactly one upgrade form is open; the using closes it
                // afterwards.
                using (Application.OpenForms.OfType<UpgradeForm>().Single())
                {
                    Assert.Equal("获取更新包失败，没有更新包", error);
                    Assert.Contains("[E]获取更新包失败，没有更新包", Get<BelsaVo.Wf.DisplayBox>(f, "tb信息").Text);
                }
            }
        }
    }
}
