// Stand-in for a Yj product's setup program (oss res-gs/Download/<Key>Setup.exe; the real one installs an Electron app).
// Its key comes from its file name (<Key>Setup.exe, or <Key>_<id>.exe as ProductHelper_Yj saves the download), the product
// name from the embedded Products.xml. It installs the embedded stand-in product as <CommonAppData>/BelsaVo/<name>/<Key>.exe
// with resources/app/package.json, records that folder as InstallPath under HKCU\Software\BelsaVo\<Key>\Settings (where
// ProductHelper_Yj looks; under Mono the registry is ~/.mono/registry), appends a line to <Key>Setup.log there, and ends.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Win32;

static class Setup
{
    static void Main()
    {
        var asm = Assembly.GetEntryAssembly();
        var key = Path.GetFileNameWithoutExtension(asm.Location).Split('_')[0];
        if (key.EndsWith("Setup")) key = key.Substring(0, key.Length - "Setup".Length);
        var product = XDocument.Load(asm.GetManifestResourceStream("Products.xml")).Root.Elements()
            .Single(e => (string)e.Attribute("Key") == key);
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BelsaVo",
            (string)product.Attribute("Name"));
        var app = Path.Combine(dir, "resources", "app");
        Directory.CreateDirectory(app);
        using (var s = asm.GetManifestResourceStream("Product.exe"))
        using (var f = File.Create(Path.Combine(dir, key + ".exe")))
            s.CopyTo(f);
        File.WriteAllText(Path.Combine(app, "package.json"), string.Format(
            "{{ \"name\": \"{0}\", \"productName\": \"{1}\", \"version\": \"{2}\" }}\n", key, product.Attribute("Name").Value, product.Attribute("Version").Value));
        using (var k = Registry.CurrentUser.CreateSubKey(@"Software\BelsaVo\" + key + @"\Settings"))
            k.SetValue("InstallPath", dir);
        File.AppendAllText(Path.Combine(dir, key + "Setup.log"), string.Format("{0:s} {1}Setup installed {2} pid={3}{4}",
            DateTime.Now, key, dir, Process.GetCurrentProcess().Id, Environment.NewLine));
    }
}
