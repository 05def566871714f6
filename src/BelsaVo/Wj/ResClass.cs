/*
 * Holds a resource key that is either a bare RID or a named resource with an optional prefix. Keys
 * are built from strings through an implicit conversion or from file paths, and ToString writes
 * them back in the same "Prefix.Name" or RID form.
 */
using BelsaVo.Wf;
using System;
using System.Linq;

namespace BelsaVo.Wj
{
    #region ResKey
    public class ResKey
    {
        public string RID; // 系统/非系统资源具有
        public string Name; // 非系统（客户）资源
        public string Prefix; // 系统资源具有
        /// <summary>
        /// A key counts as 系统资源 whenever Name is set, and as 客户资源 otherwise.
        /// </summary>
        public bool Is系统资源 => Name != null;
        public bool Is客户资源 => Name == null;

        public bool Is文本资源 => Name == null ? Res8.Is文本(RID) : Name.Contains(':');
        public bool Is内容文本 => Name != null && Res8.Is内容文本(Name);
        /// <summary>
        /// Keys without an RID report 100,000 bytes.
        /// </summary>
        public int 字节数 => RID == null ? 100_000 : Res8.GetLength(RID);
        public bool IsMultiple => Name.StartsWith("*");

        /// <summary>
        /// Named keys match on both Name and Prefix; all other keys match on RID.
        /// </summary>
        public bool Match(ResKey rk) => this.Is系统资源 ? Name == rk.Name && Prefix == rk.Prefix : RID == rk.RID;

        public static implicit operator ResKey(string rk)
        {
            if (rk == null)
                return null;

            // 消除 "Meg0123456789012345" 不作为一次性图像的情况
            if (Res8.Is内容文本(rk))
                return new ResKey { Name = rk };

            // Text starting with '(', '<' or '&' has already become a Name above. Otherwise a
            // string without a dot is an RID, while "Pic.Sun" splits into Prefix "Pic" and Name
            // "Sun"; a leading dot gives a null Prefix.
            int index = rk.IndexOf('.');
            if (index < 0)
            {
                Gbl.Assert(rk.Length == 6 || rk.Length == 8);
                return new ResKey { RID = rk };
            }
            return new ResKey() { Prefix = index == 0 ? null : rk.Substring(0, index), Name = rk.Substring(index + 1) };
        }

        public static ResKey From(string rk) => rk;

        // *?Xxx/Xxx.ext
        public static ResKey FromPath(string path)
        {
            // Uses the last two backslash-separated parts: the folder becomes the Prefix and the
            // file name without its extension becomes the Name. An RID is filled in when GblRes
            // knows the key.
            var lev = path.Split('\\');
            var name = lev[lev.Length - 1];
            name = name.Substring(0, name.LastIndexOf('.')); // remove .ext
            ResKey rk = new ResKey { Name = name, Prefix = lev[lev.Length - 2] };
            if (GblRes.Contains(rk) && rk.Is系统资源)
                rk.RID = GblRes.FindElm(rk).RID();
            return rk;
        }

        public static string GetPrefix(string path)
        {
            var lev = path.Split('\\');
            return lev[lev.Length - 2];
        }

        public static string GetName(string path)
        {
            var lev = path.Substring(1 + path.LastIndexOf('\\'));
            var dotIndex = lev.LastIndexOf('.');
            return dotIndex < 0 ? lev : lev.Substring(0, dotIndex);
        }

        public static string GetSitu(string path) => new System.IO.FileInfo(path).Directory.Parent.FullName;

        public override string ToString()
        {
            return Is系统资源 ? Prefix + "." + Name : RID;
        }
    }
    #endregion

}
