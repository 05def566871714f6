/*
 * Runs an adaptive rank test. Make下一个级别 picks the Elo of the next problem, Run答对 or Run答错 records
 * CurrentData into Answers, and On测试完毕 turns the recorded answers into a result. Type selects one
 * of three strategies and fixes the MinRank–MaxRank range that each next Elo is clamped to. The
 * first-rank test returns an absolute Elo, while the up/down tests return a change relative to
 * 用户原等级. Calls run as Make下一个级别, then one Run call per problem, and finally On测试完毕.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Dortatix.Wq
{
    public class RankTest
    {
        public RankTestType Type;

        public decimal 用户原等级 { get; private set; }

        public decimal MinRank;
        public decimal MaxRank;

        /// <summary>
        /// AnswerData is a struct, so each Run call appends a copy; later changes to
        /// CurrentData.Elo leave recorded answers untouched.
        /// </summary>
        public List<AnswerData> Answers = new List<AnswerData>( );
        // 当前正在进行的一题
        public AnswerData CurrentData = new AnswerData( );

        public static string Get对应课程编号(decimal elo)
        {
            // Maps Elo to a level minus one, clamped to 0..33, then encodes it as a letter: 0..25
            // use prefix P with A..Z, and 26..33 use Q with A..H, so a clamped 28 gives Q plus C.
            var lv = Math.Min( 33, Math.Max( 0, RankW.Elo2Lv( elo ) - 1 ) );
            var bh = Bh.级位测试全套课程 + "P";
            if ( lv >= 26 )
            {
                bh = Bh.级位测试全套课程 + "Q";
                lv -= 26;
            }
            return bh + ((char)('A' + lv)).ToString( );
        }

        public RankTest( RankTestType type, decimal 用户原等级 = 0 )
        {
            Type = type;
            // Seeds the first current Elo with the user's existing rating; Type values other than
            // the three listed leave MinRank and MaxRank at zero.
            CurrentData.Elo = this.用户原等级 = 用户原等级;
            switch( Type )
            {
                case RankTestType.第一次考级:
                    MinRank = RankW.Text2Elo( "25k" );
                    MaxRank = RankW.Text2Elo( "9d" );
                    break;

                case RankTestType.升降级:
                    MinRank = RankW.Text2Elo( "25k" );
                    MaxRank = RankW.Text2Elo( "1d" );
                    break;

                case RankTestType.升降段:
                    MinRank = RankW.Text2Elo( "1d" );
                    MaxRank = RankW.Text2Elo( "9d" );
                    break;
            }
        }

        public void Run答对( )
        {
            CurrentData.Result = true;
            Answers.Add( CurrentData );
        }

        public void Run答错( )
        {
            CurrentData.Result = false;
            Answers.Add( CurrentData );
        }

        /// <summary>
        /// Dispatches on Type; an unrecognized type throws the exception built by Gbl.Exception.
        /// </summary>
        public virtual decimal Make下一个级别( )
        {
            switch( Type )
            {
                case RankTestType.第一次考级:
                    return Make下一个级别_第一次考级( );
                case RankTestType.升降级:
                    return Make下一个级别_升降级( );
                case RankTestType.升降段:
                    return Make下一个级别_升降段( );

                default:
                    throw Gbl.Exception( );
            }
        }


        public virtual decimal On测试完毕( )
        {
            switch( Type )
            {
                case RankTestType.第一次考级:
                    return On测试完毕_第一次考级( );
                case RankTestType.升降级:
                    return On测试完毕_升降级( );
                case RankTestType.升降段:
                    return On测试完毕_升降段( );

                default:
                    throw Gbl.Exception( );
            }
        }

        #region 第一次考级
        /// <summary>
        /// Starting point of a first test: the Elo of a random 级 rank drawn by Gbl.Rand from 23 and
        /// 26.
        /// </summary>
        public virtual decimal FirstElo => RankW.Text2Elo( Gbl.Rand( 23, 26 ) + "级" );

        protected decimal Make下一个级别_第一次考级( )
        {
            var cnt = Answers.Count;
            if( cnt == 0 )
                return CurrentData.Elo = FirstElo;

            // Moves up after a right answer and down after a wrong one, by half the remaining gap
            // times the share of right or wrong answers so far. E.g. with Elo 1000, MaxRank 1800
            // and 3 of 4 right, the last being right: 1000 + 800 / 2 × 0.75 = 1300.
            if( Answers[cnt - 1].Result )
            {
                var answerRate = (decimal)Answers.Count( a => a.Result ) / cnt;
                CurrentData.Elo = CurrentData.Elo + ( MaxRank - CurrentData.Elo ) / 2 * answerRate;
            }
            else
            {
                var wrongRate = (decimal)Answers.Count( a => !a.Result ) / cnt;
                CurrentData.Elo = CurrentData.Elo - ( CurrentData.Elo - MinRank ) / 2 * wrongRate;
            }

            if( CurrentData.Elo > MaxRank )
                CurrentData.Elo = MaxRank;
            else if( CurrentData.Elo < MinRank )
                CurrentData.Elo = MinRank;

            return CurrentData.Elo;
        }

        protected decimal On测试完毕_第一次考级( )
        {
            // Averages, drops outliers against that average, and averages again only if something
            // was dropped; the result is rounded to one decimal place.
            var eloAve = GetAveElo( Answers );
            if( Remove错的答案( eloAve, Answers ) )
                eloAve = GetAveElo( Answers );
            return Math.Round( eloAve, 1 );
        }

        /// <summary>
        /// 选出来的分数比平均分低很多的判为错的（可能是手滑等失误原因）
        /// 选出来的分数比平均分高很多的判为错的（可能不会做胡乱猜的）
        /// </summary>
        internal static bool Remove错的答案( decimal ave, List<AnswerData> answers )
        {
            // answers2 is the same list object, so removals change the caller's list; iterating a
            // ToArray copy lets items be removed inside the loop.
            var answers2 = answers;
            var b = false;
            foreach( var a in answers.ToArray( ) )
            {
                if( a.Result )
                {
                    // Right answers more than 200 below the average and wrong answers more than
                    // 500 above it are removed.
                    if( a.Elo < ave - 200 )
                    {
                        answers2.Remove( a );
                        b = true;
                    }
                }
                else
                {
                    if( a.Elo > ave + 500 )
                    {
                        answers2.Remove( a );
                        b = true;
                    }
                }
            }
            return b;
        }

        internal static decimal GetAveElo( List<AnswerData> answers )
        {
            // Weights rise by one per answer starting at 10, so later answers count more;
            // totalRate is their sum, e.g. 10 + 11 + 12 = 33 for three answers. At least one
            // answer is needed, since a zero totalRate makes the division throw.
            decimal totalElo = 0, rate = 10, totalRate = 0;
            for( var i = 0; i < answers.Count; i++ )
                totalRate += i + rate;

            foreach( var d in answers )
            {
                decimal delta;
                // Each answer's Elo is shifted before weighting: −280 if wrong, +100 if right at a
                // 级 rank, and for a right 段 answer 100 minus 0.07 per point above 1k, so 300 above
                // 1k gives 100 − 21 = 79.
                if( !d.Result )
                    delta = -280;
                else if( RankW.Is级位( d.Elo ) )
                    delta = 100;
                else
                    delta = 100 - ( d.Elo - RankW.Text2Elo( "1k" ) ) * 0.07M;
                var elo = d.Elo + delta;
                totalElo += elo * rate;
                rate += 1.0M;
            }

            var ave = totalElo / totalRate;
            // The weighted average is floored at 100.
            return Math.Max( 100, ave );
        }
        #endregion

        #region 升降级
        /// <summary>
        /// 判断一次测试
        /// </summary>
        /// <returns></returns>
        protected decimal Make下一个级别_升降级( )
        {
            var cnt = Answers.Count;
            // Re-evaluates after every fifth answer, counting all answers so far, and each step is
            // measured from 用户原等级 rather than added up. With integer division at 5 answers, 5
            // right gives +200, 4 right +100, none right −100, and other counts keep the previous
            // Elo.
            if( cnt > 0 && cnt % 5 == 0 )
            {
                var rightCnt = 0;
                var a = Answers.Count;
                foreach( var item in Answers )
                {
                    if( item.Result )
                        rightCnt += 1;
                }
                if( rightCnt > a * 7 / 10 )
                {
                    CurrentData.Elo = 用户原等级 + ( rightCnt > a * 85 / 100 ? 200 : 100 );
                }
                else if( rightCnt < a * 3 / 10 )
                {
                    CurrentData.Elo = 用户原等级 - ( rightCnt < a * 15 / 100 ? 200 : 100 );
                }
            }

            if( CurrentData.Elo > MaxRank )
                CurrentData.Elo = MaxRank;
            else if( CurrentData.Elo < MinRank )
                CurrentData.Elo = MinRank;

            return CurrentData.Elo;
        }

        /// <summary>
        /// 计算所有答对答错情况
        /// </summary>
        /// <returns></returns>
        protected decimal On测试完毕_升降级( )
        {
            var add_elo = GetDangweiWinLossResult( );
            // The result is a change, raised when needed so the new rating is at least 70; e.g. an
            // original 100 with change −70 becomes −30.
            if( add_elo + 用户原等级 < 70 )
                add_elo = 70 - 用户原等级;

            return add_elo;
        }

        protected decimal Make下一个级别_升降段( )
        {
            var cnt = Answers.Count;
            // Same rule as the 级 test but every third answer: at 3 answers only all right moves
            // the Elo (+200), and at 6 answers, 6 right gives +200, 5 right +100 and none right
            // −100.
            if( cnt > 0 && cnt % 3 == 0 )
            {
                var rightCnt = 0;
                var a = Answers.Count;
                foreach( var item in Answers )
                {
                    if( item.Result )
                        rightCnt += 1;
                }
                if( rightCnt > a * 7 / 10 )
                {
                    CurrentData.Elo = 用户原等级 + ( rightCnt > a * 85 / 100 ? 200 : 100 );
                }
                else if( rightCnt < a * 3 / 10 )
                {
                    CurrentData.Elo = 用户原等级 - ( rightCnt < a * 15 / 100 ? 200 : 100 );
                }
            }

            if( CurrentData.Elo > MaxRank )
                CurrentData.Elo = MaxRank;
            else if( CurrentData.Elo < MinRank )
                CurrentData.Elo = MinRank;

            return CurrentData.Elo;
        }

        /// <summary>
        /// 计算所有答对答错情况
        /// </summary>
        /// <returns></returns>
        protected decimal On测试完毕_升降段( )
        {
            var add_elo = GetDangweiWinLossResult_Other( );
            // Raises the change when needed so the new rating stays at 2050 or more.
            if( add_elo + 用户原等级 < 2050 )
                add_elo = 2050 - 用户原等级;

            return add_elo;
        }
        #endregion

        #region 等级分增减规则
        private decimal GetDangweiWinLossResult( )
        {
            // Sums a score per answer from its Elo gap to the user in hundreds (point_change): a
            // right answer adds 1 + 0.4 × gap, and a wrong one subtracts 3 − 0.5 × gap. An answer
            // 200 above the user adds 1.8 if right and subtracts 2 if wrong.
            decimal basic_change = 0;// 基础变化
            foreach( var item in Answers )
            {
                decimal point_change = ( item.Elo - 用户原等级 ) / 100M;// 比较分
                if( item.Result )
                {
                    // 按照比较分的差值进一步调整
                    basic_change += 1 + point_change * 0.4M;
                }
                else
                {
                    // 按照比较分的差值进一步调整
                    basic_change -= 3.0M - point_change * 0.5M;
                }
            }

            // 依据总的基础变化
            basic_change = decimal.Round( basic_change, 1 );
            // The rounded score maps piecewise-linearly and without jumps to a change from −70 to
            // +130: e.g. 10 gives −30 + 30 × 2 = 30, 36 or more gives 130, and below −60 gives
            // −70.
            if( basic_change >= 36 )
            {
                // 升级情况
                return 130;
            }
            else if( basic_change >= 20 )
            {
                return 50 + ( basic_change - 20 ) * 5;
            }
            else if( basic_change >= -20 )
            {
                return -30 + ( basic_change + 20 ) * 2;
            }
            else if( basic_change >= -60 )
            {
                return -70 + ( basic_change + 60 );
            }
            else
            {
                return -70; // 默认情况
            }
        }
        /// <summary>
        /// Same scoring and mapping as GetDangweiWinLossResult, used by the 段 test.
        /// </summary>
        private decimal GetDangweiWinLossResult_Other( )
        {
            decimal basic_change = 0;// 基础变化
            foreach( var item in Answers )
            {
                decimal point_change = ( item.Elo - 用户原等级 ) / 100M;// 比较分
                if( item.Result )
                {
                    // 按照比较分的差值进一步调整
                    basic_change += 1 + point_change * 0.4M;
                }
                else
                {
                    // 按照比较分的差值进一步调整
                    basic_change -= 3.0M - point_change * 0.5M;
                }
            }

            // 依据总的基础变化
            basic_change = decimal.Round( basic_change, 1 );
            if( basic_change >= 36 )
            {
                // 升级情况
                return 130;
            }
            else if( basic_change >= 20 )
            {
                return 50 + ( basic_change - 20 ) * 5;
            }
            else if( basic_change >= -20 )
            {
                return -30 + ( basic_change + 20 ) * 2;
            }
            else if( basic_change >= -60 )
            {
                return -70 + ( basic_change + 60 );
            }
            else
            {
                return -70; // 默认情况
            }
        }
        #endregion


        /// <summary>
        /// One problem's record: the Elo it was set at, its Rid, whether it was answered right, and
        /// a message.
        /// </summary>
        public struct AnswerData
        {
            public decimal Elo;
            public Res8 Rid;
            public bool Result;
            public string Msg;

            public override string ToString( ) => $"Rank={RankW.Elo2Text( Elo )},{(Result ? "答对" : "答错")}";
        }
    }
}
