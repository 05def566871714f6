/*
 * Builds and runs the solution objects for the sequences of an SGF problem game. Create gets a
 * chain of solutions, linked through Next, from SolutionBase.Create and gives each one the same
 * UI. Create方案Core checks a sequence's begin node according to its TYPE and returns the matching
 * nested subclass. Every solution reads its node, board, sequence and game live through UI.Mng.
 * When a sequence succeeds, control passes to Next only after Mng.SetSeq(Seq.Next), so the
 * manager's current sequence must match the solution that is running. Progress is shared through
 * UI.Status, which the finish and answer methods check and set.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using BelsaVo.Svg;
using BelsaVo.Wf;

#endregion

namespace BelsaVo.Sgf.Wq
{
    /// <summary>
    /// UI contract that a solution needs: the mark layer it draws on and the sequence manager it
    /// reads all game state from.
    /// </summary>
    public interface IWpSolutionUi : ISgfSolutionUi
    {
        BelsaVo.Svg.BoardElmBase.MarkElm Marks { get; }
        SeqMngW Mng { get; }
    }

    public abstract class WpSolution : SolutionBase
    {
        /// <summary>
        /// Point of the wrong click that ended the attempt, or XY.Pass when there is none. On开始做题
        /// resets it and On做题失败显示FORBID sets it. The failure speech and CreateAnswerFlags both read
        /// it.
        /// </summary>
        public XY 答题错误时Forbid的位置;

        #region Create , CreateCore

        /// <summary>
        /// Every link in the chain is cast to WpSolution, so SolutionBase.Create must produce only
        /// WpSolution subclasses. An SgfException is spoken as a problem error and turned into a
        /// null result, so callers must handle null. Any other exception still propagates.
        /// </summary>
        public static WpSolution Create(SgfGame game, IWpSolutionUi ui)
        {
            try
            {
                var result = (WpSolution)SolutionBase.Create(game);
                for (var p = result; p != null; p = (WpSolution)p.Next) p.UI = ui;
                ui.Status = State.默认;
                return result;
            }
            catch (SgfException ex)
            {
                ui.Speak(SpeakVerb.题目错误, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Rejects a malformed sequence with an SgfException before a solution is built. The
        /// message reaches the player through Create.
        /// </summary>
        internal static WpSolution Create方案Core(Seq seq)
        {
            SgfNode node = seq.Begin;
            switch (seq.TYPE)
            {
                case "走子题":
                case "死活题":
                    if (node.Comment == null) throw new SgfException("走子方案未指定题目要求！");
                    if (!node.HasNext)
                        throw new SgfException("走子方案未指定后续着手！");
                    // With AutoAnswer on, at least one standard next move must pass IsCorrectMove,
                    // or the computer would have no correct line to follow.
                    if (seq.AutoAnswer && node.Nexts.Where(n => n.IsStd).All(n => !走子方案.IsCorrectMove(n)))
                        throw new SgfException("走子方案未指定正解着手！通常情况下，最后一手为黑棋时表示正解。");
                    return new 走子方案();

                case "标记题":
                    if (node.Comment == null) throw new SgfException("标记方案未指定题目要求！");
                    if (node.Prop<SgfM>() == null) throw new SgfException("标记方案未在棋盘上标注标记！");
                    return new 标记方案();

                case "问答题":
                    if (seq.Q == null) throw new SgfException("问答题未指定题目内容！");
                    // Example: Vals[0] = "text$B" splits into two parts and gives the answer "B".
                    // No '$', or more than one, gives a length other than 2 and fails.
                    string[] splt = seq.Q.Vals[0].Split('$');
                    if (splt.Length != 2) throw new SgfException("问答题未指定答案！");
                    var ans = splt[1];
                    var valCount = seq.Q.Vals.Count;
                    if (ans.In("Y", "N"))
                    {
                        if (valCount > 1) throw new SgfException("判断题不应指定选择项！");
                    }
                    else if (ans.In("A", "B", "C", "D"))
                    {
                        // Required counts: A or B needs at least 3 values, C needs 4 and D needs
                        // 5. Y and N allow only Vals[0].
                        if (valCount < 3 || (ans == "C" && valCount < 4) || (ans == "D" && valCount < 5))
                            throw new SgfException("选择题未指定足够的选择项！");
                    }
                    else throw new SgfException("不可识别的问答题答案选项：" + splt[1]);
                    return new 问答题方案();

                case "成语":
                    return new 成语方案();

                case "课件":
                    return new 课件方案();

                default:
                    throw new SgfException("不可识别的解决方案：" + seq.TYPE);
            }
        }

        #endregion

        #region 属性

        /// <summary>
        /// The cast depends on Create having assigned an IWpSolutionUi to every link in the chain.
        /// </summary>
        protected IWpSolutionUi UI
        {
            get { return (IWpSolutionUi)base.UI; }
            set { base.UI = value; }
        }

        protected BoardElmBase.MarkElm Marks
        {
            get { return UI.Marks; }
        }

        protected SeqMngW Mng
        {
            get { return UI.Mng; }
        }

        /// <summary>
        /// Like Node, Board and Seq, this is read through Mng on every access, so it follows
        /// Mng.GotoNext, DoInva and SetSeq without caching.
        /// </summary>
        protected SgfWp Game
        {
            get { return (SgfWp)Mng.Game; }
        }

        protected Seq Seq
        {
            get { return Mng.Seq; }
        }

        public override SgfNode Node
        {
            get { return Mng.Node; }
        }

        protected StoneBoard Board
        {
            get { return Mng.Board; }
        }
        public bool 电脑自动应招
        {
            get { return Game.AutoAnswer; }
        }

        #endregion

        #region 方法

        /// <summary>
        /// Throws when the current node has no next. With auto answer on, it prefers nexts that
        /// pass IsCorrectMove. If none does, or auto answer is off, it picks from all nexts.
        /// </summary>
        public SgfNode 随机返回下一个应手()
        {
            if (!Node.HasNext)
                throw Gbl.Exception("不存在下一个应手");
            if (电脑自动应招)
            {
                var lr = new List<SgfNode>();
                foreach (var n in Node.Nexts)
                    if (走子方案.IsCorrectMove(n)) lr.Add(n);
                if (lr.Count > 0) return Gbl.Random1(lr);
            }
            return Gbl.Random1(Node.Nexts);
        }

        #region 显示答案

        /// <summary>
        /// Checks whether the move is legal on the live board and announces an illegal move with
        /// the point before returning false.
        /// </summary>
        protected bool CheckCanPlay(XY xy, ST st)
        {
            bool ret = Board.CanPlay(xy, st);
            if (!ret) UI.Speak(SpeakVerb.走子非法, xy.ToString());
            return ret;
        }
        /// <summary>
        /// Clears the previous forbid point so that the failure text and answer flags of a new
        /// attempt start empty.
        /// </summary>
        public override void On开始做题()
        {
            答题错误时Forbid的位置 = XY.Pass;
            UI.Status = State.做题中;
        }

        /// <summary>
        /// The call is ignored unless the status is 做题中. A failure, or a success on the last
        /// sequence, ends the whole problem. A success with a Next first switches Mng to the next
        /// sequence, because the Next solution reads Seq and Node through Mng.
        /// </summary>
        public virtual void On做题完毕(bool success)
        {
            if (UI.Status != State.做题中)
            {
                Gbl.Break(); return;
            }

            if (success == false || Next == null)
            {
                On做题完毕Core(success);
            }
            else
            {
                Mng.SetSeq(Seq.Next);
                Next.On开始做题();
            }
        }
        /// <summary>
        /// Status and answer flags are stored before speaking. UI.On做题完毕 runs only in the speech
        /// callback, so the UI is told the result after the speech.
        /// </summary>
        private void On做题完毕Core(bool success)
        {
            UI.Status = State.答题结束;
            Game.AnswerFlags = CreateAnswerFlags(success);
            if (success)
            {
                if (this is 走子方案 && Node.HasComment)
                {
                    if (Node.HasSnd)
                        SpeakRk(Node.Snd, Node.Comment, () => UI.On做题完毕(success));
                    else
                        Speak(Node.Comment, () => UI.On做题完毕(success));
                }
                else
                    UI.Speak(SpeakVerb.答题成功, null, () => UI.On做题完毕(success));
            }
            else
            {
                // The node comment explains a failure only away from the root, with no forbid
                // point, when a comment exists. Otherwise the generic failure verb is spoken, with
                // the forbid point's text if there is one.
                if (!Node.IsRoot && 答题错误时Forbid的位置.IsPass && Node.HasComment)
                    Speak(Node.Comment, () => UI.On做题完毕(success));
                else
                    UI.Speak(SpeakVerb.答题失败, 答题错误时Forbid的位置.IsPass ? null : 答题错误时Forbid的位置.ToString(), () => UI.On做题完毕(success));
            }
        }

        /// <summary>
        /// Success always yields "A". Failure yields "0:" followed by what Join collects with ',':
        /// first the points of the standard nodes from the root (move problems off the root only),
        /// then the forbid point if it is set.
        /// </summary>
        private string CreateAnswerFlags(bool success)
        {
            Str answerFlags;
            if (success)
            {
                return "A";
            }
            else
            {
                answerFlags = (string)null;
                if (this is 走子方案 && !Node.IsRoot)
                {
                    foreach (var n in Node.EnumFromRoot.Where(n => n.IsStd)) answerFlags.Join(n.Xy.ToString(), ",");
                }
                if (!答题错误时Forbid的位置.IsPass) answerFlags.Join(答题错误时Forbid的位置.ToString(), ",");
                return "0:" + (string)answerFlags;
            }
        }

        /// <summary>
        /// The mark and the field are set before On做题完毕, so the failure path can read the forbid
        /// point for its speech and flags.
        /// </summary>
        protected void On做题失败显示FORBID(XY xy)
        {
            Marks.SetMark("FORBID", xy);
            答题错误时Forbid的位置 = xy;
            On做题完毕(false);
        }
        /// <summary>
        /// Only switches the status. Subclasses call this first and then show their own answer.
        /// </summary>
        public override void DisplayAnswer()
        {
            UI.Status = State.正在显示答案;
        }

        /// <summary>
        /// A UI that implements ISgfSolutionUiWithAnswer draws the answer itself. Otherwise a black
        /// stone plus a GLAD mark is used.
        /// </summary>
        protected void ShowAnswerStone(XY xy)
        {
            if (UI is ISgfSolutionUiWithAnswer q)
                q.ShowAnswerStone(xy);
            else
            {
                UI.Stones.SetStone(xy, ST.黑);
                Marks.SetMark("GLAD", xy);
            }
        }
        /// <summary>
        /// A null mark removes the marks at the listed points. "AIR" gets a computed label, and any
        /// other key is set as a plain mark.
        /// </summary>
        protected void ShowAnswerMarks(IEnumerable<XY> list, string mark)
        {
            if (UI is ISgfSolutionUiWithAnswer answerUi)
                foreach (var xy in list) answerUi.ShowAnswerMark(xy, mark);
            else
            {
                foreach (var xy in list)
                {
                    if (mark == null) Marks.RemoveXy(xy);
                    else
                    {
                        if (mark == "AIR")
                        {
                            // Points that already carry a node mark whose key starts with 气 are
                            // skipped, so they are not labelled twice.
                            if (Node.OfType<SgfMark>().Any(m => m.Contains(xy) && m.Key.StartsWith("气"))) continue;
                            // Bit mask of the neighbours that hold the first player's colour: left
                            // 1, up 2, right 4, down 8. Example: up and right give 6 and the label
                            // "气$6". All four give 15, written as "气$F". Zero gives a plain "气".
                            int i = 0;
                            var fs = (ST)Node.Game.FirstPlayer;
                            ST s;
                            s = Board[xy.Lt]; if (s == fs) i++;
                            s = Board[xy.Up]; if (s == fs) i += 2;
                            s = Board[xy.Rt]; if (s == fs) i += 4;
                            s = Board[xy.Dn]; if (s == fs) i += 8;
                            if (i == 0) Marks.SetLB(xy, "气");
                            else Marks.SetLB(xy, "气$" + i.ToString("X"));
                        }
                        else Marks.SetMark(mark, xy);
                    }
                }
            }
        }

        /// <summary>
        /// Chains answer display through the sequences the same way On做题完毕 chains solving. The last
        /// sequence sets the status to 答题结束.
        /// </summary>
        protected void DisplayAnswer_Callback()
        {
            if (Next != null)
            {
                Mng.SetSeq(Seq.Next);
                Next.DisplayAnswer();
            }
            else
            {
                UI.Status = State.答题结束;
            }
        }



        #endregion

        #endregion

        #region class 标记方案

        /// <summary>
        /// Uses move-problem behaviour unchanged.
        /// </summary>
        public class 默认方案 : 走子方案
        {
        }

        #region class 走子方案 : WpSolution

        /// <summary>
        /// Move problem: the player's clicks must follow standard next nodes of the tree, and the
        /// computer may play the replies.
        /// </summary>
        public class 走子方案 : WpSolution
        {
            /// <summary>
            /// Recursive check over standard nodes. A leaf is correct when the first player made
            /// it. A first-player move is correct only if every standard reply stays correct, and
            /// an opponent move is correct if any standard continuation is. Example: a first-player
            /// move with two replies, each followed by a first-player leaf, is correct. With no
            /// standard nexts, All returns true and Any returns false.
            /// </summary>
            public static bool IsCorrectMove(SgfNode node)
            {
                Gbl.Assert(node.IsStd);
                if (!node.HasNext) return node.Std.Color == node.Game.FirstPlayer;
                var nnds = node.Nexts.Where(n => n.IsStd);
                if (node.Std.Color == node.Game.FirstPlayer)
                {
                    return nnds.All(IsCorrectMove);
                }
                else
                {
                    return nnds.Any(IsCorrectMove);
                }
            }

            /// <summary>
            /// Depth-first search that yields the leaf nodes at the ends of all lines made only of
            /// correct standard moves.
            /// </summary>
            public static IEnumerable<SgfNode> Enum所有正解的最后一手(SgfNode parent)
            {
                foreach (SgfNode n in parent.Nexts.Where(n => n.IsStd && IsCorrectMove(n)))
                {
                    if (!n.HasNext)
                        yield return n;
                    else
                        foreach (var item in Enum所有正解的最后一手(n))
                            yield return item;
                }
            }


            private bool Is入门阶段前 => false;

            /// <summary>
            /// With ko allowed, the comment goes through the ko-specific verbs, with Snd in front
            /// when present. Otherwise the comment is spoken normally.
            /// </summary>
            public override void On开始做题()
            {
                base.On开始做题();

                if (Game.AllowKo)
                {
                    if (Node.HasSnd)
                        UI.Speak(SpeakVerb.Rk允许劫, Node.Snd + "," + Node.Comment);
                    else
                        UI.Speak(SpeakVerb.Text允许劫, Node.Comment);
                }
                else
                    SpeakComment();
            }

            /// <summary>
            /// Legality is checked for the root's next colour, not the current node's.
            /// SingleOrDefault throws if two standard nexts share the point. A click that matches
            /// no next fails at once and marks the point.
            /// </summary>
            public override void Click(XY xy)
            {
                if (Game.Root.NextColor != Game.FirstPlayer)
                {
                    if (电脑自动应招) return;
                }
                if (!CheckCanPlay(xy, (ST)Game.Root.NextColor)) return;
                var fn = Node.Nexts.SingleOrDefault(n => n.IsStd && n.Xy == xy);
                if (fn != null)
                {
                    Mng.GotoNext(fn);
                    UI.Speak(SpeakVerb.StoneSound);

                    // The line ends right after the player's move, which counts as solved.
                    if (Node.Next == null)
                    {
                        if (Is入门阶段前) Marks.SetMark("GLAD", xy);
                        On做题完毕(true);
                    }
                    else
                    {
                        // The only remaining node is a final pass. Mng steps onto it, and
                        // IsCorrectMove on that pass leaf then depends only on its colour. With
                        // auto answer on, this always counts as a failure.
                        if (Node.Next.Xy.IsPass && Node.Next.Next == null)
                        {
                            Mng.GotoNext(Node.Next);
                            if (电脑自动应招 || !IsCorrectMove(Node))
                            {
                                if (Is入门阶段前) Marks.SetMark("SAD", xy);
                                On做题完毕(false);
                            }
                            else
                            {
                                if (Is入门阶段前) Marks.SetMark("GLAD", xy);
                                On做题完毕(true);
                            }
                        }
                        else
                        {
                            SpeakComment();

                            // The status moves to 正在思考应招 before the UI is asked to produce the
                            // computer's reply.
                            if (电脑自动应招)
                            {
                                UI.Status = State.正在思考应招;
                                UI.On超人应招();
                            }
                        }
                    }
                }
                else
                {
                    On做题失败显示FORBID(xy);
                }
            }



            /// <summary>
            /// Plays the computer's reply. If the line ends on the computer's move, the attempt
            /// fails. A standard pass as the next node is consumed and counts as success, and the
            /// assert requires that pass to end the line.
            /// </summary>
            public void Do超人应招下一手()
            {
                var n = 随机返回下一个应手();

                Mng.GotoNext(n);
                UI.Speak(SpeakVerb.StoneSound);

                UI.Status = State.做题中;
                if (Node.Next == null) //这是真正纯粹的答题结束标识结点。
                {
                    if (Is入门阶段前) Marks.SetMark("GLAD", Node.Xy);
                    On做题完毕(false);
                }
                else
                {
                    if (Node.Next.IsStd && Node.Next.Xy.IsPass)
                    {
                        Mng.GotoNext();
                        Gbl.Assert(Node.Next == null);
                        On做题完毕(true);
                    }
                    else
                    {
                        if (Node.HasComment)
                        {
                            if (Node.HasSnd)
                                UI.Speak(SpeakVerb.Rk, Node.Snd + "," + Node.Comment);
                            else
                                UI.Speak(SpeakVerb.Text, Node.Comment);
                        }
                    }
                }
            }

            /// <summary>
            /// Stays -1 until the first answer display picks a random first move. Later displays
            /// cycle through the choices. Example: with 3 choices and a first pick of 1, the next
            /// displays use 2, 0, then 1.
            /// </summary>
            public int DisplayAnswerPos { get; set; } = -1;
            /// <summary>
            /// Resets the board to Seq.Begin, plays the first answer move in rotation and the rest
            /// at random, each 0.5 apart. It then speaks Seq.A, or else the node comment, or else a
            /// fixed text.
            /// </summary>
            public override void DisplayAnswer()
            {
                base.DisplayAnswer();

                Mng.DoInva(Seq.Begin,null);

                第一手顺序显示正解着法(() =>
                {
                    var ans = Seq.A ?? Node.Comment ?? "这是正确的着法。";
                    if (Seq.ASnd != null)
                        SpeakRk(Seq.ASnd, ans, () => DisplayAnswer_Callback());
                    else
                        Speak(ans, () => DisplayAnswer_Callback());
                });
            }

            /// <summary>
            /// Only the first move rotates through DisplayAnswerPos. The moves after it are chosen
            /// by 随机显示正解着法.
            /// </summary>
            private void 第一手顺序显示正解着法(Action callback)
            {
                var next = 顺序返回一个正解着手();
                if (next == null)
                {
                    Gbl.Call(callback);
                    return;
                }

                Sleep(0.5f, () =>
                {
                    Mng.GotoNext(next);
                    随机显示正解着法(callback);
                });
            }

            /// <summary>
            /// With auto answer on, only moves that pass IsCorrectMove are offered. Otherwise every
            /// standard next is offered. With one candidate, it is taken directly.
            /// </summary>
            private SgfNode 顺序返回一个正解着手()
            {
                var s = new List<SgfNode>();
                foreach (var n in Node.Nexts.Where(n => n.IsStd))
                {
                    if (!电脑自动应招 || IsCorrectMove(n))
                        s.Add(n);
                }
                SgfNode node;
                if (s.Count <= 1) node = s[0];
                else
                {
                    if (DisplayAnswerPos < 0) node = s[DisplayAnswerPos = Gbl.Rand(s.Count)];
                    else
                    {
                        if (++DisplayAnswerPos >= s.Count) DisplayAnswerPos = 0;
                        node = s[DisplayAnswerPos];
                    }
                }
                return node;
            }

            /// <summary>
            /// Repeats through Sleep callbacks, one move per 0.5 delay, until no move is returned.
            /// Then it calls callback.
            /// </summary>
            private void 随机显示正解着法(Action callback)
            {
                var next = 随机返回一个正解着手();
                if (next == null)
                {
                    Gbl.Call(callback);
                    return;
                }

                Sleep(0.5f, () =>
                {
                    Mng.GotoNext(next);
                    随机显示正解着法(callback);
                });
            }
            private SgfNode 随机返回一个正解着手()
            {
                var s = new List<SgfNode>();
                foreach (var n in Node.Nexts.Where(n => n.IsStd))
                {
                    if (!电脑自动应招 || IsCorrectMove(n))
                        s.Add(n);
                }
                SgfNode node = Gbl.Random1(s);
                return node;
            }
        }

        #endregion

        #region class 标记方案 : WpSolution

        /// <summary>
        /// Marking problem: the correct points come from the SgfM property on the sequence's begin
        /// node.
        /// </summary>
        public class 标记方案 : WpSolution
        {
            private SgfM Prop
            {
                get { return Seq.Begin.Prop<SgfM>(); }
            }

            /// <summary>
            /// The wording depends on whether all correct points lie on stones, and on whether
            /// there is at most one point.
            /// </summary>
            private string Def答案文本
            {
                get
                {
                    if (Prop.Is都位于棋子上(Board))
                    {
                        return Prop.正确位置.Count() <= 1 ? "这个棋子是正解。" : "这些棋子是正解。";
                    }
                    else
                    {
                        return Prop.正确位置.Count() <= 1 ? "这个位置是正解。" : "这些位置是正解。";
                    }
                }
            }
            public override void On开始做题()
            {
                base.On开始做题();
                创建字母标记();
                SpeakMark();
            }

            /// <summary>
            /// Runs only when wrong positions are defined. The correct and wrong points are
            /// shuffled together by random keys and given letters from 'A'. On a stone, every
            /// listed unmarked point in the same string gets the same letter. Example: shuffled [p,
            /// q, r] with p and r in one string gives p and r "A" and q "B". Points that already
            /// have a mark are dropped.
            /// </summary>
            private void 创建字母标记()
            {
                if (!Prop.Is定义错误位置)
                    return;

                var label = 'A';
                var lr = Prop.正确位置.Union(Prop.错误位置).OrderBy(c => Gbl.Rand(int.MaxValue)).ToList();


                while (lr.Count > 0)
                {
                    XY xy = lr[0];
                    if (Marks[xy] != null)
                        lr.RemoveAt(0);
                    else
                    {
                        if (Board[xy].IsStone)
                        {
                            var ary = Board.CreateStrn(xy).Where(c => lr.Contains(c) && Marks[c] == null).ToArray();
                            foreach (var pos in ary)
                            {
                                Marks.SetLB(pos, label.ToString());
                                lr.Remove(pos);
                            }
                        }
                        else
                        {
                            Marks.SetLB(xy, label.ToString());
                            lr.RemoveAt(0);
                        }
                        label++;
                    }
                }
            }

            /// <summary>
            /// Shows the correct points with the property's MarkKey. It then speaks Seq.A, or the
            /// default text if Seq.A is not set.
            /// </summary>
            public override void DisplayAnswer()
            {
                base.DisplayAnswer();
                ShowAnswerMarks(Prop.正确位置, Prop.MarkKey);
                string ans = Seq.A ?? Def答案文本;
                if (Seq.ASnd == null)
                    Speak(ans, () => DisplayAnswer_Callback());
                else
                    SpeakRk(Seq.ASnd, ans, () => DisplayAnswer_Callback());
            }
        }
        #endregion

        #region class 问答题方案 : WpSolution

        /// <summary>
        /// Question problem: the board is not used, and the question is shown through the UI.
        /// </summary>
        public class 问答题方案 : WpSolution
        {
            /// <summary>
            /// An explicit Seq.A wins. Y and N get fixed sentences, and any other answer letter is
            /// put into a sentence.
            /// </summary>
            public static string Get答案文本(Seq seq)
            {
                if (seq.A != null) return seq.A;
                switch (seq.Q答案)
                {
                    case "Y":
                        return "这题的答案是正确的。";
                    case "N":
                        return "这题的答案是错误的。";
                    default:
                        return "正确的答案是" + seq.Q答案 + "。";
                }
            }

            public override void On开始做题()
            {
                base.On开始做题();
                SpeakQuestion();
                UI.ShowQuestion(Seq);
            }
            public override void Click(XY xy)
            {
            }


            public override void DisplayAnswer()
            {
                base.DisplayAnswer();
                Speak(Get答案文本(Seq), () => DisplayAnswer_Callback());
            }

        }

        #endregion

        #region class 成语方案 : WpSolution

        /// <summary>
        /// Idiom item: the content is shown through the UI and board clicks are ignored.
        /// </summary>
        public class 成语方案 : WpSolution
        {
            public override void On开始做题()
            {
                base.On开始做题();
                UI.Show成语内容(Seq);
            }
            public override void Click(XY xy)
            {
            }


            public override void DisplayAnswer()
            {
                base.DisplayAnswer();
                var ans = (Str)("这两个成语的释义如下：\r\n" + Seq.Idiom.答案文本);
                Speak(ans, () => DisplayAnswer_Callback());
            }

        }

        #endregion

        #region class 课件方案 : WpSolution

        /// <summary>
        /// Courseware player: it steps through nodes on a timeline measured against each node's
        /// StartTime and Duration, and plays node sounds as it goes.
        /// </summary>
        public class 课件方案 : WpSolution, IUpdate
        {
            private BelsaVo.Wf.PageMng Page = null;
            private int 播放倍速 = 1;
            public bool IsPlaying { get; protected set; }
            public bool IsPause { get; private set; }
            private SgfNode playingSndNode;

            private float _CurrentPosition;

            /// <summary>
            /// Values above Duration are clamped. JumpTo runs before the field is stored so that it
            /// can compare the target with the old position.
            /// </summary>
            public int CurrentPosition
            {
                get { return (int)_CurrentPosition; }
                set
                {
                    var v = (value > Duration) ? Duration : value;
                    JumpTo(v);
                    _CurrentPosition = v;
                }
            }
            public int Duration { get; private set; }

            /// <summary>
            /// Playing from the end restarts at the root. A pending sound node resumes its sound.
            /// </summary>
            public void Play()
            {
                IsPlaying = true;
                IsPause = false;
                播放倍速 = 1;
                if (_CurrentPosition == Duration)
                {
                    Mng.DoInva(Game.Root);
                    _CurrentPosition = Game.Root.StartTime;
                }
                if (playingSndNode != null)
                    Page.Snd.SpeakItem(Page.Res.Read8<ResSndItem>(playingSndNode.Snd));
            }
            public void Stop()
            {
                播放倍速 = 1;
                IsPlaying = false;
                IsPause = false;
                Page.Snd.Stop();
            }

            /// <summary>
            /// Does nothing while stopped or in a variation. The position grows by elapsed × 10 ×
            /// speed, so 0.05 at speed 1 adds 0.5. At most one node is entered per call. On the
            /// last node, reaching its end clamps the position, stops playback and reports success.
            /// </summary>
            public void OnUpdate(float elapsed)
            {
                if (!IsPlaying || Node.InVariation) return;

                _CurrentPosition += elapsed * 10 * 播放倍速;

                SgfNode next = Node;
                SgfNode keepNext = Node.Next;

                if (keepNext == null)
                {
                    if (_CurrentPosition >= next.StartTime + next.Duration)
                    {
                        _CurrentPosition = next.StartTime + next.Duration;
                        Stop();
                        On做题完毕(true);
                    }
                }
                else
                {
                    if (_CurrentPosition >= keepNext.StartTime)
                    {
                        Mng.GotoNext(Node.Next);
                        if (keepNext.Snd != null)
                        {
                            playingSndNode = keepNext;
                            Page.Snd.SpeakItem(Page.Res.Read8<ResSndItem>(playingSndNode.Snd));
                        }
                    }
                }
            }
            /// <summary>
            /// A backward jump first resets to the root. The loop then steps forward until the
            /// node's end reaches the target, and JumpToCore seeks the sound.
            /// </summary>
            private void JumpTo(float position)
            {
                if (position == _CurrentPosition)
                    return;

                if (position < _CurrentPosition)
                    Mng.DoInva(Node.Game.Root);

                // 向后跳转过程中尝试执行标记；
                var sn = Node;
                while (sn.StartTime + sn.Duration < position)
                {
                    sn = Node.Next;
                    Mng.GotoNext(Node.Next);
                }

                JumpToCore(position);
            }

            /// <summary>
            /// Walks back to the nearest node with a sound, stopping at the root. Example: a sound
            /// node starting at 30 and a target of 42 give spos 12, so the sound position is set to
            /// 1200 if 12 is inside Duration10. Otherwise no sound node is kept.
            /// </summary>
            private void JumpToCore(float position)
            {
                var p = Node;
                while (!p.HasSnd && !p.IsRoot) p = p.Prev;

                // 跳转到指定position播放语音；
                if (p.HasSnd)
                {
                    playingSndNode = p;
                    var sndIt = Page.Res.Read8<ResSndItem>(playingSndNode.Snd);

                    var spos = position - playingSndNode.StartTime;
                    if (spos >= 0 && spos < (sndIt.Data.Duration10))
                    {
                        sndIt.Data.CurrentPosition = (int)(spos * 100);
                    }
                    else
                    {
                        playingSndNode = null;
                    }
                }
            }

            /// <summary>
            /// 单步前进、播放中步进或者路数改变时调用
            /// </summary>
            public void OnNext(SgfNode next = null)
            {
                // A manual step while stopped moves the position to the start of the new node.
                if (!IsPlaying && next != null)
                    _CurrentPosition = next.StartTime;

                //因为历史动画可能会删除某些步，所以在任何步进后都需要重新计算总时间；
                if (Mng.IsModified) Duration = Game.TotalDuration;
            }

            /// <summary>
            /// Binds the animator so that OnUpdate receives frame updates, starts playback and
            /// requests a redraw.
            /// </summary>
            public override void On开始做题()
            {
                base.On开始做题();
                Page.Animator.Bind(Page.Owner, this);
                Play();
                Page.Owner.Invalidate();
            }
            public override void Click(XY xy)
            {
            }


            /// <summary>
            /// Shows no answer and leaves the status unchanged, because the base method is not
            /// called.
            /// </summary>
            public override void DisplayAnswer()
            {
            }
        }

        #endregion
        #endregion
    }
}
