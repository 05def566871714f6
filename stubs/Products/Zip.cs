// Build tool of make-data.sh (no zip program is required): "Zip.exe OUT.zip FILE..." writes a zip holding the files, without folders.
using System.IO;
using System.IO.Compression;

static class Zip
{
    static void Main(string[] args)
    {
        File.Delete(args[0]);
        using (var zip = ZipFile.Open(args[0], ZipArchiveMode.Create))
            for (int i = 1; i < args.Length; i++) zip.CreateEntryFromFile(args[i], Path.GetFileName(args[i]));
    }
}
