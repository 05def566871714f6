// Stand-in for an installed 丹朱 product (the real product programs are not in the tree). Its key is its file name
// (Xj1.exe → Xj1). On start it appends a line to <Key>.log beside itself (key, file version, process id, arguments, and how
// many of the resources named in its embedded ResConfig.xml are in the Common8 folder beside its install folder), then
// shows a window titled with its key and version until it is closed.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

static class Product
{
    [STAThread]
    static void Main(string[] args)
    {
        var asm = Assembly.GetEntryAssembly();
        var exe = asm.Location;
        var dir = Path.GetDirectoryName(exe);
        var key = Path.GetFileNameWithoutExtension(exe);
        var version = FileVersionInfo.GetVersionInfo(exe).FileVersion;
        var common8 = Path.Combine(Path.GetDirectoryName(dir), "Common8");
        var rids = XDocument.Load(asm.GetManifestResourceStream("ResConfig.xml")).Descendants("Data")
            .Select(d => (string)d.Attribute("Rid")).ToList();
        int found = rids.Count(r => Directory.Exists(common8) && Directory.GetFiles(common8, r + ".*").Length > 0);
        var line = string.Format("{0:s} {1} {2} ran pid={3} args=[{4}] resources {5}/{6} in {7}", DateTime.Now, key, version,
            Process.GetCurrentProcess().Id, string.Join(" ", args), found, rids.Count, common8);
        File.AppendAllText(Path.Combine(dir, key + ".log"), line + Environment.NewLine);

        var form = new Form { Text = key + " " + version, Width = 480, Height = 160, StartPosition = FormStartPosition.CenterScreen };
        form.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Stand-in of the product " + key + "\r\n" + line });
        Application.Run(form);
    }
}
