/*
 * Holds process-wide product settings and helpers. Product name and version come from the entry
 * assembly. Log holds the ILog that Gbl's Break, Error and Prompt write to. The rest are a
 * never-completing task for stopping async flows, JSON serialization of a JsonDic, and an MP3
 * duration sum.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace BelsaVo
{
    /// <summary>
    /// 产品定义
    /// </summary>
    public static class Def
    {
        public static string ProductKey { get; set; }
        public static string Namespace { get; set; }

        /// <summary>
        /// Falls back to the executing assembly when the process has no managed entry assembly.
        /// </summary>
        static Assembly Entry => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        public static string ProductName
            => ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Entry, typeof(AssemblyTitleAttribute)))?.Title ?? ProductKey;
        public static string ProductVersion => Entry.GetName().Version.ToString();

        /// <summary>
        /// 公共资源文件夹
        /// </summary>
        public static string Common8Path => Wf.Ad.Common8Path;

        /// <summary>
        /// 当前的消息输出（页面管理器）
        /// </summary>
        public static ILog Log { get; set; }

        /// <summary>
        /// 永不完成的任务：await 它即中止当前异步流程
        /// </summary>
        public static Task Abort { get; } = new TaskCompletionSource<bool>().Task;

        public static string Serialize(JsonDic dic) => new JavaScriptSerializer().Serialize(dic);

        static readonly int[] mp3Bitrates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
        static readonly int[] mp3SampleRates = { 44100, 48000, 32000, 0 };
        /// <summary>
        /// Mp3 声音时长（毫秒），逐帧累加（MPEG1 Layer3）
        /// </summary>
        public static int GetSndDuration(byte[] mp3)
        {
            int pos = 0;
            // An ID3v2 tag is skipped by its size field of four 7-bit bytes: size bytes 00 00 02
            // 01 give 257, so the scan starts at 267.
            if (mp3.Length > 10 && mp3[0] == 'I' && mp3[1] == 'D' && mp3[2] == '3')
                pos = 10 + (mp3[6] << 21 | mp3[7] << 14 | mp3[8] << 7 | mp3[9]);
            double ms = 0;
            while (pos + 4 <= mp3.Length)
            {
                // Moves one byte at a time until the 11-bit frame sync is found.
                if (mp3[pos] != 0xFF || (mp3[pos + 1] & 0xE0) != 0xE0) { pos++; continue; }
                int bitrate = mp3Bitrates[mp3[pos + 2] >> 4], rate = mp3SampleRates[(mp3[pos + 2] >> 2) & 3];
                // Bitrate index 0 or 15 and sample-rate index 3 map to 0 and are treated as a
                // false sync.
                if (bitrate == 0 || rate == 0) { pos++; continue; }
                int padding = (mp3[pos + 2] >> 1) & 1;
                // Frame length in bytes: 128 kbps at 44100 Hz gives 144000*128/44100 = 417, plus
                // one byte when the padding bit is set.
                pos += 144000 * bitrate / rate + padding;
                // Each frame holds 1152 samples, about 26.1 ms at 44100 Hz.
                ms += 1152 * 1000.0 / rate;
            }
            return (int)ms;
        }
    }
}
