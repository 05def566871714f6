/*
 * Loads, creates and saves per-UI local configuration files kept in the product's LocalConfig
 * directory. From prefers an existing file when its Ver is at least the version in the UI
 * definition's LocalConfig node; otherwise it rebuilds the configuration from that template. The
 * file name is stored as an attribute on the document root, and Save writes out the whole root
 * document.
 */
using System.IO;
#pragma warning disable CS1591

namespace BelsaVo.Wf
{
    public class LocalConfigElm : RootElm<LocalConfigElm>
    {
        public static string DefVersion = "1.10";
        static LocalConfigElm()
        {
            // 确保本地配置文件目录存在
            var  path = Ad.Product.GetPath("LocalConfig");
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        }
        public string FileName { get { return Doc.Root.Attr("FileName"); } set { Doc.Root.SetAttr("FileName", value); } }

        public static LocalConfigElm From(PkElm uiRoot)
        {
            // The UI root's Name, or its NodeName when Name is null, becomes the file name.
            string name = uiRoot.Name ?? uiRoot.NodeName;
            var path = Ad.Product.GetPath(@"LocalConfig\" + name + ".xml");
            PkElm lcfg = uiRoot["LocalConfig"];
            LocalConfigElm local;
            var fi = new FileInfo(path);
            // An empty file is deleted first so that it counts as missing.
            if (fi.Exists && fi.Length == 0) fi.Delete();
            if (File.Exists(path))
            {
                try
                {
                    local = LocalConfigElm.Load(path);
                    BraceVar.替换系统参数(local);
                    // A saved file is kept when the template has no Ver greater than the file's.
                    // For example, template Ver 1.2 with saved Ver 1.1 fails this test. The file
                    // is then deleted, as it is after a load error, and the template is cloned
                    // instead.
                    if (lcfg == null || lcfg.Float("Ver") <= local.Float("Ver"))
                    {
                        local.FileName = name;
                        return local;
                    }

                }
                catch
                {
                    BelsaVo.Gbl.Error("读取LocalConfigElm失败");
                }

                File.Delete(path);

            }
            if (lcfg != null)
            {
                local = lcfg.Clone<LocalConfigElm>();
                if (!local.HasAttr("Ver")) local.SetAttr("Ver", DefVersion);
            }
            else
            {
                local = LocalConfigElm.Empty;
                local.SetAttr("Ver", DefVersion);
            }
            local.FileName = name;
            return local;
        }

        private LocalConfigElm Root
        {
            // Any element other than the LocalConfig node resolves to its document root, so Save
            // from a child still writes the whole document.
            get { return NodeName == "LocalConfig" ? this : (LocalConfigElm)Parent.Doc.Root; }
        }

        public LocalConfigElm(PkElm.Builder bb) : base(bb) { }

        public void Save()
        {
            if (FileName == null)
            {
                Gbl.Page.Error("FileName为空！");
                return;
            }
            var dir = Ad.Product.GetPath("LocalConfig");
            // 确保本地配置文件目录存在
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            var s = Path.Combine(dir, FileName + ".xml");
            // Outside RunTime, a read-only file is reported to the user and nothing is written.
            if (!BelsaVo.Gbl.RunTime && File.Exists(s) && new FileInfo(s).IsReadOnly)
            {
                BelsaVo.Gbl.Prompt("文件 " + s + " 未签出，无法保存。");
                return;
            }
            try
            {
                File.WriteAllText(s, Root.AOuterXml编辑格式);
                System.Console.WriteLine("已保存：" + s);
            }
            catch (System.Exception ex)
            {
                Gbl.Page.Error(ex);
            }

        }
        /// <summary>
        /// Every call writes the whole file at once, so setting several values this way saves once
        /// per value.
        /// </summary>
        public void SaveValue(string attrName, string val)
        {
            SetAttr(attrName, val);
            Save();
        }
    }

}
