using System;

namespace BelsaVo
{
    /// <summary>网络包与资源缓冲区用到的扩展方法 (整数与字节的转换, 委托的调用, 文件名)</summary>
    public static partial class ExtendedMethods
    {
        /// <summary>整数的 4 个字节</summary>
        public static byte[] ToBytes(this int n)
        {
            // BitConverter uses the machine byte order (little-endian on usual platforms), so both
            // ends of a packet must share it.
            return BitConverter.GetBytes(n);
        }

        /// <summary>把整数的 4 个字节写入 buffer 的 offset 处</summary>
        public static void ToBytes(this int n, byte[] buffer, int offset)
        {
            // The buffer needs 4 free bytes from offset, or CopyTo throws.
            BitConverter.GetBytes(n).CopyTo(buffer, offset);
        }

        /// <summary>从 offset 处读出 4 个字节的整数</summary>
        public static int ToInt(this byte[] data, int offset)
        {
            // Reads back the 4 bytes that ToBytes wrote at the same offset.
            return BitConverter.ToInt32(data, offset);
        }
        /// <summary>委托不为 null 时调用</summary>
        public static void Call(this Action action) => Gbl.Call(action);

        /// <summary>委托不为 null 时调用</summary>
        public static void Call<T>(this Action<T> action, T t) => Gbl.Call(action, t);

        /// <summary>委托不为 null 时调用</summary>
        public static void Call<T1, T2>(this Action<T1, T2> action, T1 t1, T2 t2)
        {
            action?.Invoke(t1, t2);
        }
        /// <summary>不带扩展名的文件名</summary>
        public static string NameWithoutExtension(this System.IO.FileInfo fi)
        {
            return System.IO.Path.GetFileNameWithoutExtension(fi.Name);
        }
    }
}
