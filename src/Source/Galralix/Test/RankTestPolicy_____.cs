/*
 * A first rank test for a user with no rank. It starts at a random kyu rank, and after each answer
 * moves part of the way toward MaxRank or MinRank, scaled by the share of right or wrong answers.
 * The result is a weighted average of answer ranks in which later answers count more, taken again
 * after outliers are dropped.
 */
using System;
using System.Linq;

namespace BelsaVo.Sgf.Wq
{
    public class RankTestPolicy第一次考级 : RankTestPolicyBase
    {
        /// <summary>
        /// The start rank comes from Gbl.Rand(23, 26) read as a kyu text.
        /// </summary>
        public decimal FirstRank = RankW.Text2Elo(Gbl.Rand(23, 26) + "级");

        private int 答题总数
        {
            get
            {
                return Answers.Count;
            }
        }

        private int 答对数
        {
            get
            {
                return Answers.Count(a => a.Result);
            }
        }

        private int 答错数
        {
            get
            {
                return Answers.Count(a => !a.Result);
            }
        }

        /// <summary>
        /// The first call only sets FirstRank. After a right answer, the rank moves up by half the
        /// gap to MaxRank times the share right; after a wrong one, it moves down toward MinRank by
        /// the share wrong. With 1 right out of 2 and the last one right, the rank moves up a
        /// quarter of the gap.
        /// </summary>
        public override decimal Make下一个级别()
        {
            if (答题总数 == 0)
                return CurrentRank = FirstRank;

            if (Answers[答题总数 - 1].Result)
            {
                decimal value = (decimal)答对数 / 答题总数;
                CurrentRank += (MaxRank - CurrentRank) * 0.5m * value;

                if (CurrentRank > MaxRank)
                    CurrentRank = MaxRank;
            }
            else
            {
                decimal value = (decimal)答错数 / 答题总数;
                CurrentRank -= (CurrentRank - MinRank) * 0.5m * value;

                if (CurrentRank < MinRank)
                    CurrentRank = MinRank;
            }

            return CurrentRank;
        }

        /// <summary>
        /// Scores once, drops outlier answers against that score, then scores again. The removal
        /// changes Answers itself.
        /// </summary>
        public decimal On测试完毕()
        {
            decimal feedback = On测试完毕Core(Answers);

            if (去除偏离系数大的点(feedback, Answers))
                feedback = On测试完毕Core(Answers);

            return feedback;
        }

        /// <summary>
        /// A right answer more than 200 below ave, or a wrong one more than 500 above it, is
        /// removed. Returns true when any answer was removed.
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
        /// Weights run 10, 11, 12 and so on in answer order, so three answers divide by 33. Each
        /// answer counts as its rank plus pp: -280 when wrong, +100 when right at a kyu rank, and
        /// 100 less 0.07 per point of difference from 1k when right at a dan rank; 300 above 1k
        /// gives 79.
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

            return feedback;
        }
    }
}
