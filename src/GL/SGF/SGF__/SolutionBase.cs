/*
 * Builds and drives puzzle-solving sessions. SolutionBase.Create chains one solution per sequence
 * of a game through Next and Prev, choosing a subclass by each sequence's 项目 value, or returns a
 * single VpSolution for 知识题 games. Solutions reach the user only through the ISgfSolutionUi in UI,
 * using Speak calls whose callbacks continue the flow; SgfEmptySolution is a UI that does nothing.
 * VpSolution.Create checks a question-and-answer game, points the solution at the root and starts
 * it, reporting format errors through the UI instead of throwing.
 */
using System;
using BelsaVo.Sgf;
using BelsaVo.Sgf.Wq;

namespace BelsaVo.Sgf
{
    public class SgfEmptySolution : ISgfSolutionUi
    {
        public SolutionBase.State Status { get; set; }
        /// <summary>
        /// Marks has no setter or initializer, so it keeps its default value.
        /// </summary>
        public BelsaVo.Svg.BoardElmBase.MarkElm Marks { get; }
        /// <summary>
        /// Every member is a no-op, so callbacks passed to Speak are never invoked and any flow
        /// waiting on them goes no further.
        /// </summary>
        public void Speak(SpeakVerb v, string text, Action callback)
        {
        }

        public void On做题完毕(bool success)
        {
        }

        public void On超人应招()
        {
        }

        public void ShowQuestion(Seq root)
        {
        }

        public void Show成语内容(Seq root)
        {
        }
    }

    public abstract class SolutionBase
    {
        public enum State
        {
            默认,
            做题中,
            正在思考应招,
            答题结束,
            正在显示答案,
        }

        /// <summary>
        /// Must be set before any Speak helper or start method runs. SolutionBase.Create leaves it
        /// unset, while VpSolution.Create assigns it.
        /// </summary>
        public ISgfSolutionUi UI;
        public SolutionBase Next;
        public SolutionBase Prev;
        public abstract SgfNode Node { get; }
        public abstract void On开始做题();
        public abstract void Click(XY xy);
        public abstract void DisplayAnswer();

        public static SolutionBase Create(SgfGame game)
        {
            // A 知识题 game returns before the loop; a game with no sequences leaves first null, so
            // null is returned.
            SolutionBase first = null, prev = null;
            if (game.Is知识题) return VpSolution.Create方案Core((SgfGameP)game);
            foreach (var seq in game.AllSeqs)
            {
                var sol = CreateCore(seq);
                if (first == null) first = sol;
                if (prev != null)
                {
                    prev.Next = sol;
                    sol.Prev = prev;
                }
                prev = sol;
            }
            return first;
        }
        static SolutionBase CreateCore(Seq seq)
        {
            switch (seq.项目)
            {
                case "围棋": return Wq.WpSolution.Create方案Core(seq);
                case "中象": return Xq.XpSolution.Create方案Core(seq);
                case "国象": return Yq.YpSolution.Create方案Core(seq);
                default: throw Gbl.Exception();
            }
        }
        Seq Seq { get { return this.Node.Seq; } }

        /// <summary>
        /// Falls back to the next node's comment only when that node is a standard PASS move that
        /// ends the line. For a node without a comment followed by such a final PASS, the PASS
        /// node's comment is returned.
        /// </summary>
        protected string GetComment考虑下一手PASS()
        {
            if (Node.Comment != null) return Node.Comment;
            if (!Node.HasNext || !Node.Next.IsStd) return null;
            if (!Node.Next.Xy.IsPass || Node.Next.HasNext) return null;
            return Node.Next.Comment;
        }
        protected void Sleep(float second, Action callback)
        {
            // The duration travels as text, formatted by float.ToString under the current culture.
            this.UI.Speak(SpeakVerb.Sleep, second.ToString(), callback);
        }
        protected void Speak(string text)
        {
            this.UI.Speak(SpeakVerb.Text, text, null);
        }
        protected void Speak(string text, Action callback)
        {
            this.UI.Speak(SpeakVerb.Text, text, callback);
        }
        protected void SpeakRk(string rk, string text, Action callback)
        {
            // The sound id and the text are packed into one "rk,text" string.
            this.UI.Speak(SpeakVerb.Rk, rk + "," + text, callback);
        }

        /// <summary>
        /// Prefers the sound with its text, falls back to the text alone, and throws when neither
        /// QSnd nor Q exists.
        /// </summary>
        protected void SpeakQuestion()
        {
            if (this.Seq.QSnd != null)
            {
                SpeakRk(this.Seq.QSnd, this.Seq.Q题目内容, null);
            }
            else if (this.Seq.Q != null)
            {
                Speak(this.Seq.Q题目内容);
            }
            else throw new SgfException("问答题没有指定题目文本！");
        }
        protected void SpeakMark()
        {
            if (this.Seq.Begin.Snd != null)
            {
                SpeakRk(this.Seq.Begin.Snd, this.Seq.Begin.Comment, null);
            }
            else if (this.Seq.Begin.Comment != null)
            {
                Speak(this.Seq.Begin.Comment);
            }
            else throw new SgfException("标记类型题目没有指定题目要求！");
        }
        /// <summary>
        /// Silence is allowed on other nodes; only the game root must carry a sound or a comment.
        /// </summary>
        protected virtual void SpeakComment()
        {
            if (Node.HasSnd)
            {
                SpeakRk(Node.Snd, Node.Comment, null);
            }
            else if (Node.HasComment)
            {
                Speak(Node.Comment);
            }
            else if (Node.IsGameRoot) throw new SgfException("根节点没有题目要求文本！");
        }
        /// <summary>
        /// Speaks only the first CRLF-separated line. When this node has no comment, it borrows
        /// from a following lone standard PASS node under the same condition GetComment考虑下一手PASS
        /// uses.
        /// </summary>
        protected void SpeakComment_仅第一段落()
        {
            string s = Node.Comment;
            if (s == null)
            {
                if (Node.HasNext && Node.Next.IsStd && Node.Next.Xy.IsPass && Node.Next.Next == null)
                {
                    if (Node.Next.Snd != null || Node.Next.HasComment)
                    {
                        s = Node.Next.Comment;
                        if (s != null)
                        {
                            var ss = s.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                            s = ss[0];
                        }
                        if (Node.Next.Snd != null)
                        {
                            SpeakRk(Node.Next.Snd, s, null);
                        }
                        else if (s != null)
                        {
                            Speak(s);
                        }
                    }
                }
            }
            else
            {
                var ss = s.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                s = ss[0];
                if (Node.HasSnd) { SpeakRk(Node.Snd, s, null); return; }
                if (Node.HasComment) { Speak(s); return; }
            }
            // Reached when nothing came from the node's own comment, or when neither flag is set;
            // such a node must not be the root.
            Gbl.Assert(!Node.IsRoot);
        }
        public virtual void Dispose() { }
    }

    public abstract class VpSolution : SolutionBase
    {
        /// <summary>
        /// A SgfException raised during creation or start is spoken as 题目错误 and null is returned;
        /// other exceptions propagate.
        /// </summary>
        public static VpSolution Create(SgfVp game, ISgfSolutionUi ui)
        {
            try
            {
                var sol = Create方案Core(game);
                sol.UI = ui;
                // _Node is assigned only here, so a VpSolution returned by SolutionBase.Create has
                // neither a node nor a UI yet.
                sol._Node = game.Root;
                sol.On开始做题();
                return sol;
            }
            catch (SgfException ex)
            {
                ui.Speak(SpeakVerb.题目错误, ex.Message, null);
                return null;
            }
        }

        public static VpSolution Create方案Core(SgfGameP game)
        {
            if (game.Q == null) throw new SgfException("问答题未指定题目内容！");
            // The first Q value must hold exactly one '$', separating the question text from the
            // answer.
            var parts = game.Q.Vals[0].Split('$');
            if (parts.Length != 2) throw new SgfException("问答题未指定答案！");
            string ans = parts[1];
            int count = game.Q.Vals.Count;
            if (ans.In("Y", "N"))
            {
                if (count > 1) throw new SgfException("判断题不应指定选择项！");
                return new 问答题方案();
            }
            else if (ans.In("A", "B", "C", "D"))
            {
                // Choice answers need enough values: A or B needs 3, C needs 4, D needs 5. For
                // example, answer C with only 3 values throws.
                if (count < 3 || ans == "C" && count < 4 || ans == "D" && count < 5)
                    throw new SgfException("选择题未指定足够的选择项！");
                return new 问答题方案();
            }
            throw new SgfException("不可识别的问答题答案选项：" + parts[1]);
        }

        private SgfNode _Node;
        public override SgfNode Node { get { return this._Node; } }

        protected SgfVp Game { get { return this.Node.Game as SgfVp; } }

        protected void DisplayAnswer_Callback()
        {
        }

        /// <summary>
        /// Every branch passes UI.On做题完毕 as the speech callback, so the UI is told only after
        /// speaking ends. On success a node with sound but no comment still gets the generic 答题成功
        /// cue, and on failure the root's own comment is never used.
        /// </summary>
        public virtual void On做题完毕(bool success)
        {
            if (success)
            {
                if (this.Node.HasComment)
                {
                    if (this.Node.HasSnd)
                    {
                        SpeakRk(this.Node.Snd, this.Node.Comment, () => this.UI.On做题完毕(success));
                    }
                    else
                    {
                        Speak(this.Node.Comment, () => this.UI.On做题完毕(success));
                    }
                }
                else
                {
                    this.UI.Speak(SpeakVerb.答题成功, null, () => this.UI.On做题完毕(success));
                }
            }
            else
            {
                if (!Node.IsRoot && (Node.HasComment || Node.HasSnd))
                {
                    if (this.Node.HasSnd)
                    {
                        SpeakRk(this.Node.Snd, this.Node.Comment, () => this.UI.On做题完毕(success));
                    }
                    else
                    {
                        Speak(this.Node.Comment, () => this.UI.On做题完毕(success));
                    }
                }
                else
                {
                    this.UI.Speak(SpeakVerb.答题失败, null, () => this.UI.On做题完毕(success));
                }
            }
        }

        public class 问答题方案 : VpSolution
        {
            /// <summary>
            /// An explicit A value wins. Otherwise Y and N get fixed sentences, and any other
            /// answer is embedded, so "B" gives 正确的答案是B。
            /// </summary>
            public static string Get答案文本(SgfVp root)
            {
                if (root.A != null) return root.A;
                switch (root.Q答案)
                {
                    case "Y": return "这题的答案是正确的。";
                    case "N": return "这题的答案是错误的。";
                    default: return "正确的答案是" + root.Q答案 + "。";
                }
            }

            public override void On开始做题()
            {
                this.SpeakQuestion();
                // Game is the node's game cast with as, so it is null when that game is not an
                // SgfVp.
                this.UI.ShowQuestion(Game);
            }

            /// <summary>
            /// Click ignores board input for this solution.
            /// </summary>
            public override void Click(XY xy)
            {
            }

            public override void DisplayAnswer()
            {
                // Status is set before speaking, and DisplayAnswer_Callback is empty, so nothing
                // runs after the answer is spoken.
                this.UI.Status = SolutionBase.State.正在显示答案;
                this.Speak(Get答案文本(Game), DisplayAnswer_Callback);
            }
        }
    }
}
