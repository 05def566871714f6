/*
 * Holds a game record for play between human, computer and network sides. It reads the title,
 * result, rule, handicap and komi from stored properties, and maps PlayerSetting onto the color
 * each kind of player takes. Default seeds the header lines and writes SZ only for sizes other
 * than 19. The level and Elo setters rewrite SZ, RU and HA, so derived values such as Rule, Is吃子游戏
 * and 对局条件信息 change after they run. ComputerLv joins both halves by reading the rank of whichever
 * color ComputerPlay assigns.
 */
using System;
using System.Text.RegularExpressions;

namespace BelsaVo.Dortatix.Wq
{
    public class GameWd : GameD
    {
        public PlayerSettingType PlayerSetting;
        public static GameWd Default( PlayerSettingType type, int size = 19 )
        {
            var game = new GameWd
            {
                Lines = Line.FromMulti( "- GM: W棋谱", "  AP: BelsaVoV7" ),
                PlayerSetting = type
            };
            if( size != 19 )
                game.SetProp( "SZ", size.ToString( ) );
            return game;
        }

        #region 对外的
        /// <summary>
        /// Falls back in order: the base title, then EventAndRound when EV is set (not the EV text
        /// itself), then both player names, then the source, then the date, else null.
        /// </summary>
        public override string Title
        {
            get
            {
                string ret;
                if( ( ret = base.Title ) != null ) return ret;

                // EV,PB,PW,RE,SO,DT 
                if( ( ret = Val( "EV" ) ) != null )
                    return EventAndRound;
                if( HasProp( "PB" ) && HasProp( "PW" ) )
                    return Val( "PB" ) + " 与 " + Val( "PW" ) + " 的对局";
                if( ( ret = Val( "SO" ) ) != null )
                    return $"来自 {ret} 的对局";
                if( ( ret = Val( "DT" ) ) != null )
                    return $"弈于 {ret} 的对局";
                return null;
            }
        }

        public string RE => Val( "RE" );
        public bool RE_Is黑胜 => RE.GetResultType( ).Is黑胜( );
        public bool RE_Is白胜 => RE.GetResultType( ).Is白胜( );
        public bool RE_Is双方不得分的情况 => RE.GetResultType( ).Is双方不得分的情况( );
        public string RE_显示信息 => RE.GetResultDispMsg( Rule );

        public string RU => Val( "RU" );
        /// <summary>
        /// A missing RU counts as the 中国 rule.
        /// </summary>
        public RuleType Rule => RU == null ? RuleType.中国 : RU.GetRuleType( );

        public string HA => Val( "HA" );
        public int Handicap => Parser.ToInt( HA, 0 );    // HA是让子情况

        public string KM => Val( "KM" );
        /// <summary>
        /// An explicit KM wins and is read with decimal.Parse, so non-numeric text throws;
        /// otherwise the default komi for the handicap count is used.
        /// </summary>
        public decimal Komi => KM != null ? decimal.Parse( KM ) : Ext.Get默认贴目数( Parser.ToInt( HA, 0 ) );

        /// <summary>
        /// Capture games are recognized by the 先吃对方 prefix that 根据等级设定对局条件 writes, and count wins
        /// by 分先，黑N子胜 anywhere in RU; both take precedence in 对局条件信息.
        /// </summary>
        public bool Is吃子游戏 => RU != null && RU.StartsWith( "先吃对方" );
        public bool Is数子规则 => RU != null && Regex.Match( RU, @"分先，黑\d+子胜" ).Success;

        /// <summary>
        /// Checks the enum member's name text, so a setting counts whenever 电脑 or 网络 appears on
        /// either side of it.
        /// </summary>
        public bool HasComputerPlayer => PlayerSetting.ToString( ).Contains( "电脑" );
        public bool HasNetPlayer => PlayerSetting.ToString( ).Contains( "网络" );
        /// <summary>
        /// In each setting name the side before 对 plays black and the side after plays white, so
        /// 玩家对电脑 gives the human black and 电脑对玩家 gives white; ComputerPlay and NetPlay follow the
        /// same rule, and settings not naming that player give None.
        /// </summary>
        public ColorType HumanPlay
        {
            get
            {
                switch( PlayerSetting )
                {
                    case PlayerSettingType.玩家对玩家:
                        return ColorType.Both;
                    case PlayerSettingType.玩家对电脑:
                    case PlayerSettingType.玩家对网络:
                        return ColorType.黑;
                    case PlayerSettingType.电脑对玩家:
                    case PlayerSettingType.网络对玩家:
                        return ColorType.白;
                    default:
                        return ColorType.None;
                }
            }
        }
        public ColorType ComputerPlay
        {
            get
            {
                switch( PlayerSetting )
                {
                    case PlayerSettingType.电脑对电脑:
                        return ColorType.Both;
                    case PlayerSettingType.电脑对玩家:
                    case PlayerSettingType.电脑对网络:
                        return ColorType.黑;
                    case PlayerSettingType.玩家对电脑:
                    case PlayerSettingType.网络对电脑:
                        return ColorType.白;
                    default:
                        return ColorType.None;
                }
            }
        }

        public ColorType NetPlay
        {
            get
            {
                switch( PlayerSetting )
                {
                    case PlayerSettingType.网络对网络:
                        return ColorType.Both;
                    case PlayerSettingType.网络对玩家:
                    case PlayerSettingType.网络对电脑:
                        return ColorType.黑;
                    case PlayerSettingType.玩家对网络:
                    case PlayerSettingType.电脑对网络:
                        return ColorType.白;
                    default:
                        return ColorType.None;
                }
            }
        }

        /// <summary>
        /// 对局条件（让子、贴目或规则）的说明文字。
        /// </summary>
        public string 对局条件信息
        {
            get
            {
                // Rule text alone describes capture and count games; otherwise the handicap
                // wording is joined with the komi, e.g. Handicap 0 and Komi 0 gives 分先:没有贴目.
                if( Is吃子游戏 )
                    return RU;
                else if( Is数子规则 )
                    return RU;
                else if( Komi == 0 )
                    return 让子情况 + ":没有贴目";
                else
                    return 让子情况 + ":" + $"黑方{Ext.Get贴还目数值Text( Rule, Komi )}";
            }
        }

        /// <summary>
        /// Conditions follow the weaker player: with Elo 1500 and 1200 the level is taken from
        /// 1200.
        /// </summary>
        public void 根据双方等级分设定对局条件( decimal blackElo, decimal whiteElo )
        {
            根据等级分设定对局条件( Math.Min( blackElo, whiteElo ) );
        }

        public void 根据等级分设定对局条件( decimal elo ) => 根据等级设定对局条件( RankW.Elo2Lv( elo ) );

        /// <summary>
        /// Levels above 11 play on 19 lines, 7 to 11 on 13, 4 to 6 on 9, each passing null for RU;
        /// levels 3, 2 and 1 or below get 9-line capture games won by capturing 5, 3 and 1 stones.
        /// </summary>
        public void 根据等级设定对局条件( int lv )
        {
            if( lv > 11 )
            {
                SetProp( "SZ", "19" );
                SetProp( "RU", null );
            }
            else if( lv > 6 )
            {
                SetProp( "SZ", "13" );
                SetProp( "RU", null );
            }
            else if( lv > 3 )
            {
                SetProp( "SZ", "9" );
                SetProp( "RU", null );
            }
            else if( lv == 3 )
            {
                SetProp( "SZ", "9" );
                SetProp( "RU", "先吃对方5子获胜" );
            }
            else if( lv == 2 )
            {
                SetProp( "SZ", "9" );
                SetProp( "RU", "先吃对方3子获胜" );
            }
            else
            {
                SetProp( "SZ", "9" );
                SetProp( "RU", "先吃对方1子获胜" );
            }
        }

        /// <summary>
        /// Acts only on a 19-line board. diff is how far white's Elo exceeds black's: up to 50
        /// gives no HA, up to 100 gives HA 1, and more gives one stone per started 100 points.
        /// </summary>
        public void 根据双方等级分设定让子参数( int blackElo, int whiteElo )
        {
            if( Size != 19 )
                return;
            var diff = whiteElo - blackElo;
            if( diff <= 50 )
            {
                SetProp( "HA", null );
            }
            else if( diff <= 100 )
            {
                SetProp( "HA", "1" );
            }
            else
            {   // 还有等级分，黑棋机力不够，需要让子
                var rank2Add = ( diff + 99 ) / 100;
                if( Size == 19 )
                {   // 19路棋盘，最多让9子
                    // rank2Add rounds diff/100 up: diff 250 gives 349/100 = 3 stones, and diff
                    // 1200 gives 12, which is capped at 9.
                    SetProp( "HA", Math.Min( 9, rank2Add ).ToString( ) );
                }
                else if( Size >= 13 )
                {   // 13路棋盘，让不了几子
                    SetProp( "HA", Math.Min( 5, rank2Add * 2 / 3 ).ToString( ) );
                }
                else
                {   // 9路棋盘，让不了几子
                    SetProp( "HA", Math.Min( 4, rank2Add / 2 ).ToString( ) );
                }
            }
        }

        /// <summary>
        /// Reads the rank text of the color the computer plays, defaulting to 1级 when that rank is
        /// absent; when the computer plays both colors or none, 1级 is used.
        /// </summary>
        public int ComputerLv
        {
            get
            {
                switch( ComputerPlay )
                {
                    case ColorType.白:
                        return RankW.Text2Lv( WR ?? "1级" );
                    case ColorType.黑:
                        return RankW.Text2Lv( BR ?? "1级" );
                }
                return RankW.Text2Lv( "1级" );
            }
        }
        #endregion

        /// <summary>
        /// Handicap 0 reads 分先, 1 reads 让先, and 3 reads 让3子.
        /// </summary>
        private string 让子情况
        {
            get
            {
                if( Handicap == 0 )
                    return "分先";
                else if( Handicap == 1 )
                    return "让先";
                else
                    return $"让{Handicap}子";
            }
        }
    }
}
