/*
 * Checks the resource chain and shared helpers. ResourceChainTests install the bundled Common8
 * files, then check that a UI key resolves to its Res8 file and that file extensions and Sgf types
 * follow the identifier letter or the content. GblTests cover base-60 digits, decompression and
 * Switch, and PkElmTests cover attribute substitution and list expansion. Tests that need Common8
 * files call Common8.Install first; it copies once per process under a lock.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BelsaVo;
using Xunit;

namespace Ds.Tests
{
    public class ResourceChainTests
    {
        [Fact]
        public void UiKeyOfResConfigResolvesToItsRes8FileInCommon8()
        {
            // Must run first so that Def.ProductKey is set and the bundled files are in
            // Def.Common8Path.
            Common8.Install();
            var data = GblRes2.ResRoot.FindData("UI.Layout");
            Assert.Equal("J0000001", (string)data.Rid);
            Assert.Equal(Path.Combine(Def.Common8Path, "J0000001.jvg"), data.FullPath);
            Assert.StartsWith("<svg viewBox=\"0,0,720,500\">", GblRes2.ReadText("UI.Layout"));
            // An unknown key yields null instead of throwing.
            Assert.Null(GblRes2.ResRoot.FindData("UI.没有"));
        }

        [Theory]
        [InlineData("L0000001", "png")]
        [InlineData("J0000001", "jvg")]
        [InlineData("A0000001", "xml")]
        [InlineData("Z0000001", "zip")]
        public void Res8FileExtensionFollowsTheTypeLetter(string rid, string ext)
            => Assert.Equal(ext, ((Res8)rid).FileExt);

        [Fact]
        public void AnSgfFileIsTypedByItsContent()
        {
            var path = Path.Combine(Path.GetTempPath(), "国象对局.sgf");
            // The type comes from the content through MakeSgfRID, not from the file name.
            File.WriteAllText(path, "(;GM[3];W[e2e4])");
            Assert.Equal(Res8.Type.Sgf国象, Res8.GetTypeFromFileExt(path));
        }
    }

    /// <summary>
    /// 把随程序发行的资源（res/Common8，复制在测试目录的 Common8 下）放进程序的 Common8 文件夹
    /// </summary>
    static class Common8
    {
        static bool installed;
        public static void Install()
        {
            lock (typeof(Common8))
            {
                // Set before the early return, so it is applied on every call, even after
                // installation.
                Def.ProductKey = "Ds";
                if (installed) return;
                CopyTo(Def.Common8Path);
                installed = true;
            }
        }

        /// <summary>Puts the resources into another Common8 folder (a Ds.exe started as its own process reads its own).</summary>
        public static void CopyTo(string common8)
        {
            // The source is a Common8 folder next to the test assembly; files already in the
            // target are overwritten.
            var src = Path.Combine(Path.GetDirectoryName(typeof(Common8).Assembly.Location), "Common8");
            Directory.CreateDirectory(common8);
            foreach (var f in Directory.GetFiles(src)) File.Copy(f, Path.Combine(common8, Path.GetFileName(f)), true);
        }
    }

    public class GblTests
    {
        [Fact]
        public void Base60DigitsRoundTripAndRejectOthers()
        {
            // Digits 0 to 59 round-trip; 60 and a non-digit character both throw.
            for (int i = 0; i < 60; i++) Assert.Equal(i, Gbl.GetN60(Gbl.SetN60(i)));
            Assert.Throws<Exception>(() => Gbl.SetN60(60));
            Assert.Throws<Exception>(() => Gbl.GetN60('#'));
        }

        [Fact]
        public void UnZipReadsGzipAndTheFirstFileOfAZip()
        {
            var data = Encoding.UTF8.GetBytes("丹朱");
            var gz = new MemoryStream();
            using (var z = new GZipStream(gz, CompressionMode.Compress)) z.Write(data, 0, data.Length);
            Assert.Equal(data, Gbl.UnZip(gz.ToArray()));

            var zip = new MemoryStream();
            using (var a = new ZipArchive(zip, ZipArchiveMode.Create))
            using (var s = a.CreateEntry("Ds.exe").Open()) s.Write(data, 0, data.Length);
            // The same UnZip call accepts a gzip stream and, for a zip archive, returns its single
            // entry's bytes.
            Assert.Equal(data, Gbl.UnZip(zip.ToArray()));
        }

        [Fact]
        public void SwitchPicksTheMatchingCaseTheDefaultOrThrows()
        {
            // Cases have the form "key=>value"; a trailing argument without => is the default, and
            // a default of "throw" throws.
            Assert.Equal("1", "胜".Switch("胜=>1", "负=>0", "0.5"));
            Assert.Equal("0.5", "和".Switch("胜=>1", "负=>0", "0.5"));
            Assert.Throws<Exception>(() => "Vx".Switch("Ve=>a", "throw"));
        }
    }

    public class PkElmTests
    {
        [Fact]
        public void CloningWithAPageValueThatHoldsAnAmpersandPutsTheValueIntoTheClone()
        {
            // The XML loader decodes &amp;, so the substituted Where value must contain a raw &.
            var redi = PkElm.Load<RediElm>("<Redi 网址='a?x=1&amp;y=2'/>");
            var qr = PkElm.Load("<Qr Where=\"u='{网址}'\"/>").Clone替换(redi);
            Assert.Equal("u='a?x=1&y=2'", qr.Attr("Where"));
        }

        [Fact]
        public void EachItemOfAListPassesItsOwnPathToTheClickHandler()
        {
            var root = PkElm.Load("<R><Data><Item 名称='a'/><Item 名称='b'/></Data><Para><Lst Name='L' Data='Item'/></Para><Body><p>{L}</p></Body></R>");
            // Expanding {L} yields one div per Item; each onclick holds a quoted path which,
            // resolved from the root's first child, must reach that same item.
            var items = PkElm.BraceVar.替换大括号内容Rpt(root).OfPath("Body/p/div").ToList();
            Assert.Equal(2, items.Count);
            var path = items[1].Attr("onclick").Split('\'')[1];
            Assert.Equal("b", root.FirstChild.ByPath(path).Attr("名称"));
        }
    }
}
