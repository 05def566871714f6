namespace BelsaVo
{
    public partial class Gbl
    {
        /// <summary>时长（以 0.1 秒计）的显示文本，如 "3分20秒"</summary>
        public static string Get时长显示文本(int duration10)
        {
            int sec = (duration10 + 9) / 10;
            if (sec < 60) return sec + "秒";
            return sec / 60 + "分" + (sec % 60 == 0 ? null : sec % 60 + "秒");
        }
    }
}
