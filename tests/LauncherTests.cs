/*
 * Drives the launcher's MainForm directly, reading its private Doc field and setting its private
 * CurrTab property by reflection, to check tab switching, the glow effect on buttons and the
 * failure shown when the network is off. The Net collection keeps these tests from running at the
 * same time as ProductTests, which share the StandIn state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelsaVo;
using BelsaVo.Svg;
using BelsaVo.Svg.Ds;

using Xunit;

namespace Ds.Tests
{
    [Collection("Net")]
    public class LauncherTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so Common8.Install runs before every one.
        /// </summary>
        public LauncherTests() { Common8.Install(); }

        /// <summary>
        /// Reads a private instance field of MainForm by name; a wrong name makes GetField return
        /// null and the call fail.
        /// </summary>
        static T Get<T>(MainForm f, string name)
            => (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
        static PropertyInfo CurrTab => typeof(MainForm).GetProperty("CurrTab", BindingFlags.Instance | BindingFlags.NonPublic);

        [Fact]
        public void TabsReplaceThePageWithItsProductTiles()
        {
            using (var f = new MainForm(new string[0]))
            {
                var doc = Get<JvgDoc>(f, "Doc");
                var layout = (LayoutElm)doc.Root;
                // Setting CurrTab rebuilds the page: 首页 shows the Wn tile, and switching to 围棋
                // empties 首页 and fills 围棋 with its eight tiles in a fixed order.
                CurrTab.SetValue(f, layout.z选项卡_首页);
                Assert.IsType<WnElm>(layout.ById("首页.Wn"));
                Assert.Equal("立即下载", layout.ById<ProductElm>("首页.Wn").功能按钮.Status);

                CurrTab.SetValue(f, layout.z选项卡_围棋);
                Assert.Equal(BelsaVo.Svg.BtnState.Checked, layout.z选项卡_围棋.BtnStatus);
                Assert.Equal(BelsaVo.Svg.BtnState.Normal, layout.z选项卡_首页.BtnStatus);
                Assert.Empty(layout.ById("首页"));
                var tiles = layout.ById("围棋").OfType<ProductElm>().ToList();
                Assert.Equal(new[] { "Wj1", "Wj2", "Wj3", "Wj4", "Wj5", "Wj6", "Wj1A", "Wj1B" }, tiles.Select(t => t.ProductKey));
                Assert.All(tiles, t => Assert.Equal("立即下载", t.功能按钮.Status));

                CurrTab.SetValue(f, layout.z选项卡_中象);
                Assert.Equal(new[] { "Xj1", "Xj2" }, layout.ById("中象").OfType<ProductElm>().Select(t => t.ProductKey));
            }
        }

        [Fact]
        public void AButtonWithTheGlowEffectGetsItsGlowWhenTheMouseEntersIt()
        {
            using (var f = new MainForm(new string[0]))
            {
                var doc = new JvgDoc(f.Page);
                // The SVG holds a single image marked as a button with the 外发光 effect, so the
                // root's first child is that ButtonElm.
                doc.LoadXml2("<svg viewBox='0,0,100,36'><image Type='Button' Effect='外发光' Href='L0000002' Size='100,36'/></svg>");
                var btn = (ButtonElm)doc.Root.First();
                doc.OnMouseEnter(btn);
                Assert.Single(btn.Managements.OfType<ButtonEffect外发光>());
            }
        }

        [Fact]
        public void WithoutNetworkTheMainWindowShowsTheFailureMessage()
        {
            // With StandIn switched off the start checks fail; the loop pumps messages for at most
            // 200 × 20 ms, four seconds, until the info box appears.
            StandIn.Unuse();
            using (var f = new MainForm(new string[0]))
            {
                f.Show();
                var tb = Get<BelsaVo.Wf.DisplayBox>(f, "tb信息");
                for (int i = 0; i < 200 && !tb.Visible; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                Assert.True(tb.Visible);
                Assert.Contains("很抱歉，程序连接网络失败！", tb.Text);
                Assert.Equal(new System.Drawing.Size(720, 500), f.ClientSize);
                ((IDisposable)f.Page.Animator).Dispose(); // its thread would call on the next test's MainForm
            }
        }
    }
}
