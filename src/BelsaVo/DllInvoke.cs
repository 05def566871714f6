/*
 * Loads a native library by path with LoadLibrary, keeps its handle, and turns named exports into
 * managed delegates through GetProcAddress and Marshal.GetDelegateForFunctionPointer. The handle
 * is released by Dispose or by the finalizer, whichever runs first, and both zero the field so
 * FreeLibrary runs once.
 */
using System;
using System.Runtime.InteropServices;

namespace BelsaVo
{
    /// <summary>
    /// 对内部DLL进行封装（装载 & 卸载）
    /// </summary>
    public class DllInvoke
    {
        private IntPtr hLib;

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string path);
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr lib, String funcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr lib);

        public DllInvoke(String DLLPath)
        {
            hLib = LoadLibrary(DLLPath);
            // A zero handle means the load failed, so every constructed instance starts out
            // holding a loaded library.
            if (hLib == IntPtr.Zero) throw Gbl.Exception("装载" + DLLPath + "失败！");
        }

        ~DllInvoke()
        {
            if (hLib != IntPtr.Zero)
            {
                FreeLibrary(hLib);
                hLib = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            if (hLib != IntPtr.Zero)
            {
                FreeLibrary(hLib);
                hLib = IntPtr.Zero;
            }
        }

        /// <summary>
        /// t must be a delegate type matching the export's signature, and the caller casts the
        /// returned Delegate to it; an unknown export name throws instead of returning null.
        /// </summary>
        public Delegate Invoke(String APIName, Type t)
        {
            var pAddressOfFunctionToCall = GetProcAddress(hLib, APIName);
            if (pAddressOfFunctionToCall == IntPtr.Zero) throw Gbl.Exception("GetProcAddress失败：" + APIName);

            return Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, t);
        }


    }


}
