/*
 * Holds the static resource configuration read from the calling assembly's embedded XML files and
 * answers lookups against it. InitializeDocuments must run first, since it creates the three lists
 * that every lookup reads. Elements named "Part" carry a Prefix and their resource children; all
 * other top-level elements become global items. System resources are found by Prefix and Name,
 * with a null or "*" prefix meaning global items and only at runtime; other resources are found by
 * RID. Deferred-download parts are kept whole in their own list, while the live copy keeps only
 * children whose files already exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BelsaVo;

namespace BelsaVo.Wj
{
    public static class GblRes
    {
        /// <summary>
        /// Parts searched by normal lookups; for deferred parts only children with existing files
        /// remain.
        /// </summary>
        public static List<PkElm> Parts;
        /// <summary>
        /// Full copies of deferred-download parts, consulted only by FindElm_包含后期下载.
        /// </summary>
        public static List<PkElm> 后期下载资源Parts;
        public static List<PkElm> GlobalItems;

        public static bool IsExists(ResKey rk)
        {
            if (!rk.Is系统资源)
                return Res8.IsExists(rk.RID);

            // Global items are matched by Name alone and count as absent when Gbl.RunTime is
            // false.
            if (rk.Prefix == null || rk.Prefix == "*")
            {
                if (Gbl.RunTime==false) return false;
                return GlobalItems.Any(e => e.Attr("Name") == rk.Name);
            }

            return Enum(part => part.Attr("Prefix") == rk.Prefix, item => item.Attr("Name") == rk.Name).Any();
        }

        public static PkElm ConfigRoot { get; private set; }

        public static void InitializeDocuments()
        {
            Parts = new List<PkElm>();

            后期下载资源Parts = new List<PkElm>();

            GlobalItems = new List<PkElm>();
            // The resources come from the assembly whose code called this method, not from this
            // class's own assembly.
            Assembly assembly = Assembly.GetCallingAssembly();
            if (assembly == null)
            {
                if (Gbl.RunTime) throw new Exception("GetEntryAssembly is null");
                return;
            }
            // BelsaVo.Wj.R.ResPart1.xml
            string pre = Def.Namespace + ".R.";

            foreach (var resName in assembly.GetManifestResourceNames()
                .Where(s => s.StartsWith(pre) && s.EndsWith(".xml")))
            {
                PkElm root = PkElm.Load(assembly.GetManifestResourceStream(resName));
                foreach (PkElm part in root)
                {
                    if (part.NodeName != "Part")
                    {
                        GlobalItems.Add(part);
                        continue;
                    }
                    if (part.Bool("Is后期下载"))
                    {
                        // The clone is taken before pruning, so the deferred list keeps every
                        // entry while Parts keeps only those already on disk.
                        后期下载资源Parts.Add(part.Clone<PkElm>(null));
                        foreach (PkElm re in part.Children.ToArray())
                        {
                            if (!File.Exists(Res8.GetPath(re.Attr(""))))
                                re.Remove();
                        }
                        // A deferred part with none of its files present is left out of Parts
                        // entirely.
                        if (part.Count == 0)
                            continue;
                    }
                    Parts.Add(part);
                }
            }
        }

        #region ResourceManagement_SearchResource

        /// <summary>
        /// Lazily yields matching children of matching parts, in Parts order.
        /// </summary>
        public static IEnumerable<PkElm> Enum(Func<PkElm, bool> partPredicate, Func<PkElm, bool> itemPredicate)
        {
            foreach (var part in Parts.Where(partPredicate))
                foreach (PkElm rt in part.OfType<PkElm>().Where(itemPredicate))
                    yield return rt;
        }

        /// <summary>
        /// A null prefix searches global items instead of parts.
        /// </summary>
        public static IEnumerable<PkElm> Enum(string prefix, Func<PkElm, bool> itemPredicate)
        {
            if (prefix == null)
            {
                foreach (PkElm re in GlobalItems.Where(itemPredicate))
                    yield return re;
                yield break;
            }
            foreach (PkElm e in Enum(part => part.Attr("Prefix") == prefix, itemPredicate))
                yield return e;

        }

        public static PkElm FindElm(ResKey rk)
        {
            if (rk.Is系统资源)
            {
                if (rk.Prefix == null || rk.Prefix == "*")
                {
                    if (!Gbl.RunTime) return null;
                    // SingleOrDefault throws if two global items share the Name.
                    return GlobalItems.SingleOrDefault(e => e.Attr("Name") == rk.Name);
                }
                return Enum(part => part.Attr("Prefix") == rk.Prefix, item => item.Attr("Name") == rk.Name).FirstOrDefault();
            }
            // Non-system keys fall through to a RID search.
            return FindRID(rk.RID);
        }

        public static PkElm FindRID(string rid)
        {
            // Both "Rid" and "RID" spellings are accepted; global items are searched first, then
            // each part in order, taking the first match.
            PkElm r = GlobalItems.SingleOrDefault(e => e.Attr("Rid") == rid || e.Attr("RID") == rid);
            if (r != null)
                return r;
            foreach (PkElm part in Parts)
            {
                r = part.Children.FirstOrDefault(e => e.Attr("Rid") == rid || e.Attr("RID") == rid);
                if (r != null)
                    return r;
            }
            return null;
        }

        public static PkElm FindElm_包含后期下载(ResKey rk)
        {
            PkElm r = null;
            if (rk.Is系统资源)
            {
                if (rk.Prefix == null || rk.Prefix == "*")
                {
                    if (!Gbl.RunTime) return null;
                    r = GlobalItems.SingleOrDefault(e => e.Attr("Name") == rk.Name);
                }
                else
                {
                    r = Enum(part => part.Attr("Prefix") == rk.Prefix, item => item.Attr("Name") == rk.Name).FirstOrDefault();
                }
            }
            else
            {
                r = FindRID(rk.RID);
            }
            // The deferred copies are searched only when the normal lookup finds nothing. System
            // keys are matched by Prefix and Name, other keys by the "RID" attribute alone.
            if (r == null)
            {
                if (rk.Is系统资源)
                {
                    foreach (var v in 后期下载资源Parts.FindAll(part => part.Attr("Prefix") == rk.Prefix))
                    {
                        r = v.Children.FirstOrDefault(item => item.Attr("Name") == rk.Name);
                        if (r != null)
                            break;
                    }
                }
                else
                {

                    foreach (PkElm part in 后期下载资源Parts)
                    {
                        r = part.Children.FirstOrDefault(e => e.Attr("RID") == rk.RID);
                        if (r != null)
                            break;
                    }
                }
            }
            return r;
        }
        #endregion
        public static bool Contains(ResKey rk)
        {
            return FindElm(rk) != null;
        }

        /// <summary>
        /// Asserts that Prefix.Name is not yet registered, then adds a new single-element part to
        /// Parts and returns that element.
        /// </summary>
        public static PkElm AddNew(string rid, string prefix, string name, string path, string comment)
        {
            Gbl.Assert(Contains(prefix + "." + name) == false);
            PkElm part = PkElm.Load("Part");
            part.SetAttr("Prefix", prefix);
            PkElm re = part.Append(Res8.GetXmlElementName(rid));
            re.SetAttr("RID", rid);
            re.SetAttr("Name", name);
            if (comment != null)
                re.SetAttr("Comment", comment);
            Parts.Add(part);
            return re;
        }

        /// <summary>
        /// Missing resources hit Gbl.Break and return null. Client resources are read from their
        /// Res8 path; others from the path of their configuration element.
        /// </summary>
        public static string LoadText(ResKey rk)
        {
            if (!IsExists(rk))
            {
                Gbl.Break();
                return null;
            }
            if (rk.Is客户资源)
            {
                string path = Res8.GetPath(rk.RID);
                return File.ReadAllText(path);
            }
            else
            {
                PkElm elem = FindElm(rk);
                return elem == null ? null : File.ReadAllText(elem.FullPath());
            }
        }
    }

}
