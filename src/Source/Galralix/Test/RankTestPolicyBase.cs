/*
 * Shared state and flow for a rank test: the current test rank, the answers given at each rank,
 * and random loading of a problem of the current rank. Subclasses move CurrentRank in Make下一个级别,
 * and Run答对 and Run答错 record each answer at CurrentRank. GetAnswersString and 重新加载之前的评测信息 save and
 * restore the answers as XML attributes. Problem counts come from the RankProblems package, read
 * once for all instances.
 */
using Galralix.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Sgf.Wq
{
    public abstract class RankTestPolicyBase
    {
        protected static PkElm RankProblemsRoot;

        /// <summary>
        /// Runs once. Each rank element gets TotalCount, the sum of its children's Count, which
        /// RandomLoad uses to pick a problem index.
        /// </summary>
        static RankTestPolicyBase()
        {
            MinRank = RankW.Text2Elo("25级");
            MaxRank = RankW.Text2Elo("9d");

            RankProblemsRoot = Ad.Product.OpenAsReadOnly("RankProblems");

            foreach (PkElm rank in RankProblemsRoot)
                rank.SetAttr("TotalCount", rank.Children.Sum(e => e.Int("Count")).ToString());
        }

        public List<AnswerData> Answers = new List<AnswerData>();
        public decimal CurrentRank = RankW.Text2Elo("25级");
        public abstract decimal Make下一个级别();

        public struct AnswerData
        {
            public decimal Elo;
            public bool Result;

            public override string ToString()
            {
                return "Rank=" + RankW.Elo2Text(Elo) + "," + (Result ? "答对" : "答错");
            }
        }

        public static decimal MinRank;
        public static decimal MaxRank;

        public string GetAnswersString()
        {
            PkElm elm = PkElm.LoadXml("<RankTest />");
            // Type is "第一次" only for RankTestPolicy第一次考级; any other subclass is saved as "升降级".
            elm.SetAttr("Type", this is RankTestPolicy第一次考级 ? "第一次" : "升降级");

            Str rankStr = new Str();
            string result = null;

            // One character per answer: two answers, right then wrong, give 结果 "A0" and 等级 the two
            // standard rank texts joined by commas.
            foreach (AnswerData a in Answers)
            {
                rankStr.Join(RankW.Elo2Text标准(a.Elo), ",");
                result += a.Result ? "A" : "0";
            }

            // Both attributes are written only when rankStr converts to a non-null string.
            if ((string)rankStr != null)
            {
                elm.SetAttr("结果", result);
                elm.SetAttr("等级", (string)rankStr);
            }

            return elm.OuterXml;
        }

        /// <summary>
        /// Reverses GetAnswersString and appends one answer per rank text, counted right when its
        /// 结果 character is 'A'. Missing attributes or a length mismatch add nothing.
        /// </summary>
        public void 重新加载之前的评测信息(PkElm backupElm)
        {
            if (!backupElm.HasAttr("结果") || !backupElm.HasAttr("等级"))
                return;

            string[] rankStrs = backupElm.Attr("等级").Split(',');
            string result = backupElm.Attr("结果");

            if (rankStrs.Length != result.Length)
            {
                Gbl.Break();
                return;
            }

            for (int i = 0; i < rankStrs.Length; i++)
            {
                string s = rankStrs[i];

                AnswerData answer;
                answer.Elo = RankW.Text2Elo(s);
                answer.Result = result[i] == 'A';

                Answers.Add(answer);
            }
        }

        public void Run答对()
        {
            Answers.Add(new AnswerData { Elo = CurrentRank, Result = true });
        }

        public void Run答错()
        {
            Answers.Add(new AnswerData { Elo = CurrentRank, Result = false });
        }

        List<string> 已加载题目 = new List<string>();

        /// <summary>
        /// Draws a random index within the current rank's TotalCount, drawing again until this test
        /// has not used that pair of rank and index. It then finds the child holding the index; for
        /// example, children with Count 10 and 15 and index 12 give the second child at position 2.
        /// </summary>
        public void RandomLoad(Action<SgfWp> callback)
        {
            int pos;
            PkElm rankNode = RankProblemsRoot.Children.FirstOrDefault(e => e.Attr("Rank") == RankW.Elo2Text标准(CurrentRank));
            PkElm find = null;

            for (; ; )
            {
                pos = Gbl.Rand(rankNode.Int("TotalCount"));
                string rankName = CurrentRank.ToString() + "," + pos.ToString();

                if (!已加载题目.Contains(rankName))
                {
                    已加载题目.Add(rankName);
                    break;
                }
            }

            foreach (PkElm week in rankNode)
            {
                int count = week.Int("Count");

                if (pos < count)
                {
                    find = week;
                    break;
                }

                pos -= count;
            }

            Res8 rid = (Res8)find.Attr("RID");

            // The problem is read only after SuData.Load finishes for that child's RID.
            SuData.Load(Gbl.Page, rid,
                () =>
                {
                    Console.WriteLine("正在装入(" + RankW.Elo2Text(CurrentRank) + "," + (string)rid + "," + pos + ")的题目");
                    加载题目(rid, pos, callback);
                },
                null);
        }

        /// <summary>
        /// Reads problem pos from resource rid. An SgfException is reported through Gbl.Error, and
        /// callback then gets null.
        /// </summary>
        private void 加载题目(Res8 rid, int pos, Action<SgfWp> callback)
        {
            SgfWp result = null;

            try
            {
                WareElm pkWare = RootElm<WareElm>.Empty; // 测试题目结点为了简便化操作，我们随便找一结点
                pkWare.SetAttr("Rid", (string)rid);

                SgfFile sgfFile = new SgfFile(pkWare);
                result = (SgfWp)sgfFile[pos];
            }
            catch (SgfException ex)
            {
                Gbl.Error(ex.Message);
            }

            Gbl.Assert(rid != null);
            Gbl.Call(callback, result);
        }
    }
}
