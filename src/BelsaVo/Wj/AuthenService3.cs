/*
 * Builds a hardware fingerprint as an Authentication element, with a C child per processor id and
 * a D child per non-USB disk model, once in the static constructor. CheckAuthentication checks the
 * stored ProductCode and RegistedCode checksums and recomputes the registered code from the
 * fingerprint; on a mismatch it asks the server to reactivate and saves the new code.
 * RunAuthentication sends an activation code with the fingerprint and writes the returned codes
 * and any agent data under the product folder. CompareMechineSerial decides whether two
 * fingerprints count as the same machine.
 */
using BelsaVo.Net;
using BelsaVo.Wf;
using BelsaVo.Svg.Ds;

namespace BelsaVo.Wj
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Security.Policy;

    public class AuthenService3 : AuthenService
    {
        /// <summary>
        /// 获取硬盘Id
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern bool GetVolumeInformation(
            string lpRootPathName, string lpVolumeNameBuffer,
            int nVolumeNameSize, ref int lpVolumeSerialNumber,
            int lpMaximumComponentLength, int lpFileSystemFlags,
            string lpFileSystemNameBuffer, int nFileSystemNameSize);

        /// <summary>
        /// Set once by the static constructor, so every caller sees the same fingerprint while the
        /// program runs.
        /// </summary>
        public static PkElm MechineSerial { get; private set; }
        static AuthenService3()
        {
            MechineSerial = CreateMechineSerial();
        }
        static PkElm CreateMechineSerial()
        {
            PkElm root = PkElm.Load("Authentication");
            #region cpu
            try
            {
                var mc = new System.Management.ManagementClass("Win32_Processor");
                var moc = mc.GetInstances();
                foreach (System.Management.ManagementObject mo in moc)
                {
                    // Each processor adds its own C child holding its ProcessorId.
                    root.Append("C").SetAttr("V", mo.Properties["ProcessorId"].Value.ToString());
                }
            }
            catch 
            {
                // If WMI fails before any C was added, a single Unknown entry keeps the
                // fingerprint from lacking a processor. Entries already added stay.
                if (root["C"] == null) root.Append("C").SetAttr("V", "Unknown");
                Gbl.Break();
            }
            #endregion

            #region hd
            try
            {
                var mc = new System.Management.ManagementClass("Win32_DiskDrive");
                var moc = mc.GetInstances();
                foreach (System.Management.ManagementObject mo in moc)
                {
                    string interfaceType = mo.Properties["InterfaceType"].ToString();
                    // A disk is skipped when this text contains USB or its Model ends with " USB
                    // Device". Otherwise its model name becomes a D entry.
                    if (interfaceType.ToUpper().IndexOf("USB") < 0)
                    {
                        string serialnumber = (string)mo.Properties["Model"].Value;
                        if (serialnumber.EndsWith(" USB Device"))
                        { continue; }
                        // Compares the version strings, e.g. "6.1.7601.0" sorts after "6." and
                        // "5.1.2600.0" before it. Only in the first case is the " ATA Device"
                        // suffix stripped.
                        if (Environment.OSVersion.Version.ToString().CompareTo("6.") > 0)
                        {
                            if (serialnumber.EndsWith(" ATA Device"))
                            {
                                serialnumber = serialnumber.Replace(" ATA Device", "");
                            }
                        }
                        root.Append("D").SetAttr("V", serialnumber);
                    }
                }
            }
            catch { 
                // Used only when no D entry exists: it takes the volume serial of drive D: or,
                // failing that, a new GUID.
                if (root["D"] == null)
                {
                    try
                    {
                        int iVSNumber = 0;
                        bool ret = GetVolumeInformation("D:\\", null, 256, ref iVSNumber, 0, 0, null, 256);
                        if(ret) {                             
                         // Writes the serial in hex, e.g. 305419896 becomes Unknown_12345678.
                         root.Append("D").SetAttr("V",  "Unknown_" +  iVSNumber.ToString("X"));
                        }else {
                            root.Append("D").SetAttr("V",  "Unknown_" +  Guid.NewGuid().ToString());
                        }
                    }
                    catch
                    {
                        root.Append("D").SetAttr("V", "Unknown_" + Guid.NewGuid().ToString());
                    }
                }
                Gbl.Break(); 
            }
            #endregion
            return root;
        }

        /// <summary>
        /// Wraps the fingerprint's children in an l机器配置 root and converts it to the PkList form
        /// passed to the server queries.
        /// </summary>
        public static PkList GetMechineSerial()
        {
            var root = PkElm.Load($"<l机器配置>{MechineSerial.InnerXml}</l机器配置>");
            return root.Convert<PkList>();
        }

        /// <summary>
        /// Returns true only when both stored codes pass the 20-digit checksum and the code
        /// recomputed from the product code's last 12 characters (index 8 on, the length
        /// CreateRegistedCode requires) matches. On a mismatch it starts a reactivation request and
        /// returns false at once. The callback runs later, and only if the server sends a new code.
        /// </summary>
        public static bool CheckAuthentication(Action callback)
        {
            PkElm ump = Ad.Product.Config["Authentication"];
            if (ump == null) return false;
            string registedCode = ump.Attr("RegistedCode");
            if (registedCode == null) return false;
            if (!CheckCode20(registedCode)) return false;
            string productCode = ump.Attr("ProductCode");
            if (productCode == null) return false;
            if (!CheckCode20(productCode)) return false;
            if (CreateRegistedCode(productCode.Substring(8), MechineSerial, Def.ProductKey) != registedCode)
            {

                var ms = GetMechineSerial();
                string mc10 = MechineManagementService.CreateMechineCode10();
                string sys = Environment.OSVersion.ToString();
                string hn = Dns.GetHostName();
                string ip = MechineManagementService.GetIP();

                var sd = new SrData(null) { 请求完成时自动关闭 = true };
                sd.Query配置变动重新激活(Def.ProductKey, productCode,
                    ms, Def.ProductVersion, sys, hn, ip
                    , rv =>
                    {
                        // Stores the new registered code next to the unchanged product code, and
                        // saves the config before the callback runs.
                        var cfg = Ad.Product.Config.GetOrAppendChild("Authentication");
                        cfg.SetAttr("ProductCode", productCode);
                        cfg.SetAttr("RegistedCode", rv.RegistedCode);
                        Ad.SaveDoc(Ad.Product.Config);
                        Gbl.Call(callback);
                    }, (err) =>
                    {
                        Wf.Gbl.Show("验证失败，你的电脑设备尚未激活！如有疑问，请联系示例公司客服QQ：100000000");
                        // On failure the user is told the device is not activated and the
                        // Authentication element is removed, so a later check returns false at the
                        // first null test.
                        Ad.Product.Config.ByPath("Authentication")?.Remove();
                    }
                );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Activates with a user-entered code by sending the fingerprint, machine code, OS, host
        /// name and IP. On success it writes Config.xml under Ad.CompanyPath and the product name,
        /// creating the folder or file as needed and keeping existing content.
        /// </summary>
        public static void RunAuthentication(PageMngBase page, ProductHelper_Wj productHelper, string 激活码, Action callback, Action<string> callbackIfFail)
        {
            var ms = GetMechineSerial();
            string mc10 = MechineManagementService.CreateMechineCode10();
            string sys = Environment.OSVersion.ToString();
            string hn = Dns.GetHostName();
            string ip = MechineManagementService.GetIP();

            var sd = new SrData(page) { 请求完成时自动关闭 = true };
            sd.Query激活产品(productHelper.ProductKey, 激活码,
                ms, mc10, productHelper.ProductVersion, sys, hn, ip
                , rv =>
                {
                    try
                    {
                        string path = System.IO.Path.Combine(Ad.CompanyPath, productHelper.ProductName, "Config.xml");
                        var dirInfo = new System.IO.FileInfo(path);
                        if (!dirInfo.Directory.Exists) dirInfo.Directory.Create();//检查文件夹是否存在
                        PkElm pk;
                        if (System.IO.File.Exists(path))
                        {
                            pk = PkElm.Load(path);
                        }
                        else
                        {
                            pk = PkElm.Load("Config");
                        }
                        var cfg = pk.GetOrAppendChild("Authentication");
                        cfg.SetAttr("ProductCode", rv.ProductCode);
                        cfg.SetAttr("RegistedCode", rv.RegistedCode);
                        cfg.Doc.Save(path);
                        //设置棋院信息
                        if (rv.ByPath("o注册棋院") != null)
                        {
                            // When the reply has an o注册棋院 element, a clone of its first child is
                            // saved as Agent.xml next to Config.xml.
                            var agent = rv.ByPath("o注册棋院").FirstChild.Clone();
                            agent.Doc.Save(System.IO.Path.Combine(Ad.CompanyPath, productHelper.ProductName, "Agent.xml"));
                        }
                        Gbl.Call(callback);
                    }
                    catch (Exception ex)
                    {
                        // Errors while saving go to callbackIfFail instead of the success
                        // callback, and server errors go straight to callbackIfFail.
                        callbackIfFail?.Invoke(Gbl.GetExceptionMsg(ex));
                    }
                }
                , callbackIfFail
            );
        }

        /// <summary>
        /// Counts entries found in one fingerprint but not the other, in both directions,
        /// separately for C and D. The machines match when the processor set is unchanged, or when
        /// the disk set is unchanged and ms1 has at least one D. E.g. a new CPU with the same disk
        /// still matches, but a new CPU and a new disk do not.
        /// </summary>
        public static bool CompareMechineSerial(PkElm ms1, PkElm ms2)
        {
            int 有变动X = 0, 有变动Y = 0;
            foreach (PkElm cx in ms1)
                if (cx.NodeName == "C")
                {
                    string s = cx.Attr("V");
                    if (ms2.ByPath($"C[@V='{s}']") == null) ++有变动X;
                }
                else if (cx.NodeName == "D")
                {
                    string s = cx.Attr("V");
                    if (ms2.ByPath($"D[@V='{s}']") == null) ++有变动Y;
                }
            foreach (PkElm cx in ms2)
                if (cx.NodeName == "C")
                {
                    string s = cx.Attr("V");
                    if (ms1.ByPath($"C[@V='{s}']") == null) ++有变动X;
                }
                else if (cx.NodeName == "D")
                {
                    string s = cx.Attr("V");
                    if (ms1.ByPath($"D[@V='{s}']") == null) ++有变动Y;
                }
            return 有变动X == 0 || (有变动Y == 0 && ms1.OfPath("D").Count()>0);
        }

        /// <summary>
        /// Hashes the fingerprint XML and the product key plus activation code, multiplies the two
        /// as ulong, and keeps the last 18 digits. It prefixes two check digits so the result
        /// passes CheckCode20: pairs summing to 345 give 345 % 100 = 45, prefix 54, and 54 + 345 =
        /// 399, which leaves 99.
        /// </summary>
        public static string CreateRegistedCode(string activeCode, PkElm mechinePk, string productKey)
        {
            if (activeCode == null || activeCode.Length != 12)
                throw Gbl.Exception("ActiveCode Error!");
            if (productKey == null)
                throw Gbl.Exception("ProductKey Error!");
            if (mechinePk == null)
                throw Gbl.Exception("MechinePk Error!");
            string mechineData = mechinePk.InnerXml;
            if (string.IsNullOrEmpty(mechineData))
                throw Gbl.Exception("MechineData Error!");
            ulong h1 = (ulong)mechineData.GetHashCode();
            ulong h2 = (ulong)(productKey + activeCode).GetHashCode();
            ulong num = h1 * h2;
            // The format pads to at least 18 digits. A ulong can have up to 20, so the next line
            // drops the leading ones.
            string s2 = num.ToString(new string('0', 18));
            if (s2.Length > 18) s2 = s2.Substring(s2.Length - 18);
            int bt = 0;
            for (int i = 0; i < 18; i += 2)
                bt += int.Parse(s2.Substring(i, 2));
            bt %= 100;
            bt = 99 - bt;
            return bt.ToString("00") + s2;
        }
    }
}
