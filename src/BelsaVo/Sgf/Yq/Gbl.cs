/*
 * Gives the computer player's display name by color, and holds default name and rank strings in
 * the BelsaVoConfig-tagged Def class.
 */
namespace BelsaVo.Sgf.Yq
{
    public class Gbl : BelsaVo.Gbl
    {
        public static string GetComputerName(ColorType bw)
        {
            return bw == ColorType.黑 ? "象棋之星黑超人" : "象棋之星红超人";
        }

        [BelsaVoConfig]
        public class Def
        {
            public static string ComputerRank = "1级";
            public static string HumanName = "人";
            public static string NetName = "网络";
        }
    }
}
