// A stand-in for a newer Ds.exe (not the real launcher), packed as data/Update/Ds/<version>.zip for the update path:
// when the old launcher starts it, it appends one line (its version, arguments and folder) to Ds.update.log beside itself.
using System;
using System.IO;
using System.Reflection;

static class NewDs
{
    static void Main(string[] args)
    {
        var dir = AppDomain.CurrentDomain.BaseDirectory;
        var line = $"{DateTime.Now:s} Ds {Assembly.GetExecutingAssembly().GetName().Version} (stand-in) ran in {dir} with: {string.Join(" ", args)}";
        File.AppendAllText(Path.Combine(dir, "Ds.update.log"), line + Environment.NewLine);
        Console.WriteLine(line);
    }
}
