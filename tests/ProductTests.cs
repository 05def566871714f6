/*
 * Runs the launcher's install, cancel, run, update and card paths end to end, pumping the Forms
 * message loop in polling waits while product helpers talk to StandIn and write files, registry
 * keys and shortcuts. Launcher and Start create the MainForm kept in the field f, Doc and CurrTab
 * reach its private members by reflection, and 用户 answers the modal windows that appear on the
 * way. Clean runs both in the constructor and in Dispose, so leftovers from an aborted run are
 * gone before the next test starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BelsaVo;
using BelsaVo.Svg;
using BelsaVo.Svg.Ds;
using Microsoft.Win32;
using Xunit;

namespace Ds.Tests
{
    /// <summary>
    /// Products from the launcher's tiles, the home page and the command line, against the server stand-in and the
    /// stand-in products (stubs/Products, served from the stand-in's data folder as Setup/*.zip, Update/*, oss/res-gs/*).
    /// Each test starts from Xj2, Yj3 and Wn not installed and removes what it installed.
    /// </summary>
    [Collection("Net")]
    public class ProductTests : IDisposable
    {
        static readonly string[] 资源 = { "K9iYnP3T", "Apa6v40S" }; // the stand-in products' ResConfig.xml
        /// <summary>
        /// Helpers are made once per test instance; Clean uses their install and shortcut paths,
        /// and the tests read Is已安装 and ExeFile from them.
        /// </summary>
        readonly ProductHelper xj2 = ProductHelper.Factory("Xj2"), yj3 = ProductHelper.Factory("Yj3"), wn = ProductHelper.Factory("Wn");
        MainForm f;

        /// <summary>
        /// Clean comes after StandIn.Use so that anything an earlier aborted run left behind is
        /// removed before the test begins.
        /// </summary>
        public ProductTests()
        {
            Common8.Install();
            StandIn.Use();
            Clean();
        }

        public void Dispose()
        {
            // f stays null in tests that never build a window, and then only Clean runs.
            if (f != null)
            {
                var layout = (LayoutElm)Doc.Root; // an install under way is stopped: it would finish into the next test
                // Only the current tab's tiles are searched, and only when CurrTab is a
                // FrameButtonElm; the cancel goes through the same click a user would make.
                if (CurrTab is FrameButtonElm tab)
                    foreach (var tile in layout.ById(tab.Id).OfType<ProductElm>().Where(t => t.Is正在安装)) Click(tile.取消下载);
                (f.Page.Animator as IDisposable)?.Dispose(); // its thread would call on the next test's MainForm
                f.Dispose();
            }
            Clean();
        }

        /// <summary>Ds.exe's own company folder (its Ad.CompanyPath; the test runner's differs): a Yj setup installs there.</summary>
        static readonly string DsCompanyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BelsaVo");

        /// <summary>Ends the stand-in products the test started (their pids are in their logs) and removes the installs.</summary>
        void Clean()
        {
            foreach (var h in new[] { xj2, yj3, wn })
            {
                // Both the helper's default path and the folder under DsCompanyPath are checked,
                // since Yj setups and the Run test install under the latter.
                foreach (var dir in new[] { h.默认安装路径, Path.Combine(DsCompanyPath, h.ProductName) }.Where(Directory.Exists))
                {
                    // Each log line " ran pid=N" names a process that a product started;
                    // GetProcessById throws ArgumentException when that process has already ended,
                    // and that case is ignored.
                    foreach (var log in Directory.GetFiles(dir, "*.log"))
                        foreach (Match m in System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(log), @" ran pid=(\d+)"))
                            try { Process.GetProcessById(int.Parse(m.Groups[1].Value)).Kill(); } catch (ArgumentException) { }
                    Directory.Delete(dir, true);
                }
                File.Delete(h.快捷方式);
            }
            // The false argument keeps DeleteSubKeyTree from throwing when the key is absent.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\BelsaVo\Yj3", false);
            // The conversion to Res8 gives each resource's local path, removed so every install
            // fetches them again.
            foreach (var rid in 资源) File.Delete(((Res8)rid).FullPath);
            // The Upgrade test creates this folder in StandIn's data; removing it keeps later
            // tests from seeing an Xj2 update.
            var update = Path.Combine(StandIn.Data, "Update", "Xj2");
            if (Directory.Exists(update)) Directory.Delete(update, true);
        }

        /// <summary>
        /// Pumps the message loop every 20 ms until done holds or the count runs out; the default
        /// of 1000 is about 20 seconds, and since a timeout does not fail, each caller asserts
        /// afterwards.
        /// </summary>
        static void Wait(Func<bool> done, int times = 1000)
        {
            for (int i = 0; i < times && !done(); i++) { Application.DoEvents(); Thread.Sleep(20); }
        }

        /// <summary>The launcher's main window (not shown: no start checks), on a tab if given.</summary>
        LayoutElm Launcher(Func<LayoutElm, FrameButtonElm> tab = null)
        {
            f = new MainForm(new string[0]);
            // Reading Handle creates the window handle without showing the form.
            Assert.NotEqual(IntPtr.Zero, f.Handle); // the client calls back on it
            var layout = (LayoutElm)Doc.Root;
            if (tab != null) CurrTab = tab(layout);
            return layout;
        }

        JvgDoc Doc => (JvgDoc)typeof(MainForm).GetField("Doc", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
        object CurrTab
        {
            get => typeof(MainForm).GetProperty("CurrTab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
            set => typeof(MainForm).GetProperty("CurrTab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(f, value);
        }

        void Click(JvgElm button) => button.Doc.OnClick(button);

        /// <summary>Puts the stand-in's install file of the product in place, as an install leaves it.</summary>
        static void Installed(ProductHelper h)
        {
            Directory.CreateDirectory(h.默认安装路径);
            // The zip in StandIn's Setup folder unzips to the product's program file, which is
            // written as ExeFile.
            File.WriteAllBytes(h.ExeFile, BelsaVo.Gbl.UnZip(File.ReadAllBytes(Path.Combine(StandIn.Data, "Setup", h.ProductKey + ".zip"))));
        }

        /// <summary>The lines the stand-in product wrote when it ran (its log beside it).</summary>
        static string[] Ran(ProductHelper h, string folder = null)
        {
            // The product runs as a separate process, so this waits up to 500 × 20 ms for its log;
            // a missing log gives no lines, and the caller's Contains then fails.
            var log = Path.Combine(folder ?? h.默认安装路径, h.ProductKey + ".log");
            Wait(() => File.Exists(log), 500);
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        /// <summary>
        /// Answers the modal windows like a user, from a timer of their message loop: a message box with 是 (noted in
        /// 消息框), the card form with the given numbers one after the other (the error it shows is noted in 卡号错误).
        /// </summary>
        sealed class 用户 : IDisposable
        {
            /// <summary>
            /// A Forms timer ticks on the UI thread, also inside the modal loops of message boxes
            /// and dialogs, so it can answer windows that block the test's call.
            /// </summary>
            readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            public int 消息框;
            public readonly List<string> 卡号错误 = new List<string>();

            public 用户(params string[] 卡号)
            {
                var cards = new Queue<string>(卡号);
                // answered counts each message box once, though the timer may see it on several
                // ticks before it closes.
                var answered = new HashSet<Form>();
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                        if (form.GetType().Name == "MessageBoxForm") { if (answered.Add(form)) 消息框++; form.DialogResult = DialogResult.Yes; }
                        else if (form is GetProductForm)
                        {
                            // Tag null means the form has not been submitted yet; after that, each
                            // tick first records the red label's error, then cancels when no
                            // numbers remain or enters the next one, so with two numbers the first
                            // is tried, its error noted, and the second entered.
                            var error = form.Controls.OfType<Label>().Last(l => l.ForeColor == System.Drawing.Color.Red);
                            if (form.Tag != null && error.Text == "") continue; // the server has not answered yet
                            if (form.Tag != null) 卡号错误.Add(error.Text);
                            if (cards.Count == 0) { ((Button)form.CancelButton).PerformClick(); continue; }
                            form.Controls.OfType<TextBox>().Single().Text = cards.Dequeue();
                            form.Tag = "asked";
                            ((Button)form.AcceptButton).PerformClick();
                        }
                };
                timer.Start();
            }

            public void Dispose() => timer.Dispose();
        }

        [Fact]
        public void 立即下载InstallsTheProductWithItsResourcesAndRefusesTabSwitchingMeanwhile()
        {
            // Opening on 中象 makes the Xj2 tile exist before it is clicked.
            var layout = Launcher(l => l.z选项卡_中象);
            var tile = layout.ById<ProductElm>("中象.Xj2");
            Assert.Equal("立即下载", tile.功能按钮.Status);

            Click(tile.立即下载);
            Assert.Equal("取消下载", tile.功能按钮.Status);
            Assert.True(tile.ById("进度条").Visible);
            using (var user = new 用户())
            {
                // Switching tabs during an install raises a message box, which 用户 answers, and the
                // tab does not change.
                CurrTab = layout.z选项卡_首页;
                Assert.Equal(1, user.消息框); // 正在安装软件，无法切换页面！
            }
            Assert.Same(layout.z选项卡_中象, CurrTab);

            // Waits until the tile leaves 取消下载, whether the install succeeds or fails; the next
            // assertion tells which.
            Wait(() => tile.功能按钮.Status != "取消下载");
            Assert.Equal("运行软件", tile.功能按钮.Status);
            Assert.False(tile.ById("进度条").Visible);
            // Percent reads 1 once every step, the shortcut included, is done, even though the bar
            // is hidden.
            Assert.Equal("1", tile.ById("进度条").Attr("Percent"));
            Assert.All(资源, rid => Assert.True(((Res8)rid).IsExist, rid));
            Assert.Contains(xj2.ExeFile, File.ReadAllText(xj2.快捷方式));
            Assert.True(xj2.Is已安装);
        }

        [Fact]
        public void 运行软件RunsTheInstalledProduct()
        {
            Installed(xj2);
            var tile = Launcher(l => l.z选项卡_中象).ById<ProductElm>("中象.Xj2");
            Assert.Equal("运行软件", tile.功能按钮.Status);
            Click(tile.运行软件);
            Assert.Contains(Ran(xj2), l => l.Contains(" Xj2 1.0.0.0 ran "));
        }

        [Fact]
        public void 取消下载StopsTheInstallAndGivesTheTileBackItsState()
        {
            var tile = Launcher(l => l.z选项卡_中象).ById<ProductElm>("中象.Xj2");
            Click(tile.立即下载);
            Click(tile.取消下载);
            Assert.Equal("立即下载", tile.功能按钮.Status);
            Assert.False(tile.ById("进度条").Visible);
            Wait(() => false, 100); // the server's answers to the stopped install come and are dropped
            Assert.False(xj2.Is已安装);
            Assert.Equal("立即下载", tile.功能按钮.Status);

            Click(tile.立即下载); // and a new install goes through
            Wait(() => tile.功能按钮.Status != "取消下载");
            Assert.Equal("运行软件", tile.功能按钮.Status);
        }

        [Fact]
        public void AYjProductIsInstalledByItsSetupProgramFromOss()
        {
            var layout = Launcher(l => l.z选项卡_国象);
            var tile = layout.ById<ProductElm>("国象.Yj3");
            Click(tile.立即下载);
            Wait(() => tile.功能按钮.Status != "取消下载");
            // the setup stand-in, a mono process of its own, writes its log last; Mono caches a registry key in the process
            // that reads it, so the key is not read before the setup has written it
            Wait(() => File.Exists(Path.Combine(DsCompanyPath, yj3.ProductName, "Yj3Setup.log")), 3000);
            Assert.True(yj3.Is已安装);
            Assert.True(File.Exists(Path.Combine(DsCompanyPath, yj3.ProductName, "Yj3.exe")));

            CurrTab = layout.z选项卡_中象; // a new page asks again
            CurrTab = layout.z选项卡_国象;
            Assert.Equal("运行软件", layout.ById<ProductElm>("国象.Yj3").功能按钮.Status);
        }

        [Fact]
        public void TheWnTileShowsANewerVersionOnTheServerAndUpdatesToIt()
        {
            Installed(wn);
            var tile = Launcher(l => l.z选项卡_首页).ById<WnElm>("首页.Wn");
            // The newer server version is found after the window opens, so the test waits for the
            // tile to turn to 更新软件.
            Wait(() => tile.功能按钮.Status == "更新软件");
            Assert.Equal("更新软件", tile.功能按钮.Status);

            Click(tile.ById("功能按钮.更新软件"));
            Wait(() => tile.功能按钮.Status != "取消下载");
            Assert.Equal("运行软件", tile.功能按钮.Status);
            Assert.Equal("1.1.0.0", FileVersionInfo.GetVersionInfo(wn.ExeFile).FileVersion);
        }

        [Fact]
        public void 卡号安装ShowsTheServersErrorForAWrongNumberAndInstallsTheProductOfAGoodOne()
        {
            // Adds a card number mapped to Xj2 to StandIn's cards file; the leading newline keeps
            // it from joining the file's last line.
            File.AppendAllText(Path.Combine(StandIn.Data, "cards.txt"), "\nTEST-XJ2-0001=Xj2\n");
            var layout = Launcher(l => l.z选项卡_首页);
            using (var user = new 用户("NO-SUCH-CARD", "TEST-XJ2-0001"))
            {
                Click(layout.ById("首页.卡号安装"));
                // The wrong number's server error is recorded once, and the good number leads to
                // one install question answered yes.
                Assert.Equal(new[] { "获取卡号或密码对应产品失败，卡号或密码不存在" }, user.卡号错误);
                Assert.Equal(1, user.消息框); // 丹朱中国象棋提高尚未安装，是否立即安装此软件？
            }
            Assert.Same(layout.z选项卡_中象, CurrTab);
            var tile = layout.ById<ProductElm>("中象.Xj2");
            Wait(() => tile.功能按钮.Status != "取消下载");
            Assert.True(xj2.Is已安装);
        }

        /// <summary>The command line's start: the launcher as Application.Run would show it, after its start checks.</summary>
        void Start(params string[] args)
        {
            f = new MainForm(args);
            // The private static So of SuData is cleared before Show runs the start checks with
            // the given arguments.
            typeof(BelsaVo.Svg.Ds.SuData).GetField("So", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            f.Show();
        }

        [Fact]
        public void SetupXShowsTheSetupFormWhichInstallsXAndEndsTheProgram()
        {
            // With Setup Xj2Setup the main window stays hidden, a SetupForm installs Xj2, and the
            // main window is disposed once it ends.
            Start("Setup", "Xj2Setup");
            Wait(() => Application.OpenForms.OfType<SetupForm>().Any(), 500);
            Assert.False(f.Visible);
            Wait(() => f.IsDisposed);
            Assert.True(f.IsDisposed);
            Assert.True(xj2.Is已安装);
            Assert.Empty(Application.OpenForms.OfType<SetupForm>());
        }

        [Fact]
        public void UpgradeXShowsTheUpgradeFormWhichUpdatesAndRunsX()
        {
            Installed(xj2);
            Directory.CreateDirectory(Path.Combine(StandIn.Data, "Update", "Xj2"));
            File.Copy(Path.Combine(StandIn.Data, "Update", "Wn", "1.1.0.0.zip"), Path.Combine(StandIn.Data, "Update", "Xj2", "1.1.0.0.zip"));
            Start("Upgrade", "Xj2");
            Wait(() => f.IsDisposed);
            Assert.True(f.IsDisposed);
            Assert.Equal("1.1.0.0", FileVersionInfo.GetVersionInfo(xj2.ExeFile).FileVersion);
            Assert.Contains(Ran(xj2), l => l.Contains(" Xj2 1.1.0.0 ran "));
        }

        [Fact]
        public void RunXRunsTheInstalledProductAndEndsTheLauncher()
        {
            var folder = Path.Combine(DsCompanyPath, xj2.ProductName); // where Ds.exe looks
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "Xj2.exe"), BelsaVo.Gbl.UnZip(File.ReadAllBytes(Path.Combine(StandIn.Data, "Setup", "Xj2.zip"))));
            Common8.CopyTo(Path.Combine(DsCompanyPath, "Common8")); // its layouts, as start.sh puts them
            // Ds.exe in a folder of its own whose config points the launcher at the stand-in
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DsRun." + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                // The launcher's dll files and Ds.exe are copied beside the config, so the child
                // process loads this build with those settings.
                var bin = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
                foreach (var file in Directory.GetFiles(bin, "*.dll").Concat(new[] { Path.Combine(bin, "Ds.exe") }))
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
                File.WriteAllText(Path.Combine(dir, "Ds.exe.config"), "<configuration><appSettings><add key=\"DzMainUrl\" value=\""
                    + System.Net.IPAddress.Loopback + "\"/></appSettings></configuration>");
                // The current process's main module is the runtime this test runs on, used to
                // start Ds.exe with the arguments Run Xj2.
                var mono = Process.GetCurrentProcess().MainModule.FileName;
                using (var ds = Process.Start(new ProcessStartInfo(mono, $"\"{Path.Combine(dir, "Ds.exe")}\" Run Xj2") { UseShellExecute = false }))
                {
                    // Waits at most 60 seconds; a launcher that has not ended is killed before the
                    // assertion, so it cannot outlive the test.
                    bool ended = ds.WaitForExit(60000);
                    if (!ended) ds.Kill();
                    Assert.True(ended, "the launcher did not end");
                    Assert.Equal(0, ds.ExitCode);
                }
                // The product ran from the folder under DsCompanyPath, so Ran reads its log there
                // instead of at the default install path.
                Assert.Contains(Ran(xj2, folder), l => l.Contains(" Xj2 1.0.0.0 ran "));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void InstalledMeansTheProgramFileOrForYjTheRegisteredFolderWithItsPackageJson()
        {
            // Fresh helpers from Factory answer Is已安装 from the disk at once, before and after the
            // program file is written.
            Assert.False(ProductHelper.Factory("Xj2").Is已安装);
            Installed(xj2);
            Assert.True(ProductHelper.Factory("Xj2").Is已安装); // without a Get状态() first

            var folder = Path.Combine(Path.GetTempPath(), "Yj3." + Guid.NewGuid().ToString("N"));
            // Yj3's folder comes from this key's InstallPath value, and it counts as installed
            // only once resources/app/package.json exists, so Get状态 turns from 立即下载 to 运行软件; Clean
            // removes the key.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\BelsaVo\Yj3\Settings")) key.SetValue("InstallPath", folder);
            Assert.Equal("立即下载", yj3.Get状态());
            Directory.CreateDirectory(Path.Combine(folder, "resources", "app"));
            File.WriteAllText(Path.Combine(folder, "resources", "app", "package.json"), "{}");
            Assert.Equal("运行软件", yj3.Get状态());
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TheTileSplitsItsProgressInstallFileResourcesShortcut()
        {
            var tile = Launcher(l => l.z选项卡_中象).ById<ProductElm>("中象.Xj2");
            // The install is started and cancelled at once so real progress cannot move the bar,
            // and each progress method is then called by hand.
            Click(tile.立即下载);
            Click(tile.取消下载);
            // The install file covers 0 to 0.1, the resources 0.1 to 0.9 and the shortcut 0.9 to
            // 1: resources at 1 of 2 give 0.1 + 0.8 × 1/2 = 0.5, and the shortcut at 1 of 2 gives
            // 0.9 + 0.1 × 1/2 = 0.95.
            string Percent(Action<int, int> step, int done, int all) { step(done, all); return tile.ById("进度条").Attr("Percent"); }
            Assert.Equal("0.1", Percent(tile.获取安装文件进度, 2, 2));
            Assert.Equal("0.5", Percent(tile.获取资源文件进度, 1, 2));
            Assert.Equal("0.9", Percent(tile.获取资源文件进度, 2, 2));
            Assert.Equal("0.95", Percent(tile.创建快捷方式进度, 1, 2));
        }

        /// <summary>A product element that notes what the install tells it.</summary>
        class 记录 : IProductElm
        {
            public string ProductKey { get; set; }
            public BelsaVo.Wf.PageMng Page { get; set; }
            /// <summary>
            /// 步骤 lists each call in order; 资源开始, if set, runs on the first resource progress call
            /// only, because it is cleared after it runs.
            /// </summary>
            public readonly List<string> 步骤 = new List<string>();
            public Action 资源开始;
            public void 获取安装文件进度(int done, int all) => 步骤.Add("安装文件");
            public void 获取资源文件进度(int done, int all) { 步骤.Add("资源"); 资源开始?.Invoke(); 资源开始 = null; }
            public void 创建快捷方式进度(int step, int all) => 步骤.Add("快捷方式");
            public void SetCancel(bool allowCancel) => 步骤.Add("可取消");
            public void Run安装失败() => 步骤.Add("失败");
            public void Run激活() => 步骤.Add("激活");
        }

        [Fact]
        public void CancellingDuringTheResourcesLeavesTheProductUninstalled()
        {
            Launcher();
            // A 记录 element takes the place of a tile on the launcher's page, so the helper reports
            // to it instead of a ProductElm.
            var elm = new 记录 { ProductKey = "Xj2", Page = f.Page };
            var helper = ProductHelper.Factory(elm);
            int cancelled = 0; bool done = false;
            // The cancel is issued from inside the first resource progress report, so the install
            // stops partway through the resources.
            elm.资源开始 = () => helper.取消安装(() => cancelled++);
            helper.开始安装(() => done = true);
            Wait(() => cancelled > 0);
            // A further two seconds of pumping lets any late answer arrive, and that answer must
            // neither call done nor cancel a second time.
            Wait(() => false, 100);
            Assert.Equal(1, cancelled);
            Assert.False(done);
            Assert.False(helper.Is已安装);
            // Progress methods are called repeatedly, so Distinct keeps each step once, in the
            // order of its first call.
            Assert.Equal(new[] { "可取消", "安装文件", "资源" }, elm.步骤.Distinct());
        }

        [Fact]
        public void WithoutAnInstallFileOnTheServerTheInstallFailsWithTheServersWordInTheInfoBox()
        {
            Launcher();
            f.Show(); // the info box shows on a shown window
            var elm = new 记录 { ProductKey = "Dt", Page = f.Page };
            // With Dt's setup zip removed from StandIn's data, the server has no install file for
            // Dt.
            File.Delete(Path.Combine(StandIn.Data, "Setup", "Dt.zip"));
            string error = null;
            // ErrorOccur delivers the specific message to the test, while the info box shows a
            // general error text.
            elm.Page.ErrorOccur += e => error = e;
            var helper = ProductHelper.Factory(elm);
            helper.开始安装(() => elm.步骤.Add("完成"));
            Wait(() => error != null);
            Assert.Equal("没有找到丹朱棋艺教学系统的安装文件！", error);
            // The steps show the install failing before any progress report and never reaching the
            // completion callback.
            Assert.Equal(new[] { "可取消", "失败" }, elm.步骤);
            Assert.False(helper.Is已安装);
            var tb = (BelsaVo.Wf.DisplayBox)typeof(MainForm).GetField("tb信息", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
            Assert.True(tb.Visible);
            Assert.Contains("很抱歉，程序运行时已发生常规性的错误！", tb.Text);
        }
    }
}
