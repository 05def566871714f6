/*
 * Represents a resource key made of a prefix and a name. It converts implicitly to and from
 * strings and locates its file data through RkMng. The static helpers take the prefix (the parent
 * folder name), the name (the file name without its extension) and the grandparent directory from
 * a backslash-separated path.
 */
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace BelsaVo.Wf
{
    public class ResKey
    {
        public string Name;
        public string Prefix;

        /// <summary>
        /// A name beginning with "*" marks the key as multiple.
        /// </summary>
        public bool IsMultiple { get { return Name.StartsWith("*"); } }
        public RkMng.DataElm Data { get { return RkMng.GetData(this); } }
        public Bitmap ReadBitmap() { return (Bitmap)Image.FromFile(Data.FullPath); }
        public string ReadText() { return File.ReadAllText(Data.FullPath); }

        public static implicit operator ResKey(string rk)
        {
            return ResKey.From(rk);
        }
        public static implicit operator string(ResKey rk)
        {
            return rk.ToString();
        }
        /// <summary>
        /// The string is split at its last '.' or '/', so "a/b.c" gives the name "c". Null or empty
        /// input throws, as does a string with no separator or one only at index 0.
        /// </summary>
        public static ResKey From(string rk)
        {
            if (string.IsNullOrEmpty(rk)) throw BelsaVo.Gbl.Exception(null);
            var pos = rk.LastIndexOfAny(new char[] { '.', '/' });
            if (pos <= 0) throw BelsaVo.Gbl.Exception("非系统rid资源应改为使用Res8进行操作！");
            return new ResKey(rk.Left(pos), rk.Substring(pos + 1));
        }
        ResKey(string prefix, string name)
        {
            Prefix = prefix;
            Name = name;
        }

        /// <summary>
        /// For "C:\r\Img\Logo.png" this returns "Img", and GetName returns "Logo".
        /// </summary>
        public static string GetPrefix(string path)
        {
            var ss = path.Split('\\');
            return ss[ss.Length - 2];
        }
        public static string GetName(string path)
        {
            var s = path.Substring(1 + path.LastIndexOf('\\'));
            var n = s.LastIndexOf('.');
            return n < 0 ? s : s.Substring(0, n);
        }
        public static string GetSitu(string path)
        {
            return new FileInfo(path).Directory.Parent.FullName;
        }
        /// <summary>
        /// Always joins with '.', so a key parsed from "Img/Logo" prints as "Img.Logo".
        /// </summary>
        public override string ToString()
        {
            return Prefix + "." + Name;
        }
    }

}
