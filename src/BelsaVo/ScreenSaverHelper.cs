/*
 * Turns the Windows screen saver on or off through SystemParametersInfo.
 */
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;

namespace BelsaVo
{
    public static class ScreenSaverHelper
    {
        [DllImport("User32", EntryPoint = "SystemParametersInfo")]
        static extern bool SystemParametersInfo(uint uAction, uint uParam, StringBuilder lpvParam, uint init);

        /// <summary>
        /// With this action, uParam 1 enables the screen saver and 0 disables it. Passing 0 as the
        /// last argument leaves the setting unwritten to the user profile.
        /// </summary>
        const uint SPI_SETSCREENSAVEACTIVE = 17;

        public static void 启用屏保()
        {
            StringBuilder builders = new StringBuilder(100);
            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, 1, builders, 0);
        }

        public static void 关闭屏保()
        {
            StringBuilder builders = new StringBuilder(100);
            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, 0, builders, 0);
        }
    }
}
