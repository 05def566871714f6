using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelsaVo;
using BelsaVo.Svg;
using BelsaVo.Svg.Ds;
using Xunit;

namespace Ds.Tests
{
    /// <summary>
    /// A trial Wj1 (installed, no Authentication codes in its Config.xml): the activation page and the activation-code
    /// form, against the server stand-in, which refuses every prepay order and activation.
    /// </summary>
    [Collection("Net")]
    public class ActivationTests : IDisposable
    {
        readonly ProductHelper wj1 = ProductHelper.Factory("Wj1");
        /// <summary>
        /// A fresh name per test instance means a mark left by one test cannot be taken for a run
        /// in another.
        /// </summary>
        readonly string ran = Path.Combine(Path.GetTempPath(), "Wj1.ran." + Guid.NewGuid().ToString("N"));
        readonly string config;
        MainForm f;

        /// <summary>Puts a stand-in Wj1.exe (a script that leaves a mark when run) where ProductHelper looks.</summary>
        public ActivationTests()
        {
            Common8.Install();
            config = Path.Combine(BelsaVo.Wf.Ad.CompanyPath, wj1.ProductName, "Config.xml");
            Directory.CreateDirectory(wj1.默认安装路径);
            // The fake Wj1.exe is a shell script, so these tests need /bin/sh and chmod. If it
            // runs, it creates the file at `ran`.
            File.WriteAllText(wj1.ExeFile, "#!/bin/sh\ntouch '" + ran + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + wj1.ExeFile + "\"").WaitForExit();
            // Without Config.xml, an installed Wj1 counts as a trial (see the theory below).
            File.Delete(config);
        }

        /// <summary>Removes Wj1 again (the tests' own Ad.CompanyPath, not the user's).</summary>
        public void Dispose()
        {
            if (Directory.Exists(wj1.默认安装路径)) Directory.Delete(wj1.默认安装路径, true);
            File.Delete(ran);
            if (f == null) return;
            ((IDisposable)f.Page.Animator).Dispose(); // its thread would call on the next test's MainForm
            f.Dispose();
        }

        static void Wait(Func<bool> done)
        {
            // This polls for up to 500 × 20 ms ≈ 10 s and pumps messages so UI callbacks can run.
            // A timeout returns quietly, so the assert that follows reports the failure.
            for (int i = 0; i < 500 && !done(); i++) { Application.DoEvents(); Thread.Sleep(20); }
        }

        /// <summary>Starts the launcher, clicks the 围棋 tab and Wj1's 运行软件: the activation page opens.</summary>
        ActivateElm OpenActivation(out JvgDoc docOut)
        {
            StandIn.Use();
            f = new MainForm(new string[0]);
            // The update check at start keeps its connection in a static, as there is one start per process.
            typeof(BelsaVo.Svg.Ds.SuData).GetField("So", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            f.Show();
            var doc = docOut = (JvgDoc)typeof(MainForm).GetField("Doc", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
            var layout = (LayoutElm)doc.Root;
            Wait(() => doc.ClickedHandler.ContainsKey(layout.z选项卡_围棋)); // after the update check
            doc.OnClick(layout.z选项卡_围棋);
            var tile = layout.ById<ProductElm>("围棋.Wj1");
            Assert.Equal("运行软件", tile.功能按钮.Status);
            doc.OnClick(tile.运行软件);
            return layout.ById<ActivateElm>("激活");
        }

        [Fact]
        public void RunningTheTrialOpensTheActivationPageWhichShowsTheRefusedOrder()
        {
            var page = OpenActivation(out var doc);
            Assert.Equal("T", page.Attr("IsDialog"));
            Assert.Equal("提示", page.ById<StateElm>("操作状态").Status);

            doc.OnClick(page.ById("操作状态.提示.立即激活"));
            Assert.Equal("激活", page.ById<StateElm>("操作状态").Status);
            Assert.Equal("PWj1", page.ById<StateElm>("操作状态.激活.产品").Status);
            Wait(() => page.微信.ById<StateElm>("状态").Status == "获取失败");
            Assert.Equal("获取失败", page.微信.ById<StateElm>("状态").Status);
            Assert.Equal("获取失败", page.支付宝.ById<StateElm>("状态").Status);

            doc.OnClick(page.ById("操作状态.激活.关闭"));
            Assert.Equal("F", page.Attr("IsDialog"));
            // Closing the page removes its content as well as clearing IsDialog.
            Assert.Empty(page);
            // This gives a launch, if one was started, time to leave its mark before the check.
            Thread.Sleep(600);
            Assert.False(File.Exists(ran), "Wj1 ran");
        }

        [Fact]
        public void TheCodeFormRefusesAWrongFormAndShowsTheServersRefusal()
        {
            string wrongForm = null, refusal = null;
            var page = OpenActivation(out var doc);
            doc.OnClick(page.ById("操作状态.提示.立即激活"));
            // The form is modal: it is filled in from a timer of its own message loop.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<ActivateForm>().SingleOrDefault();
                if (form == null) return;
                timer.Stop();
                var code = form.Controls["tb激活码"];
                var tip = form.Controls["lb提示"];
                // Five digits fail the local format check, so the tip is already set when
                // PerformClick returns.
                code.Text = "12345";
                ((Button)form.AcceptButton).PerformClick();
                wrongForm = tip.Text;
                code.Text = "123456789012";
                ((Button)form.AcceptButton).PerformClick();
                Wait(() => tip.Text.Contains("失败"));
                refusal = tip.Text;
                ((Button)form.CancelButton).PerformClick();
            };
            timer.Start();
            // This blocks until the Cancel click in the tick closes the modal form.
            doc.OnClick(page.ById("操作状态.激活.激活卡"));
            timer.Dispose();

            Assert.Equal("激活码格式不正确，应为12位数字！", wrongForm);
            Assert.StartsWith("激活产品失败，", refusal);
            Assert.Equal("激活", page.ById<StateElm>("操作状态").Status);
            Assert.True(wj1.Is试用版);
            Thread.Sleep(600);
            Assert.False(File.Exists(ran), "Wj1 ran");
        }

        [Fact]
        public void ThePageClosesWhileTheOrderIsPending()
        {
            var page = OpenActivation(out var doc);
            doc.OnClick(page.ById("操作状态.提示.立即激活"));
            doc.OnClick(page.ById("操作状态.激活.关闭"));
            Assert.Equal("F", page.Attr("IsDialog"));
            Assert.Empty(page);
        }

        [Theory]
        [InlineData(true, null, true)]
        [InlineData(true, "<Config/>", true)]
        [InlineData(true, "<Config><Authentication ProductCode=\"1\"/></Config>", true)]
        [InlineData(true, "<Config><Authentication ProductCode=\"1\" RegistedCode=\"2\"/></Config>", false)]
        [InlineData(true, "<Config><Authentication", true)]
        [InlineData(false, "<Config><Authentication ProductCode=\"1\" RegistedCode=\"2\"/></Config>", true)]
        public void TrialUnlessInstalledWithBothCodesInConfig(bool installed, string content, bool trial)
        {
            // Without the exe, Wj1 is a trial even with both codes in Config.xml.
            if (!installed) File.Delete(wj1.ExeFile);
            if (content != null) File.WriteAllText(config, content);
            Assert.Equal(trial, wj1.Is试用版);
        }

        [Theory]
        [InlineData("123456789012", true)]
        [InlineData("12345", false)]
        [InlineData("1234567890123", false)]
        [InlineData("12345678901a", false)]
        [InlineData("１２３４５６７８９０１２", false)]
        [InlineData(null, false)]
        public void AnActivationCodeIsTwelveDigits(string code, bool ok)
        {
            Assert.Equal(ok, AuthenService.VerifyInputingActiveCode12(code));
        }
    }
}
