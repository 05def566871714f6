/*
 * A rank test for a user who already has a rank. Every few answers, the test rank is set above or
 * below the original rank by the share of right answers. The final rank change comes from how each
 * answer's rank compared with the original.
 */
using System;
using System.Linq;

namespace BelsaVo.Sgf.Wq
{
    public class RankTestPolicy升降级 : RankTestPolicyBase
    {
        public decimal 用户原等级
        {
            get;
            private set;
        }

        public RankTestPolicy升降级(decimal userRank)
        {
            CurrentRank = 用户原等级 = userRank;
        }

        public override decimal Make下一个级别()
        {
            // Every fifth answer, the rank is set from 用户原等级, not from the last test rank. Integer
            // division sets the bands: at 5 answers, 5 right gives +200, 4 right +100, 0 right
            // -100, and 1 to 3 keep the rank.
            int count = Answers.Count;

            if (count > 0 && count % 5 == 0)
            {
                int corCount = Answers.Count(a => a.Result);

                if (corCount > Answers.Count * 7 / 10)
                    CurrentRank = 用户原等级 + (corCount > Answers.Count * 85 / 100 ? 200 : 100);
                else if (corCount < Answers.Count * 3 / 10)
                    CurrentRank = 用户原等级 - (corCount < Answers.Count * 15 / 100 ? 200 : 100);
            }

            if (CurrentRank > MaxRank) CurrentRank = MaxRank;
            else if (CurrentRank < MinRank) CurrentRank = MinRank;

            return CurrentRank;
        }

        public decimal On测试完毕()
        {
            decimal deltaElo = On测试完毕Core();

            // Floors the result so the original rank plus the change is at least -400. Any loss is
            // returned from here.
            if (deltaElo + 用户原等级 < -400)
                deltaElo = -400 - 用户原等级;

            if (deltaElo <= 0)
                return deltaElo;

            // Gains are cut above 2d. The excess, capped at 500, times 0.15 is taken off per
            // mille; 200 above 2d cuts a gain of 100 by 3% to 97.
            decimal 大于2d分数 = 用户原等级 - RankW.Text2Elo("2d");

            if (大于2d分数 <= 0)
                return deltaElo;

            大于2d分数 = 0.15m * Math.Min(500, 大于2d分数);
            deltaElo *= 1 - 大于2d分数 / 1000;
            return deltaElo;
        }

        /// <summary>
        /// Each right answer adds 1 plus 0.4 per 100 its rank was above the original; each wrong
        /// one subtracts 3 minus 0.5 per 100. The rounded sum maps piecewise to -70..+130 with no
        /// jumps at 36, 20, -20 or -60. Ten right answers at the original rank sum to 10 and give
        /// -30 + 30*2 = 30.
        /// </summary>
        private decimal On测试完毕Core()
        {
            decimal sum = 0;

            foreach (AnswerData a in Answers)
            {
                decimal delta = (a.Elo - 用户原等级) / 100;

                if (a.Result)
                {
                    sum += 1 + 0.4m * delta;
                }
                else
                {
                    sum -= 3.0m - 0.5m * delta;
                }
            }

            sum = Math.Round(sum, 1);

            if (sum >= 36)
                return +130;
            else if (sum >= 20)
                return 50 + (sum - 20) * 5;
            else if (sum >= -20)
                return -30 + (sum + 20) * 2;
            else if (sum >= -60)
                return -70 + (sum + 60) * 1;
            else
                return -70;
        }
    }
}
