/*
 * Holds the metadata of one game record for play: it reads and derives root properties such as
 * result, rule, handicap and komi, and records who plays each color. Default builds a new game
 * from a minimal root node text and then sets PlayerSetting. The color properties and ComputerLv
 * all read PlayerSetting. The two setup methods write SZ, RU and HA back through SetVal, so Rule,
 * Handicap and 对局条件信息 follow what they store. SgfWc is a separate small game type whose root
 * carries TYPE[课件].
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BelsaVo;
using ResStream = System.IO.Stream;


namespace BelsaVo.Sgf.Wq {
    public class SgfWd : SgfD {

        /// <summary>
        /// Lives only on this object, not in the game text. The first party in an enum name plays
        /// black, e.g. 玩家对电脑 makes the human black and the computer white.
        /// </summary>
        public PlayerSettingType PlayerSetting;

        // 根据比赛类型返回相应对局 。
        public static SgfWd Default(PlayerSettingType type, int size = 19) {
            SgfWd f;
            // The root text only fixes the format, encoding and board size, e.g. size 13 gives
            // SZ[13]; every other property starts absent.
            f = SgfFile.CreateGame<SgfWd>(
                "(;GM[1]AP[BelsaVo:V6]CA[utf-8]SZ[" + size + "])");
            f.PlayerSetting = type;
            return f;
        }

        public override string Title {
            get {
                // A title from the base class wins; the fallbacks are tried only when it is null.
                if (base.Title != null) return base.Title;
                string s;
                // Any EV value, even an empty one, selects EventAndRound over the player names.
                if ((s = Val("EV")) != null) return EventAndRound;

                // Both player names must be present, otherwise the source and then the date are
                // tried, and null comes back when none exist.
                if (Root.HasProp("PB") && Root.HasProp("PW")) {
                    return Val("PB") + " 与 " + Val("PW") + " 的对局";
                } else if ((s = Val("SO")) != null) {
                    return "来自 " + s + " 的对局";
                } else if ((s = Val("DT")) != null) {
                    return "弈于 " + s + " 的对局";
                } else {
                    return null;
                }
            }
        }

        public string RE {
            get { return Val("RE"); }
        }

        public bool RE_Is黑胜 { get { return Ex.GetResultType(RE).Is黑胜(); } }

        public bool RE_Is白胜 { get { return Ex.GetResultType(RE).Is白胜(); } }

        public bool RE_Is双方不得分的情况 { get { return Ex.GetResultType(RE).Is双方不得分的情况(); } }

        public string RE_显示信息 { get { return Ex.GetResultDispMsg(RE, Rule); } }

        public string RU {
            get { return Val("RU"); }
        }

        public RuleType Rule {
            // A missing RU counts as 中国 rules; any present text is mapped by Ex.GetRuleType.
            get { return RU == null ? RuleType.中国 : Ex.GetRuleType(RU); }
        }

        public string HA {
            get {
                var v = (SgfMulti)Root.SingleOrDefault(n => n.Key == "HA");
                return v != null ? v.Vals[0] : null;
            }
        }

        public int Handicap {
            get { return HA.ToInt(0); }
        }

        public string KM {
            get { return Val("KM"); }
        }

        public decimal Komi {
            // KM "6.5" gives 6.5m, and text decimal.Parse cannot read throws FormatException. With
            // no KM the default comes from the handicap count.
            get { return KM != null ? decimal.Parse(KM) : Ex.Get默认贴目数(HA.ToInt(0)); }
        }

        /// <summary>
        /// A capture game is recognised only by the RU text starting with the 先吃对方 prefix, the same
        /// text the level setup writes.
        /// </summary>
        public bool Is吃子游戏 { get { return RU != null && RU.StartsWith("先吃对方"); } }

        public bool Is数子规则 { get { return RU != null && Regex.IsMatch(RU, @"分先，黑\d+子胜"); } }

        public bool HasComputerPlayer {
            // Matches the enum name's text, so it is true for any setting with a computer side,
            // 电脑对电脑 included.
            get { return PlayerSetting.ToString().Contains("电脑"); } 
        }

        public bool HasNetPlayer {
            get { return PlayerSetting.ToString().Contains("网络"); } 
        }

        public ColorType HumanPlay {
            get {
                switch (PlayerSetting) {
                    case PlayerSettingType.玩家对玩家: return ColorType.Both;
                    case PlayerSettingType.玩家对电脑: return ColorType.黑;
                    case PlayerSettingType.玩家对网络: return ColorType.黑;
                    case PlayerSettingType.电脑对玩家: return ColorType.白;
                    case PlayerSettingType.网络对玩家: return ColorType.白;
                    default: return ColorType.None;
                }
            }
        }

        public ColorType ComputerPlay {
            get { 
                switch (PlayerSetting) {
                    case PlayerSettingType.电脑对电脑: return ColorType.Both;
                    case PlayerSettingType.电脑对玩家: return ColorType.黑;
                    case PlayerSettingType.电脑对网络: return ColorType.黑;
                    case PlayerSettingType.玩家对电脑: return ColorType.白;
                    case PlayerSettingType.网络对电脑: return ColorType.白;
                    default: return ColorType.None;
                }
            }
        }

        public ColorType NetPlay {
            get { 
                switch (PlayerSetting) {
                    case PlayerSettingType.网络对网络: return ColorType.Both;
                    case PlayerSettingType.网络对玩家: return ColorType.黑;
                    case PlayerSettingType.网络对电脑: return ColorType.黑;
                    case PlayerSettingType.玩家对网络: return ColorType.白;
                    case PlayerSettingType.电脑对网络: return ColorType.白;
                    default: return ColorType.None;
                }
            }
        }


        // 将让子数与贴目数合并表述为一个扼要的字符串，同时添加对局条件名
        public string 对局条件信息 {
            get {
                // Capture games and the counting rule matched by Is数子规则 show their RU text as it
                // stands. Otherwise the handicap name is joined to the komi, e.g. handicap 0 and
                // komi 0 give "分先:没有贴目".
                if (Is吃子游戏) return RU;
                else if (Is数子规则) return RU;
                else if (Komi == 0) return 让子名() + ":没有贴目";
                else return 让子名() + ":" + string.Format("黑方{0}", Ex.Get贴还目数值Text(Rule, Komi));
            }
        }

        private string 让子名() {
            // 0 stones is an even game, 1 is 让先, and 3 gives "让3子".
            if (Handicap == 0) return "分先";
            else if (Handicap == 1) return "让先";
            else return string.Format("让{0}子", Handicap);
        }

        public void 根据双方等级分设定默认对局条件(decimal blackElo, decimal whiteElo) {
            // Uses the lower of the two ratings, so the board and rule suit the weaker side.
            根据等级分设定默认对局条件(Math.Min(blackElo, whiteElo));
        }

        //等级高的电脑与等级低的电脑网络对弈，如果对局条件不全，那么电脑为了争胜，可能会采用取巧的办法，
        //比如几个子做眼的死活问题点，因为只争取胜负，所以电脑专走这些点，这样对弈不符合围棋规则
        public void 根据等级分设定默认对局条件(decimal elo) {
            // Thresholds run from 14级 downward and the first one the level reaches wins. The three
            // top bands pass null for RU, so Rule reads 中国, and lower bands get smaller capture
            // targets.
            int 等级 = RankW.Elo2Lv(elo);
            if (等级 >= RankW.Text2Lv("14级")) {
                this.SetVal("SZ", "19");
                this.SetVal("RU", null);
            } else if (等级 >= RankW.Text2Lv("19级")) {
                this.SetVal("SZ", "13");
                this.SetVal("RU", null);
            } else if (等级 >= RankW.Text2Lv("22级")) {
                this.SetVal("SZ", "9");
                this.SetVal("RU", null);
            } else if (等级 >= RankW.Text2Lv("23级")) {
                this.SetVal("SZ", "9");
                this.SetVal("RU", "先吃对方5子获胜");
            } else if (等级 >= RankW.Text2Lv("24级")) {
                this.SetVal("SZ", "9");
                this.SetVal("RU", "先吃对方3子获胜");
            } else {
                this.SetVal("SZ", "9");
                this.SetVal("RU", "先吃对方1子获胜");
            }
        }

        public void 根据双方等级分设定让子棋对局条件(int blackElo, int whiteElo) {            
            // Handicap is only written on a 19-line board; other sizes leave HA unchanged.
            if(this.Size != 19) return;
            // A negative gap, where black is stronger, falls into the first branch and clears HA.
            int 等级分差 = whiteElo - blackElo;
            if (等级分差 <= 50) {
                SetVal("HA", null);
            } else if (等级分差 <= 100) {
                SetVal("HA", "1");
            } else {
                // Rounds up per 100 points, e.g. a gap of 250 gives 349 / 100 = 3 stones, and a
                // gap of 1000 gives 10, capped to 9 below.
                int 理想的让子数 = (等级分差 + 99) / 100;
                if (this.Size == 19) {
                    SetVal("HA", Math.Min(9, 理想的让子数).ToString());
                } else if (this.Size >= 13) {
                    SetVal("HA", Math.Min(5, 理想的让子数 * 2 / 3).ToString());
                } else {
                    SetVal("HA", Math.Min(4, 理想的让子数 / 2).ToString());
                }
            }
        }

        public int ComputerLv {
            get {
                switch (ComputerPlay) {
                    // A missing rank for the computer's color falls back to 1级.
                    case ColorType.白: return RankW.Text2Lv(WR ?? "1级");
                    case ColorType.黑: return RankW.Text2Lv(BR ?? "1级");
                    // A single level cannot be chosen when the computer plays both colors, so this
                    // case throws.
                    case ColorType.Both: throw Gbl.Exception();
                    default: return RankW.Text2Lv("1级");
                }
            }
        }

    }

    public class SgfWc : SgfGame {

        public static SgfWc Default(int boardSize = 9) {
            // Sets GameText directly rather than going through SgfFile.CreateGame as SgfWd.Default
            // does.
            return new SgfWc { 
                GameText = "(;GM[1]AP[BelsaVo:V6]CA[utf-8]SZ[" + boardSize + "]TYPE[课件])",
            };
        }

        public string AN {
            get { return Val("AN"); }
        }
    }
}
