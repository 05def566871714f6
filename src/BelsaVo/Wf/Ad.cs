/*
 * Works out the folders where settings are kept, and loads and saves PkElm XML documents in them.
 * The static constructor runs 创建路径 once to fill CompanyPath, ProductPath and Common8Path, and
 * changing 在发行版本中也使用调试文件夹 reruns it. The nested Company, Product and User classes resolve names
 * against those folders. Documents opened as writable carry an AppPath, a relative name without
 * .xml, which SaveDoc later turns back into a file under CompanyPath or ProductPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace BelsaVo.Wf
{
    public static class Ad
    {
        #region 辅助

        /// <summary>
        /// Defaults to false, so the first path computation uses the release layout.
        /// </summary>
        private static bool _在发行版本中也使用调试文件夹;

        /// <summary>
        /// 是否使用调试模式。每台计算机上的程序在安装之后会自行计算自己的调试模式。开发时为调试模式；
        /// 发行了以后才为非调试模式。如果强行要使在发行版本中使用调试文件夹，则可置此属性为 True
        /// </summary>
        public static bool 在发行版本中也使用调试文件夹
        {
            get => _在发行版本中也使用调试文件夹;
            set
            {
                // Only a real change recomputes the folders and creates any that are missing.
                if (_在发行版本中也使用调试文件夹 == value) return;
                _在发行版本中也使用调试文件夹 = value;
                创建路径();
            }
        }
        /// <summary>公司配置文件夹。调试时为"AppDataDebug"，正式发行时为公司名文件夹</summary>
        public static string CompanyPath { get; private set; }
        /// <summary>
        /// 产品配置文件夹。调试时为"[CompanyPath]\Product".
        /// 正式发行时为"C:\Users\[用户名]\AppData\Local\[公司名]\[产品名]"
        /// </summary>
        public static string ProductPath { get; private set; }
        /// <summary>用户配置文件夹。"[ProductPath]\[用户名]"</summary>
        public static string UserPath => ProductPath + @"\" + UserCode;
        /// <summary>公司共用配置文件夹。"[CompanyPath]\Common8"</summary>
        public static string Common8Path { get; private set; }

        /// <summary>当在设计时，手动指定当前路径，以便更好地读取数据</summary>
        public static void SetDesignTimeProductPath(string path)
        {
            // Only ProductPath changes; CompanyPath, Common8Path and the folders on disk stay as
            // they were computed.
            ProductPath = path;
        }

        private static void 创建路径()
        {
            if (在发行版本中也使用调试文件夹) {
                创建路径_Debug();
            }
            else {
                // Application.CommonAppDataPath ends in a version folder. A last segment that
                // starts with three dot-separated integers, such as 1.0.0, is cut off, so
                // ProductPath no longer depends on the version.
                ProductPath = Application.CommonAppDataPath;
                var index = ProductPath.LastIndexOf(Path.DirectorySeparatorChar);
                // A path with no separator after its first character stops here, leaving
                // CompanyPath and Common8Path as they were.
                if (index <= 0) return;
                var items = ProductPath.Substring(index + 1).Split(new[] { '.' });
                if (items.Length >= 3) {
                    // A last segment with three or more dot parts that are not all integers also
                    // stops the computation. One with fewer parts is kept as the product folder.
                    if (int.TryParse(items[0], out _) && int.TryParse(items[1], out _) && int.TryParse(items[2], out _)) {
                        ProductPath = ProductPath.Substring(0, index);
                    }
                    else return;
                }
                index = ProductPath.LastIndexOf(Path.DirectorySeparatorChar);
                if (index <= 0) return;
                // The parent of ProductPath becomes CompanyPath only when it ends in one of two
                // fixed folder names. Otherwise CompanyPath equals ProductPath, so company-level
                // files share the product folder.
                var p = ProductPath.Substring(0, index);
                if (p.EndsWith("示例工作室") || p.EndsWith("BelsaVo"))
                    CompanyPath = p;
                else
                    CompanyPath = ProductPath;
            }
            // Both layouts reach this point, so Common8 is created under CompanyPath either way.
            // ProductPath is not created when Gbl.IsSetupProgram is true.
            Common8Path = Path.Combine(CompanyPath, "Common8");
            if (!Directory.Exists(Common8Path)) Directory.CreateDirectory(Common8Path);
            if (!Gbl.IsSetupProgram) {
                if (!Directory.Exists(ProductPath)) Directory.CreateDirectory(ProductPath);
            }
        }
        private static void 创建路径_Debug()
        {
            // Debug layout: a fixed folder, with ProductPath as its subfolder named
            // Def.ProductName.
            CompanyPath = @"D:\Programs\DzCourse\AppDataDebug";
            ProductPath = CompanyPath + @"\" + Def.ProductName;
        }
        static Ad()
        {
            // Runs before any member of Ad is first used, so the paths are set before the nested
            // classes resolve names.
            创建路径();
        }

        /// <summary>
        /// 将文档保存到其 AppPath 所对应的文件中。若未指定 AppPath，则使用文档根元素的 AppPath。
        /// </summary>
        public static void SaveDoc(PkElm root)
        {
            // An element without AppPath is replaced by its document root. If that also lacks one,
            // Gbl.Break reports it and nothing is written.
            if (root.AppPath == null) {
                root = root.Doc.Root;
                if (root.AppPath == null) {
                    Gbl.Break("不再支持！请先指定AppPath再保存！");
                    return;
                }
            }
            else if (root.Parent != null) {
                // An element with its own AppPath that sits inside another element is cloned
                // first, and it is the clone's Doc that gets written.
                root = root.Clone();
            }

            // AppPaths starting with Users\ resolve under CompanyPath and all others under
            // ProductPath. For example, AppPath "Config" becomes ProductPath\Config.xml, and the
            // target folder is created when missing.
            var p = root.AppPath.StartsWith("Users\\") ? CompanyPath : ProductPath;
            p = System.IO.Path.Combine(p, root.AppPath + ".xml");
            var folder = Path.GetDirectoryName(p);
            try {
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                root.Doc.Save(p);
                Console.WriteLine("已保存 " + p + " 文件");
            }
            catch (IOException ex) {
                // Only IO and permission failures are caught and reported through Gbl.Error; other
                // exceptions reach the caller.
                Gbl.Error(ex);
            }
            catch (UnauthorizedAccessException) {
                Gbl.Error("你没有权限保存配置文件！请以管理员方式运行本程序。");
            }
        }

        #endregion

        #region 公司 - CompanyPath

        public static class Company
        {
            /// <summary>在指定文件的路径，而不执行打开或关闭动作。指定的文件名不可以 .xml 结尾</summary>
            public static string GetPath(string name)
            {
                // A leading backslash would make the name rooted, and Path.Combine would then drop
                // CompanyPath.
                Gbl.Assert(!name.StartsWith(@"\"));
                return System.IO.Path.Combine(CompanyPath, name);
            }

            /// <summary>打开指定文件</summary>
            public static PkElm OpenAsReadOnly(string name)
            {
                var p = GetPath(name + ".xml");
                if (!File.Exists(p)) return null;
                // The document is loaded without AppPath, so Save rejects it.
                return PkElm.Load(p);
            }
            /// <summary>打开指定文件。如果未找到返回null</summary>
            public static PkElm OpenAsWritable(string name)
            {
                var p = GetPath(name + ".xml");
                if (!File.Exists(p)) return null;
                var rt = PkElm.Load(p);
                // The bare name becomes AppPath so SaveDoc can later turn it back into a file.
                rt.AppPath = name;
                return rt;
            }
        }

        #endregion

        #region 产品 - ProductPath

        public static class Product
        {
            /// <summary>在指定文件的路径，而不执行打开或关闭动作。指定的文件名不可以 .xml 结尾</summary>
            public static string GetPath(string name)
            {
                Gbl.Assert(!name.StartsWith(@"\"));
                return System.IO.Path.Combine(ProductPath, name);
            }

            /// <summary>打开指定文件。如果未找到返回null</summary>
            public static PkElm OpenAsWritable(string name)
            {
                var p = GetPath(name + ".xml");
                if (!File.Exists(p)) return null;
                var rt = PkElm.Load(p);
                // Recording the name as AppPath lets SaveDoc write the document back to
                // ProductPath\name.xml.
                rt.AppPath = name;
                return rt;
            }
            /// <summary>打开或创建指定文件</summary>
            public static PkElm OpenOrCreate(string name)
            {
                var rt = OpenAsWritable(name);
                if (rt == null) {
                    // When the file is missing, PkElm.Load gets only the last backslash-separated
                    // part of name, e.g. "Sub\Opts" → "Opts". AppPath keeps the full name, so the
                    // first save creates Sub\Opts.xml under ProductPath.
                    var n2 = name.Split('\\').Last();
                    rt = PkElm.Load(n2);
                    rt.AppPath = name;
                }
                return rt;
            }

            public static PkElm OpenAsReadOnly(string name)
            {
                var p = GetPath(name + ".xml");
                if (!File.Exists(p)) {
                    // Unlike Company.OpenAsReadOnly, a missing file also triggers Gbl.Break before
                    // null is returned.
                    Gbl.Break();
                    return null;
                }
                return PkElm.Load(p);
            }

            public static PkElm Config {
                get {
                    // Loaded once and cached. Later reads return the same object, so edits made
                    // through it are shared until saved.
                    if (config != null) return config;
                    try {
                        config = OpenOrCreate("Config");
                    }
                    catch (XmlException) {
                        // If OpenOrCreate throws XmlException or ArgumentException, the document
                        // is rebuilt from PkElm.Load("Config") with AppPath Config, so the next
                        // save overwrites the stored file.
                        config = PkElm.Load("Config");
                        config.AppPath = "Config";
                    }
                    catch (ArgumentException) {
                        config = PkElm.Load("Config");
                        config.AppPath = "Config";
                    }
                    return config;
                }
            }
            private static PkElm config;
            public static void SetConfigValue(string name, string val)
            {
                // An unchanged value skips the write; any change saves the whole Config document
                // at once.
                if (Config.Attr(name) == val) return;
                Config.SetAttr(name, val);
                SaveDoc(Config);
            }
            public static void SetConfigValue_指定文件(string configFile, string name, string val)
            {
                // Opens the named file afresh on each call rather than caching it, and saves even
                // when the value is unchanged.
                var file = OpenOrCreate(configFile);
                file.SetAttr(name, val);
                SaveDoc(file);
            }
        }

        #endregion

        #region 用户  - UserPath

        public static class User
        {
            /// <summary>在指定文件的路径，而不执行打开或关闭动作。指定的文件名不可以 .xml 结尾</summary>
            public static string GetPath(string name)
            {
                return System.IO.Path.Combine(UserPath, name);
            }

            /// <summary>获取指定文件。如果未找到返回null</summary>
            /// <param name="name">文件名，不含扩展名，不含文件夹</param>
            public static PkElm OpenAsWritable(string name)
            {
                var p = GetPath(name + ".xml");
                if (!File.Exists(p)) return null;
                var rt = PkElm.Load(p);
                // AppPath gets the user-code prefix, and SaveDoc resolves it under ProductPath,
                // which is the folder UserPath names.
                rt.AppPath = UserCode + @"\" + name;
                return rt;
            }
            /// <summary>打开或创建指定文件</summary>
            public static PkElm OpenOrCreate(string name)
            {
                var rt = OpenAsWritable(name);
                if (rt == null) {
                    // As in Product.OpenOrCreate, only the last segment of name is loaded when the
                    // file is missing, while AppPath keeps the full name under the user prefix.
                    var n2 = name.Split('\\').Last();
                    rt = PkElm.Load(n2);
                    rt.AppPath = UserCode + @"\" + name;
                }
                return rt;
            }
            /// <summary>打开指定文件</summary>
            public static PkElm OpenAsReadOnly(string name)
            {
                var p = GetPath(name + ".xml");
                if (!File.Exists(p)) {
                    Gbl.Break();
                    return null;
                }
                return PkElm.Load(p);
            }

            /// <summary>
            /// Cached on first read; unlike Product.Config, load failures are not caught here.
            /// </summary>
            public static PkElm Config => config ?? (config = OpenOrCreate("Config"));
            private static PkElm config;

            public static void SetConfigValue(string name, string val)
            {
                if (Config.Attr(name) == val) return;
                Config.SetAttr(name, val);
                SaveDoc(Config);
            }
            public static void SetConfigValue_指定文件(string configFile, string name, string val)
            {
                var file = OpenOrCreate(configFile);
                file.SetAttr(name, val);
                SaveDoc(file);
            }
        }
        #endregion

        #region 快捷方式

        private static string UserCode => throw Gbl.Exception();

        /// <summary>直接保存到 AppData.Product 文件夹里</summary>
        public static void SaveTo用户调试文件夹(PkElm root, string name = null)
        {
            // An explicit name overrides any existing AppPath. Otherwise an element with no
            // AppPath takes its NodeName, and either way the path is prefixed with the user code.
            if (name != null) root.AppPath = UserCode + @"\" + name;
            else if (root.AppPath == null) root.AppPath = UserCode + @"\" + root.NodeName;
            Save(root);
        }

        public static void Save(PkElm elm)
        {
            // Unlike SaveDoc, a missing AppPath is an error here rather than a fallback to the
            // document root.
            if (elm.AppPath == null) throw Gbl.Exception();
            SaveDoc(elm);
        }
        public static string GetCompanyPath(string name)
        {
            // This uses the same leading-backslash guard as the nested GetPath methods, so
            // Path.Combine keeps the base folder.
            Gbl.Assert(!name.StartsWith("\\"));
            return System.IO.Path.Combine(CompanyPath, name);
        }
        public static string GetCommon8Path(string name)
        {
            Gbl.Assert(!name.StartsWith("\\"));
            return System.IO.Path.Combine(Common8Path, name);
        }
        public static IEnumerable<string> UsersFolderList
        {
            get
            {
                // Lazily yields the last path segment of each subfolder of CompanyPath\Users; a
                // missing Users folder gives an empty sequence.
                var folder = Ad.CompanyPath + "\\Users";
                if (!Directory.Exists(folder)) yield break;
                var ss = Directory.GetDirectories(folder);
                foreach (var item in ss) {
                    int i = item.LastIndexOf('\\');
                    yield return item.Substring(i + 1);
                }
            }
        }
        #endregion
    }
}
