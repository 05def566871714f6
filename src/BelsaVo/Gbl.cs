/*
 * Global helpers shared by the application: environment flags, main-thread detection, and error
 * and prompt output sent to Def.Log with a console fallback. Also a locked random source, base-60
 * digits for resource ids, zip or gzip unpacking, character tests, and reflective reads of
 * properties and bool methods by name. Shared state is the settable flags, the Random instance and
 * the thread captured when the type initializes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace BelsaVo
{
    /// <summary>
    /// 全局工具（各命名空间的 Gbl 都从它派生）
    /// </summary>
    public partial class Gbl
    {
        /// <summary>
        /// 运行时（非设计器）
        /// </summary>
        public static bool RunTime { get; set; } = LicenseManager.UsageMode == LicenseUsageMode.Runtime;
        /// <summary>
        /// Defaults to production, so IsDebug stays false until this is set to 开发环境.
        /// </summary>
        public static 运行环境State 运行环境 { get; set; } = 运行环境State.生产环境;
        public static bool IsDebug => 运行环境 == 运行环境State.开发环境;
        public static bool Is外网连接 { get; set; }
        public static bool FirstTimeRunning { get; set; }

        /// <summary>
        /// Prefers Wf.Mts.MainForm, then the first open form, otherwise null.
        /// </summary>
        public static Form MainForm => Wf.Mts.MainForm ?? Application.OpenForms.Cast<Form>().FirstOrDefault();
        /// <summary>
        /// Captured when Gbl's static fields initialize, on whichever thread first touches the
        /// type.
        /// </summary>
        static readonly Thread mainThread = Thread.CurrentThread;
        /// <summary>
        /// With a main form, InvokeRequired decides; without one, the current thread is compared
        /// with the captured one.
        /// </summary>
        public static bool Is在主线程中运行 => MainForm == null ? Thread.CurrentThread == mainThread : !MainForm.InvokeRequired;

        public static bool IsVistaOperatingSystem => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
        public static bool IsWin8or10OperatingSystem => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 2);

        #region 错误与调试
        public static Exception Exception(string msg = null) => new Exception(msg ?? "程序内部错误！");

        public static void Assert(bool cond, string msg = null)
        {
            // Only logs and breaks; execution goes on after a failed assertion.
            if (!cond) Break(msg ?? "断言失败！");
        }

        public static void Break()
        {
            // Has no effect unless a debugger is attached.
            if (Debugger.IsAttached) Debugger.Break();
        }
        public static void Break(string msg)
        {
            Def.Log?.Debug(msg);
            Break();
        }
        public static void Break仅提示(string msg) => Def.Log?.Prompt(msg);

        public static void Error(string msg)
        {
            // Falls back to standard error when no log is set.
            if (Def.Log != null) Def.Log.Error(msg);
            else Console.Error.WriteLine(msg);
        }
        public static void Error(Exception ex) => Error(GetExceptionMsg(ex));
        public static void WriteErrorMsg(object owner, string msg) => Error(msg);
        public static void Prompt(string msg)
        {
            if (Def.Log != null) Def.Log.Prompt(msg);
            else Console.WriteLine(msg);
        }

        public static string GetExceptionMsg(Exception ex)
        {
            // Null gives null; the loop then peels TargetInvocationException and
            // AggregateException layers, so the returned message is the underlying cause's.
            if (ex == null) return null;
            while ((ex is TargetInvocationException || ex is AggregateException) && ex.InnerException != null) ex = ex.InnerException;
            return ex.Message;
        }
        #endregion

        #region 回调
        public static void Call(Action action) => action?.Invoke();
        public static void Call<T>(Action<T> action, T t) => action?.Invoke(t);
        #endregion

        #region 数值
        /// <summary>
        /// Halves go away from zero: 2.5 gives 3 and -2.5 gives -3, unlike Math.Round's default
        /// banker's rounding.
        /// </summary>
        public static int Round(float f) => (int)Math.Round(f, MidpointRounding.AwayFromZero);

        /// <summary>
        /// One shared Random, locked by every Rand overload because Random is not thread-safe.
        /// </summary>
        static readonly Random random = new Random();
        /// <summary>
        /// max is exclusive: Rand(3) returns 0, 1 or 2.
        /// </summary>
        public static int Rand(int max) { lock (random) return random.Next(max); }
        public static int Rand(int min, int max) { lock (random) return random.Next(min, max); }
        public static float Rand(float min, float max) { lock (random) return min + (float)random.NextDouble() * (max - min); }
        public static T Random1<T>(IEnumerable<T> list)
        {
            var arr = list.ToArray();
            // An empty sequence gives default(T) instead of throwing.
            return arr.Length == 0 ? default(T) : arr[Rand(arr.Length)];
        }

        /// <summary>
        /// 从 from 到 to（包含 to）
        /// </summary>
        public static IEnumerable<int> Range(int from, int to, int step = 1)
        {
            // The direction follows the sign of step: Range(1,3) yields 1,2,3 and Range(3,1,-1)
            // yields 3,2,1.
            for (int i = from; step > 0 ? i <= to : i >= to; i += step) yield return i;
        }
        public static void Swap<T>(ref T a, ref T b) { var t = a; a = b; b = t; }
        /// <summary>
        /// Any index other than 0 or 1 selects b2.
        /// </summary>
        public static bool Switch(int index, bool b0, bool b1, bool b2) => index == 0 ? b0 : index == 1 ? b1 : b2;

        /// <summary>
        /// 资源编号（Rid）使用的60进制数字
        /// </summary>
        const string N60 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwx";
        public static char SetN60(int n)
        {
            // Valid digits are 0 to 59: SetN60(10) is 'A' and SetN60(59) is 'x'.
            if (n < 0 || n >= 60) throw Exception("60进制数字越界：" + n);
            return N60[n];
        }
        public static int GetN60(char c)
        {
            // The inverse of SetN60; case matters, since 'A' is 10 and 'a' is 36.
            var n = N60.IndexOf(c);
            if (n < 0) throw Exception("非法的60进制数字：" + c);
            return n;
        }

        /// <summary>
        /// 解压（zip 取第一个文件，或 gzip）
        /// </summary>
        public static byte[] UnZip(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            using (var rt = new MemoryStream())
            {
                // A leading "PK" marks a zip archive; anything else is read as gzip.
                if (data.Length > 1 && data[0] == 'P' && data[1] == 'K')
                {
                    // Reads the first entry that has data or a name; an archive without one throws
                    // from First.
                    using (var zip = new ZipArchive(ms, ZipArchiveMode.Read))
                    using (var s = zip.Entries.First(e => e.Length > 0 || e.Name != "").Open())
                        s.CopyTo(rt);
                }
                else
                {
                    using (var gz = new GZipStream(ms, CompressionMode.Decompress))
                        gz.CopyTo(rt);
                }
                return rt.ToArray();
            }
        }
        #endregion

        #region 文本
        /// <summary>
        /// Covers only the basic CJK Unified Ideographs block.
        /// </summary>
        public static bool Is中文字符(char c) => c >= 0x4E00 && c <= 0x9FFF;
        public static bool Is中文字符(string s, int index = 0) => s != null && index < s.Length && Is中文字符(s[index]);
        public static bool Is两倍宽度字符(char c) => c > 0xFF;
        public static StringFormat GetStringFormat(StringAlignment hor, StringAlignment line, bool is允许换行 = false)
            => AlignTypeEx.GetStringFormat(hor, line, is允许换行);
        /// <summary>
        /// 组件内容（以“&lt;”开头的Xml文本）
        /// </summary>
        public static bool Is组件内容(string s) => s != null && s.TrimStart().StartsWith("<");
        #endregion

        #region 反射
        /// <summary>
        /// Matches the name without regard to case and includes non-public instance properties.
        /// </summary>
        static PropertyInfo GetInstanceProp(object obj, string name)
            => obj?.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);

        /// <summary>
        /// 读取对象的同名属性，转为字符串
        /// </summary>
        public static bool GetInstanceAttr(object obj, string name, out string val)
        {
            var p = GetInstanceProp(obj, name);
            // val is null when the property exists but holds null; the return value reports only
            // that the property exists.
            val = p?.GetValue(obj)?.ToString();
            return p != null;
        }
        public static bool GetInstanceBool(object obj, string name, out bool val)
        {
            var p = GetInstanceProp(obj, name);
            // Only bool-typed properties count; any other type gives false for both val and the
            // result.
            val = p != null && p.PropertyType == typeof(bool) && (bool)p.GetValue(obj);
            return p != null && p.PropertyType == typeof(bool);
        }
        public static bool GetInstanceCond(object obj, string name, out bool val)
        {
            // A parameterless method returning bool wins over a property of the same name.
            var m = obj?.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m != null && m.ReturnType == typeof(bool))
            {
                val = (bool)m.Invoke(obj, null);
                return true;
            }
            return GetInstanceBool(obj, name, out val);
        }
        #endregion
    }

    public enum 运行环境State { 开发环境, 测试环境, 生产环境 }
}
