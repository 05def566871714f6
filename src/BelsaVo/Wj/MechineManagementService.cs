/*
 * Builds machine identifiers from WMI. They are a serial string of processor ids plus the first
 * non-USB disk model, a 10-digit machine code hashed from it, and registered codes derived from a
 * machine code and an activation code. The CPU and disk readers set static failure flags that
 * CreateMechineCode10 reads after calling CreateMechineSerial to choose its prefix. It also
 * returns an IP address and the MAC of the last IP-enabled adapter.
 */
using System;

namespace BelsaVo.Wj
{
    public class MechineManagementService
    {
        #region GetMechineInfo
        /// <summary>
        /// Set when the matching WMI query throws and never cleared, so one failure affects every
        /// later machine code in the program.
        /// </summary>
        static bool cpuException, hdException;

        public static string CreateMechineSerial()
        {
            return GetCpu序列号() + Get硬盘Id();
        }

        public static string CreateMechineCode10()
        {
            string ms = CreateMechineSerial();
            uint ret = (uint)ms.GetHashCode();
            // After a failed query the code is a two-digit marker plus the first 8 hash digits: 99
            // when only the CPU failed, 98 when only the disk failed, and 97 when both did.
            if (cpuException || hdException)
            {
                // E.g. hash 4123456789 becomes "41234567", and a shorter hash is zero-padded to 8
                // digits first.
                string s2 = ret.ToString("00000000");
                if (s2.Length > 8) s2 = s2.Substring(0, 8);
                if (!hdException) return "99" + s2;
                else if (!cpuException) return "98" + s2;
                else return "97" + s2;
            }
            else
            {


                // In the normal case the code is a check digit plus the first 9 hash digits. The
                // loop sums every decimal digit of the full hash; a uint has at most 10, so extra
                // passes add 0. The check digit is 9 minus that sum mod 10, e.g. digits summing to
                // 23 give 6.
                string s2 = ret.ToString("000000000");
                if (s2.Length > 9) s2 = s2.Substring(0, 9);
                int bt = 0;
                for (int i = 0; i < 19; ++i)
                {
                    bt += (int)(ret % 10);
                    ret /= 10;
                }
                bt %= 10;
                bt = 9 - bt;
                return bt.ToString() + s2;
            }
        }

        /// <summary>
        /// Legacy form that needs a 10-character machine code and a 13-character activation code,
        /// and returns null otherwise. It uses the same digit scheme, so its result also passes
        /// AuthenService.CheckCode20.
        /// </summary>
        public static string CreateRegisterCode_Old(string mechineCode, string activeCode)
        {
            if (mechineCode == null || activeCode == null) return null; //此情况为程序错误
            if (mechineCode.Length != 10 || activeCode.Length != 13) return null; //此情况为程序错误

            ulong h1 = (ulong)mechineCode.GetHashCode();
            ulong h2 = (ulong)activeCode.GetHashCode();
            ulong num = h1 * h2;
            string s2 = num.ToString("000000000000000000");
            if (s2.Length > 18) s2 = s2.Substring(s2.Length - 18);
            int bt = 0;
            for (int i = 0; i < 18; i += 2)
                bt += int.Parse(s2.Substring(i, 2));
            bt %= 100;
            bt = 99 - bt;
            s2 = bt.ToString("00") + s2;
            if (s2.Length != 20)
                throw Gbl.Exception("RegistedCode Len not 20");//此情况为程序错误
            return s2;
        }

        /// <summary>
        /// Works like the legacy form but hashes the product key plus the activation code, needs a
        /// 12-character activation code, and logs through Gbl.Error instead of throwing.
        /// </summary>
        public static string CreateRegistedCode(string mechineCode, string productKey, string activeCode)
        {
            if (mechineCode == null || productKey == null || activeCode == null)
            {
                Gbl.Error("mechineCode|productKey|activeCode为空");
                return null; //此情况为程序错误
            }
            if (mechineCode.Length != 10 || activeCode.Length != 12)
            {
                Gbl.Error("CreateRegistedCode中,MechineCode.Length=" + mechineCode.Length + ",ActiveCode.Length=" + activeCode.Length);
                return null; //此情况为程序错误
            }
            // A three-character key starting with Dz is cut to its last character, e.g. "DzA" is
            // hashed as "A".
            if (productKey.StartsWith("Dz") && productKey.Length == 3) productKey = productKey.Substring(2);
            ulong h1 = (ulong)mechineCode.GetHashCode();
            ulong h2 = (ulong)(productKey + activeCode).GetHashCode();
            ulong num = h1 * h2;
            string s2 = num.ToString("000000000000000000");
            if (s2.Length > 18) s2 = s2.Substring(s2.Length - 18);
            int bt = 0;
            for (int i = 0; i < 18; i += 2)
                bt += int.Parse(s2.Substring(i, 2));
            bt %= 100;
            bt = 99 - bt;
            // The prefix makes the ten pairs sum to 99 modulo 100.
            s2 = bt.ToString("00") + s2;
            if (s2.Length != 20)
                Gbl.Error("RegistedCode Len not 20");
            return s2;
        }

        /// <summary>
        /// 取得当前机器的IP地址
        /// </summary>
        public static string GetIP()
        {
            // Returns the first address that does not start with 192.168. or 169.254., and IPv6
            // addresses also qualify. Returns Local-Unknown when none does.
            var addlst = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList;
            foreach (var add in addlst)
            {
                var addstr = add.ToString();
                if (!addstr.StartsWith("192.168.") && !addstr.StartsWith("169.254.")) return addstr;
            }
            return "Local-Unknown";
        }
        public static string GetCpu序列号()
        {
            string str = "";
            try
            {
                var mc = new System.Management.ManagementClass("Win32_Processor");
                var moc = mc.GetInstances();
                foreach (System.Management.ManagementObject mo in moc)
                {
                    // Ids of all processors are joined in enumeration order.
                    str += mo.Properties["ProcessorId"].Value.ToString();
                }
            }
            catch (Exception e)
            {
                Gbl.Break();
                Console.WriteLine("CreateMechineSerial:\r\n" + e.Message);
                // On failure the fixed text BELSAVO. is appended and cpuException is set.
                str += "BELSAVO.";
                cpuException = true;
            }
            return str;
        }

        public static string Get硬盘Id()
        {
            string str = "";
            try
            {
                var mc = new System.Management.ManagementClass("Win32_DiskDrive");
                var moc = mc.GetInstances();
                foreach (System.Management.ManagementObject mo in moc)
                {
                    string InterfaceType = mo.Properties["InterfaceType"].ToString();
                    // Only the first disk whose InterfaceType text lacks USB is used, because of
                    // the break. Models ending in " USB Device" are not excluded here, unlike in
                    // AuthenService3.
                    if (InterfaceType.ToUpper().IndexOf("USB") < 0)
                    {
                        string serialnumber = (string)mo.Properties["Model"].Value;
                        if (Environment.OSVersion.Version.ToString().CompareTo("6.") > 0)
                        {
                            if (serialnumber.EndsWith(" ATA Device"))
                            {
                                serialnumber = serialnumber.Replace(" ATA Device", "");
                            }
                        }
                        str += serialnumber; break;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            catch (Exception e)
            {
                Gbl.Break();
                Console.WriteLine("CreateMechineSerial:\r\n" + e.Message);
                // On failure the fixed text BelsaVo is appended and hdException is set.
                str += "BelsaVo";
                hdException = true;
            }
            return str;
        }

        public static string Get网卡硬件地址()
        {
            try
            {
                var mc = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");
                var moc = mc.GetInstances();
                string str = "Unknown";
                foreach (System.Management.ManagementObject mo in moc)
                {
                    // Each IP-enabled adapter overwrites the result, so the last one counts.
                    // Unknown is returned when none is enabled or WMI throws.
                    if ((bool)mo["IPEnabled"]) str = mo["MacAddress"].ToString();
                    mo.Dispose();
                }
                return str;
            }
            catch
            {
                return "Unknown";
            }
        }
        #endregion
    }
}
