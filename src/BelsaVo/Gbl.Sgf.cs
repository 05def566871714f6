/*
 * Exposes the current user's fields from Wf.User and formats a duration given in tenths of a
 * second.
 */
namespace BelsaVo
{
    public partial class Gbl
    {
        /// <summary>当前登录用户的姓名（未登录时为系统用户名）</summary>
        public static string UserName => Wf.User.Name;

        /// <summary>当前登录用户的昵称</summary>
        public static string UserNickName => Wf.User.昵称;

        /// <summary>当前登录用户的编号</summary>
        public static string UserCode => Wf.User.Code;

        /// <summary>当前登录用户所属分校的编号</summary>
        public static string User分校号 => Wf.User.分校号;

        /// <summary>时长（以 0.1 秒计）的显示文本，如 "3分20秒"</summary>
        public static string Get时长显示文本(int duration10)
        {
            // Rounds up to whole seconds: 205 gives 21 and "21秒"; 1800 gives 180 and "3分", since
            // the null part adds nothing.
            int sec = (duration10 + 9) / 10;
            if (sec < 60) return sec + "秒";
            return sec / 60 + "分" + (sec % 60 == 0 ? null : sec % 60 + "秒");
        }
    }
}
