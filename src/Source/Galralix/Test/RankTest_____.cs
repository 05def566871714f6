/*
 * Three rank tests on RankTestBase, each holding the test rank in CurrentData.Elo. One is a first
 * test that searches for a rank from a random kyu start, one is a kyu test that moves between 25k
 * and 1d, and one is a dan test that moves between 1d and 9d. Each turns its Answers into a result
 * in On测试完毕; the kyu and dan tests return a change against the original rank, scored the same way
 * but with different floors.
 */
using Galralix.Properties;
using System;
using System.Linq;

namespace BelsaVo.Sgf.Wq
{
    public class RankTest第一次考级 : RankTestBase
    {
        public decimal FirstElo = RankW.Text2Elo(Gbl.Rand(23, 26) + "级");

        /// <summary>
        /// After a right answer the rank climbs half the gap to MaxRank times the share right;
        /// after a wrong one it falls half the gap to MinRank times the share wrong. It is then
        /// clamped to both bounds.
        /// </summary>
        public override decimal Make下一个级别()
        {
            int size = Answers.Count;

            if (size == 0)
                return CurrentData.Elo = FirstElo;

            if (Answers[size - 1].Result)
            {
                decimal value = (decimal)Answers.Count(a => a.Result) / size;
                CurrentData.Elo += (MaxRank - CurrentData.Elo) / 2 * value;
            }
            else
            {
                decimal value = (decimal)Answers.Count(a => !a.Result) / size;
                CurrentData.Elo -= (CurrentData.Elo - MinRank) / 2 * value;
            }

            if (CurrentData.Elo > MaxRank)
                CurrentData.Elo = MaxRank;
            else if (CurrentData.Elo < MinRank)
                CurrentData.Elo = MinRank;

            return CurrentData.Elo;
        }

        /// <summary>
        /// Scores, removes outlier answers from Answers against that score, rescores, and rounds to
        /// one decimal.
        /// </summary>
        public override decimal On测试完毕()
        {
            decimal feedback = On测试完毕Core(Answers);

            if (去除偏离系数大的点(feedback, Answers))
                feedback = On测试完毕Core(Answers);

            return Math.Round(feedback, 1);
        }

        /// <summary>
        /// Right answers more than 200 below ave and wrong ones more than 500 above it are dropped.
        /// </summary>
        private static bool 去除偏离系数大的点(decimal ave, System.Collections.Generic.List<AnswerData> answers)
        {
            bool hasRemoved = false;

            foreach (AnswerData b in answers.ToArray())
            {
                if (b.Result)
                {
                    if (b.Elo < ave - 200)
                    {
                        answers.Remove(b);
                        hasRemoved = true;
                    }
                }
                else
                {
                    if (b.Elo > ave + 500)
                    {
                        answers.Remove(b);
                        hasRemoved = true;
                    }
                }
            }

            return hasRemoved;
        }

        /// <summary>
        /// Weighted mean of rank plus pp with weights 10, 11, 12 and so on, so later answers weigh
        /// more. pp is -280 when wrong, +100 when right at a kyu rank, and 100 less 0.07 per point
        /// from 1k when right at a dan rank.
        /// </summary>
        private static decimal On测试完毕Core(System.Collections.Generic.List<AnswerData> answers)
        {
            decimal sum = 0;
            decimal i = 10;
            decimal sum1 = 0;

            for (int j = 0; j < answers.Count; j++)
                sum1 += j + i;

            foreach (var a in answers)
            {
                decimal pp;

                if (!a.Result)
                    pp = -280;
                else if (RankW.Is级位(a.Elo))
                    pp = 100;
                else
                    pp = 100 - (a.Elo - RankW.Text2Elo("1k")) * 0.07m;

                decimal eloRank = a.Elo + pp;
                sum += eloRank * i++;
            }

            decimal feedback = sum / sum1;

            // 如果测完后，算出来等级差的人，只能算10级
            return Math.Max(100, feedback);
        }

        /// <summary>
        /// The teacher message shows deltaElo both as rank text and as a number; the other message
        /// shows only the rank text.
        /// </summary>
        public override string GetDisplayMsg(bool is老师, decimal oldElo, decimal deltaElo)
        {
            string msg;

            if (is老师)
            {
                msg = "谢谢您参与了青松体系的级位测试！您这次的测试成绩为" + RankW.Elo2Text(deltaElo)
                    + "，相当于对弈等级分 " + deltaElo.ToString();
            }
            else
            {
                msg = "这次测试您获得了不错的成绩啦！教官现在授予您 " + RankW.Elo2Text(deltaElo) + " 的棋力等级，马上进入平台进行学习吧！";
            }

            return msg;
        }
    }

    public class RankTest升降级 : RankTestBase
    {
        public decimal 用户原等级
        {
            get;
            private set;
        }

        public RankTest升降级(decimal 用户原等级)
        {
            // The test rank starts at the original rank, which must be a kyu rank.
            CurrentData.Elo = this.用户原等级 = 用户原等级;
            Gbl.Assert(RankW.Is级位(用户原等级));

            // 升降级测试不会升段
            MinRank = RankW.Text2Elo("25k");
            MaxRank = RankW.Text2Elo("1d");
        }

        public override decimal Make下一个级别()
        {
            // Every fifth answer, the rank is set from the original rank by the share right: at 5
            // answers, 5 right gives +200, 4 right +100, 0 right -100, and any other count keeps
            // the rank. The result is clamped to 25k..1d.
            int count = Answers.Count;

            if (count > 0 && count % 5 == 0)
            {
                int corCount = Answers.Count(a => a.Result);

                if (corCount > Answers.Count * 7 / 10)
                    CurrentData.Elo = 用户原等级 + (corCount > Answers.Count * 85 / 100 ? 200 : 100);
                else if (corCount < Answers.Count * 3 / 10)
                    CurrentData.Elo = 用户原等级 - (corCount < Answers.Count * 15 / 100 ? 200 : 100);
            }

            if (CurrentData.Elo > MaxRank) CurrentData.Elo = MaxRank;
            else if (CurrentData.Elo < MinRank) CurrentData.Elo = MinRank;

            return CurrentData.Elo;
        }

        /// <summary>
        /// Floors the result so the original rank plus the change is at least -400. Gains are not
        /// cut here.
        /// </summary>
        public override decimal On测试完毕()
        {
            decimal deltaElo = On测试完毕Core();

            if (deltaElo + 用户原等级 < -400)
                deltaElo = -400 - 用户原等级;

            return deltaElo;
        }

        /// <summary>
        /// Right answers add 1 plus 0.4 per 100 above the original, and wrong ones subtract 3 minus
        /// 0.5 per 100. The rounded sum maps piecewise to -70..+130.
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

    public class RankTest升降段 : RankTestBase
    {
        public decimal 用户原等级
        {
            get;
            private set;
        }

        public RankTest升降段(decimal 用户原等级)
        {
            // The original rank must be a dan rank.
            CurrentData.Elo = this.用户原等级 = 用户原等级;
            Gbl.Assert(RankW.Is段位(用户原等级));

            // 升降段测试只会低 d 高 9d
            MinRank = RankW.Text2Elo("1d");
            MaxRank = RankW.Text2Elo("9d");
        }

        public override decimal Make下一个级别()
        {
            // Checked every third answer. At 3 answers, only all right changes the rank, by +200.
            // At 6 answers, 6 right gives +200, 5 right +100, and 0 right -100.
            int count = Answers.Count;

            if (count > 0 && count % 3 == 0)
            {
                int corCount = Answers.Count(a => a.Result);

                if (corCount > Answers.Count * 7 / 10)
                    CurrentData.Elo = 用户原等级 + (corCount > Answers.Count * 85 / 100 ? 200 : 100);
                else if (corCount < Answers.Count * 3 / 10)
                    CurrentData.Elo = 用户原等级 - (corCount < Answers.Count * 15 / 100 ? 200 : 100);
            }

            if (CurrentData.Elo > MaxRank) CurrentData.Elo = MaxRank;
            else if (CurrentData.Elo < MinRank) CurrentData.Elo = MinRank;

            return CurrentData.Elo;
        }

        public override decimal On测试完毕()
        {
            decimal deltaElo = On测试完毕Core();

            if (deltaElo + 用户原等级 < 2050) // 经测试，用户必须至少维持在 2050
                deltaElo = 2050 - 用户原等级;

            return deltaElo;
        }

        /// <summary>
        /// Same per-answer sum and piecewise map as the kyu test; a sum of 25 gives 50 + 5*5 = 75.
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
