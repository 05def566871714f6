/*
 * Keeps a Go position on top of BoardBase and applies game-record nodes to it. PlayNode replays
 * stone and setup properties. CreateMove and PlayStd place a stone, take dead neighbouring groups
 * off and record a single-stone ko, and UndoMove reverses a CreateMove. Liberty and life checks
 * are recursive flood fills that share two scratch fields, tst (the colour being filled) and gTmp
 * (the points reached), so each IsDead or CalcAir call overwrites the previous result and callers
 * read gTmp straight after it. Legality checks and ko probes place a stone briefly and then take
 * it back, so nothing else may read the board while they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace BelsaVo.Dortatix.Wq
{
    /// <summary>围棋的棋盘面，是一个二维机理.</summary>
    public class StoneBoard : BoardBase
    {
        /// <summary>
        /// Replays every node from the root down to node onto a fresh board of the game's size,
        /// then reads one point; a null node gives the empty stone.
        /// </summary>
        public static ST GetStoneFromSequence(Node node, XY xy)
        {
            if (node == null) return ST.空;
            StoneBoard board = new StoneBoard(node.Game.Size);
            node.EnumFromRoot.ForEach(n => board.PlayNode(n));
            return board[xy];
        }

        public StoneBoard(int size) : base(size) { }
        public StoneBoard(Node node)
            : this(node.Game.Size)
        {
            // Builds the position at node by replaying the path from the root in order.
            node.EnumFromRoot.ForEach(PlayNode);
        }
        /// <summary>
        /// The base constructor copies the points and the ko point; KoStatus is copied here because
        /// it belongs only to this class.
        /// </summary>
        public StoneBoard(StoneBoard src) : base(src) { KoStatus = src.KoStatus; }

        /// <summary>
        /// A side result written by GetEnterStoneLib: whether the probed point is tied to a
        /// single-stone ko capture or is the ko point itself.
        /// </summary>
        public bool KoStatus;
        /// <summary>
        /// The colour that RecurDead and RecurAir treat as part of the group; it is set at the
        /// start of IsDead and CalcAir.
        /// </summary>
        private ST tst = ST.No;
        /// <summary>
        /// A scratch set of the points reached by the last flood fill; GetDeadEnemy, CreateMove,
        /// PlayStd and CalcAir(xy, air) read it right after IsDead or CalcAir, before another fill
        /// clears it.
        /// </summary>
        private Group gTmp = new Group();

        /// <summary>
        /// Places st at xy and returns a Move that UndoMove can reverse: the previous ko point goes
        /// into OrgKo, captured groups go into Prisoners and a new ko point goes into Ko. A pass
        /// only clears the ko, and the empty-stone branch takes a stone off and keeps its colour in
        /// Prisoners.St.
        /// </summary>
        public Move CreateMove(XY xy, ST st)
        {
            Gbl.Assert(st.IsStone);
            Move move = new Move(xy, st);
            if (st == ST.空)
            {
                ST oriSt = this[xy];
                Gbl.Assert(oriSt != ST.空);
                this[xy] = ST.空;
                move.Prisoners = new Group();
                move.Prisoners.St = oriSt;
            }
            else
            {
                move.OrgKo = Ko;
                // A ko lasts one move, so it is cleared before every placement, including a pass.
                Ko = XY.Pass;
                if (xy.IsPass) return move;
                if (this[xy].IsStone)
                    throw new DortatixException("非法走子：位置=" + xy + ",着手=" + st);
                this[xy] = st;
                move.Prisoners = GetDeadEnemy(xy);
                if (move.Prisoners != null)
                {
                    // This is checked while the prisoners are still on the board. A ko needs one
                    // captured stone, a placed stone with no liberty before the capture, and gTmp
                    // (filled by that IsDead) holding only the placed stone, so a capture made by
                    // a larger group is never a ko.
                    bool isKo = move.Prisoners.Count == 1 && IsDead(xy) && gTmp.Count == 1;//查提一子的所有规则。
                    if (isKo) move.Ko = move.Prisoners[0];
                    if (isKo) Ko = move.Ko;//只有棋子吃掉了对方才会形成劫、或，不会一上手就形成劫。
                    // Prisoners are removed only after the ko test, because removing them first
                    // would give the placed stone a liberty.
                    foreach (XY t in move.Prisoners) this[t] = ST.No;
                }
            }
            return move;
        }
        /// <param name="xy">落子的位置</param>
        /// <returns>被提取的对方的棋子。</returns>
        Group GetDeadEnemy(XY xy)
        {
            // Checks the four orthogonal neighbours of the stone just placed, and each opposing
            // neighbour whose group has no liberty adds that whole group, taken from gTmp. Returns
            // null rather than an empty group when nothing is captured.
            ST oppSt = this[xy].Opp;
            Group captures = new Group();
            for (int i = 0; i < 4; i++)
            {
                XY xyDir = xy.Dir(i);
                if (this[xyDir] != oppSt) continue;
                // A neighbour already inside a captured group is skipped, so a group that touches
                // the new stone twice is added only once.
                if (captures.IndexOf(xyDir) >= 0) continue;
                if (!IsDead(xyDir)) continue;
                foreach (XY xy2 in gTmp) captures.Add(xy2);
            }
            return captures.Count == 0 ? null : captures;
        }
        /// <summary>
        /// Replays a record move and, like CreateMove, places the stone, captures and marks a
        /// single-stone ko. OrgKo is not filled here, and an existing std.Move is reused with only
        /// its Prisoners and Ko written.
        /// </summary>
        public void PlayStd(WqStd std)
        {
            Ko = XY.Pass;
            XY xy = std.Xy;
            if (xy.IsPass)
            {
                if (std.Move == null) std.Move = new Move(std.Xy, (ST)std.Color);
                return;
            }
            if (this[xy].IsStone)
                throw new DortatixException(string.Format("非法走子：{0}", std));

            this[xy] = (ST)std.Color;
            Group prisoners = GetDeadEnemy(xy);
            if (std.Move == null) std.Move = new Move(std.Xy, (ST)std.Color);
            if (prisoners == null) return;
            // The same ko test as in CreateMove, done before the prisoners are removed.
            bool isKo = prisoners.Count == 1 && IsDead(xy) && gTmp.Count == 1;//查提一子的所有规则。
            std.Move.Prisoners = prisoners;
            foreach (XY t in prisoners) this[t] = ST.空;
            if (isKo)
                std.Move.Ko = Ko = prisoners[0];//只有棋子吃掉了对方才会形成劫、或，不会一上手就形成劫。
        }
        /// <summary>
        /// A setup property clears the ko. The HA key places black stones on the handicap points
        /// from Ext.EnumHandicaps, and any other key writes setup.St on each listed point.
        /// </summary>
        void PlaySetup(WqSetup setup)
        {
            Ko = XY.Pass;
            if (setup.Key == "HA")
                foreach (XY t in Ext.EnumHandicaps(Size, setup))
                    this[t] = ST.Black;
            else
                foreach (XY t in setup.Coors)
                    this[t] = setup.St;
        }
        public virtual void PlayNode(Node node)
        {
            // Properties are applied in node order; each one is tried as a WqStd first, and as a
            // WqSetup only when that returns false.
            foreach (IProp prop in node)
            {
                if (prop.RunAsType<WqStd>(PlayStd)) { }
                else if (prop.RunAsType<WqSetup>(PlaySetup)) continue;
            }
        }
        /// <summary>
        /// Reverses one CreateMove, so moves must be undone in reverse order on the same board. The
        /// point is cleared and the prisoners are refilled with the mover's opposite colour without
        /// checking what stands there.
        /// </summary>
        public void UndoMove(Move r)
        {
            if (r.Xy.IsPass)
            {
                Ko = r.OrgKo;
                return;
            }
            // A removal move is undone by putting back the colour kept in Prisoners.St.
            if (r.St == ST.空)
            {
                Gbl.Assert(r.Prisoners != null && (r.Prisoners.St == ST.黑 || r.Prisoners.St == ST.白));
                this[r.Xy] = r.Prisoners.St;
                return;
            }
            this[r.Xy] = ST.No;
            Ko = r.OrgKo;
            if (r.HasPrisoner)
            {
                ST oppSt = r.St.Opp;
                foreach (XY t in r.Prisoners) this[t] = oppSt;
            }
        }

        /// <summary>
        /// A flood fill over stones of colour tst that returns -1 at once when any empty point
        /// touches the group, and otherwise 0 after adding every group stone to gTmp. Because it
        /// stops at the first liberty, gTmp is complete only when the group is dead.
        /// </summary>
        int RecurDead(XY xy)
        {
            ST st = this[xy];
            if (st == ST.No) return -1;
            // Stones of other colours, walls and points already visited add nothing.
            if (st != tst || gTmp.IndexOf(xy) >= 0) return 0;
            gTmp.Add(xy);
            int sCount = 0;
            for (int i = 0; i < 4; i++)
            {
                int ri = RecurDead(xy.Dir(i));
                if (ri < 0) return -1;
                sCount += ri;
            }
            return sCount;
        }
        /// <summary>
        /// Counts the empty points that touch the group of colour tst. Group stones and counted
        /// empty points both go into gTmp, so an empty point shared by two stones counts once;
        /// opposing stones and walls count zero and are not recorded. For example, a lone stone
        /// away from the edge gives 4.
        /// </summary>
        int RecurAir(XY xy)
        {
            if (gTmp.IndexOf(xy) >= 0) return 0;
            ST st = this[xy];
            if (st.IsStone)
            {
                int sCount = 0;
                if (st == tst)
                {
                    gTmp.Add(xy);
                    for (int i = 0; i < 4; i++)
                        sCount += RecurAir(xy.Dir(i));
                }
                return sCount;
            }
            if (st == ST.Wall) return 0;
            gTmp.Add(xy);
            return 1;
        }
        /// <summary>
        /// True when the group containing xy has no empty neighbour; it works on any colour,
        /// including a stone placed only for a test.
        /// </summary>
        public bool IsDead(XY xy)
        {
            tst = this[xy];
            gTmp.Clear();
            int nAir = RecurDead(xy);
            return (nAir >= 0);
        }
        /// <summary>
        /// The fill starts from the four neighbours rather than from xy itself. For a stone it
        /// counts its group's liberties; for an empty xy it counts the empty orthogonal neighbours,
        /// because empty points are never expanded.
        /// </summary>
        public int CalcAir(XY xy)
        {
            tst = this[xy];
            gTmp.Clear();
            int nAir = 0;
            for (int i = 0; i < 4; i++) nAir += RecurAir(xy.Dir(i));
            return nAir;
        }
        /// <summary>
        /// After CalcAir, gTmp holds both group stones and liberties, so only the empty points are
        /// merged into air; the return value is the count from CalcAir, not air.Count.
        /// </summary>
        public int CalcAir(XY xy, Group air)
        {
            int nAir = CalcAir(xy);
            foreach (XY xyAir in gTmp)
            {
                if (this[xyAir] == ST.No)
                    air.Or(xyAir);
            }
            return nAir;
        }
        public Group CalcAirPos(XY xy)
        {
            Group airpos = new Group();
            CalcAir(xy, airpos);
            return airpos;
        }
        public int CalcAir(Strn s)
        {
            Group gAir = new Group();
            return CalcAir(s, gAir);
        }
        /// <summary>
        /// Collects the empty orthogonal neighbours of every point in s into air and returns
        /// air.Count, which also includes whatever air held before.
        /// </summary>
        public int CalcAir(Strn s, Group air)
        {
            foreach (XY xy in s)
            {
                for (int k = 0; k < 4; k++)
                {
                    XY xy2 = xy.Dir(k);
                    if (this[xy2] == ST.No) air.Or(xy2);
                }
            }
            return air.Count;
        }
        public Group CalcAirPos(Strn s)
        {
            Group airpos = new Group();
            CalcAir(s, airpos);
            return airpos;
        }

        public bool IsNearByStone(XY xy, ST st)
        {
            foreach (XY xy2 in xy.Dir4) if (this[xy2] == st) return true;
            return false;
        }
        /// <summary>
        /// True when any orthogonal neighbour is a stone of either colour whose group has exactly
        /// one liberty.
        /// </summary>
        public bool IsNearBy被打吃的棋子(XY xy)
        {
            foreach (XY xy2 in xy.Dir4)
            {
                if (this[xy2].IsStone)
                    if (CalcAir(CreateStrn(xy2)) == 1) return true;
            }
            return false;
        }
        /// <summary>
        /// The move rule for the capture game: besides being legal, a point must touch an opponent
        /// stone or a group in atari, and a pass is always allowed.
        /// </summary>
        public bool CanPlay吃子游戏_规则落子(XY xy, ST bw)
        {
            if (xy.IsPass) return true;  //pass是特例，比如你走到角上，必然dead，但是白送他一目
            if (!CanPlay(xy, bw)) return false;
            if (IsNearByStone(xy, bw.Opp)) return true;//可以吃子的点
            if (IsNearBy被打吃的棋子(xy)) return true;//可以被吃子的点.比如突然出现1气，就不会下。
            return false;
        }
        public XY Hint吃子游戏_规则落子(ColorType thinkingStone)//这是切磋演示方案，必须在此基础进行功力的打磨。
        {
            // Points next to a group in atari are added three times and points that only touch an
            // enemy stone are added once, so Gbl.Random1 sees the first kind as three entries;
            // with no candidate the hint is a pass.
            List<XY> lp = new List<XY>();//比分高，具有优先下的权利
            ST enemySt = ((ST)thinkingStone).Opp;
            foreach (XY xy in this)
            {
                if (!CanPlay(xy, (ST)thinkingStone)) continue;
                if (IsNearBy被打吃的棋子(xy))
                {
                    lp.Add(xy);
                    lp.Add(xy);//优先权就是多加一倍
                    lp.Add(xy);
                }
                else if (IsNearByStone(xy, enemySt)) lp.Add(xy);
            }
            return lp.Count == 0 ? XY.Pass : Gbl.Random1(lp);
        }
        public bool CanPlay(XY xy, ST bw)
        {
            return CanPlayEx(xy, bw) == null;
        }
        /// <summary>
        /// Returns null for a legal point and a message otherwise. The stone is placed for the
        /// test, and the point is reset to ST.No on every return path; a self-capture is allowed
        /// only when it also leaves an adjacent enemy group without liberties.
        /// </summary>
        public string CanPlayEx(XY xy, ST bw)
        {
            if (xy.IsPass) return null;
            if (this[xy] != ST.No) return "这个位置不能下子！";
            if (xy == Ko) return "这是违反规则的下法！";
            this[xy] = bw;

            if (IsDead(xy))
            {
                ST oppSt = bw.Opp;
                foreach (XY xy2 in xy.Dir4)
                {
                    if (this[xy2] == oppSt && IsDead(xy2))//只能提掉对方的子
                    {
                        this[xy] = ST.No;
                        return null;
                    }
                }
                this[xy] = ST.No;
                return "这里不能走棋！";//不能形成自杀着法
            }
            this[xy] = ST.No;
            return null;
        }
        /// <summary>创建与指定点起始的连通棋子组。</summary>
        public Strn CreateStrn(XY xy)
        {
            // Collects the orthogonally connected points that hold the same value as xy, which
            // also works for empty regions.
            Strn s = new Strn();
            s.St = this[xy];
            RecurCreateStrn(s, xy);
            return s;
        }
        public void CreateStrn(Strn s, XY xy)
        {
            s.St = this[xy];
            RecurCreateStrn(s, xy);
        }
        private void RecurCreateStrn(Strn s, XY xy)
        {
            s.Add(xy);
            for (int i = 0; i < 4; i++)
            {
                XY xyNext = xy.Dir(i);
                if (s.IndexOf(xyNext) >= 0) continue;
                if (this[xyNext] != s.St) continue;
                RecurCreateStrn(s, xyNext);
            }
        }
        /// <summary>
        /// A lazy depth-first version of CreateStrn that reads the board while yielding, so the
        /// board must not change before the enumeration ends.
        /// </summary>
        public IEnumerable<XY> StrnList(XY xy)
        {
            Strn s = new Strn();
            s.St = this[xy];
            Gbl.Assert(s.St != ST.空);
            return StrnListInternal(s, xy);
        }
        private IEnumerable<XY> StrnListInternal(Strn s, XY xy)
        {
            s.Add(xy);
            yield return xy;
            foreach (XY xyd in xy.Dir4)
            {
                if (s.Contains(xyd)) continue;
                if (this[xyd] != s.St) continue;
                foreach (XY xyNext in StrnListInternal(s, xyd))
                    yield return xyNext;
            }
        }

        /// <summary>
        /// Counts matches among directions 4 to 7 of XY.Dir; ByStone uses directions 0 to 3 and
        /// AroundStone uses all eight.
        /// </summary>
        public int DiagStone(XY xy, ST st)
        {
            int sum = 0;
            for (int i = 4; i < 8; i++)
            {
                if (this[xy.Dir(i)] == st) sum++;
            }
            return sum;
        }
        /// <summary>返回点xy周边有st的棋子数，考虑墙的因素。</summary>
        public int ByStoneWall(XY xy, ST st)
        {
            // Counts the edge as extra neighbours, using LineXY's (nearer line, farther line)
            // pair: a point not on the first line adds nothing, a corner adds 2 and any other
            // first-line point adds 1. On 19x19, (1,1) gives +2, (1,7) gives +1 and (2,5) gives
            // +0.
            int sum = ByStone(xy, st);
            XY l = LineXY(xy);
            if (l.x > 1) return sum;//非一路线，也非二路线，不用讨论。
            if (l.y == 1)//一路线，墙的影响特别大，要两倍考虑
                return sum + 2;
            return sum + 1;//二路线，墙的影响是一倍考虑。
        }
        public int ByStone(XY xy, ST st)
        {
            int sum = 0;
            for (int i = 0; i < 4; i++)
                if (this[xy.Dir(i)] == st) sum++;
            return sum;
        }
        public int AroundStone(XY xy, ST st)
        {
            int sum = 0;
            for (int i = 0; i < 8; i++)
                if (this[xy.Dir(i)] == st) sum++;
            return sum;
        }
        /// <summary>
        /// Tries st at xy on the live board, returns the liberties of the resulting group and then
        /// undoes the move. KoStatus is set only when the result is one liberty (true if the move
        /// was a ko capture) or when the point is illegal (true if it is the ko point); an occupied
        /// point returns 0 and leaves KoStatus unchanged.
        /// </summary>
        public int GetEnterStoneLib(XY xy, ST st)
        {
            if (this[xy] == ST.No)
            {
                if (CanPlay(xy, st))
                {
                    Move move = CreateMove(xy, st);
                    int nAir = CalcAir(xy);
                    if (nAir == 1)
                        KoStatus = move.Prisoners != null && move.Prisoners.Count == 1 && Ko == move.Prisoners[0];
                    UndoMove(move);
                    return nAir;
                }
                KoStatus = xy == Ko;
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// A point is a ko point for bw when it is the current ko. It also counts when all four
        /// neighbours are enemy stones or edge and playing there captures exactly one stone into a
        /// ko, leaving the new stone one liberty. The trial move is undone before returning.
        /// </summary>
        public bool IsKoPos(XY xy, ColorType bw)
        {
            if (this[xy] != ST.空) return false;
            if (Ko == xy) return true;

            ST oppSt = ((ST)bw).Opp;
            if (xy.Dir4.Select(c => this[c]).Any(st => st != oppSt && st != ST.边)) return false;
            Move move = CreateMove(xy, (ST)bw);
            bool isKo = CalcAir(xy) == 1 && move.Prisoners != null && move.Prisoners.Count == 1 && Ko == move.Prisoners[0];

            UndoMove(move);
            return isKo;
        }
        /// <summary>
        /// Probes every point for both colours, placing and removing stones while it runs.
        /// </summary>
        public bool Is局面存在劫争 { get { return this.Any(xy => IsKoPos(xy, ColorType.黑) || IsKoPos(xy, ColorType.白)); } }
        /// <summary>
        /// Mirrors column x with column Size1 - x for x up to Size/2; on 19x19, column 1 swaps with
        /// 19 and 9 swaps with 11, while column 10 stays put.
        /// </summary>
        public void SwapHorizental()
        {
            for (int x = 1; x <= Size / 2; x++)
            {
                for (int y = 1; y <= Size; y++)
                {
                    XY xy1 = new XY(x, y);
                    XY xy2 = new XY(Size1 - x, y);
                    ST t = this[xy1];
                    this[xy1] = this[xy2];
                    this[xy2] = t;
                }
            }
        }
        /// <summary>
        /// The same mirroring applied to rows, swapping y with Size1 - y.
        /// </summary>
        public void SwapVertical()
        {
            for (int x = 1; x <= Size; x++)
            {
                for (int y = 1; y <= Size / 2; y++)
                {
                    XY xy1 = new XY(x, y);
                    XY xy2 = new XY(x, Size1 - y);
                    ST t = this[xy1];
                    this[xy1] = this[xy2];
                    this[xy2] = t;
                }
            }
        }
        /// <summary>
        /// A debugger view with one string per row, drawing black and white stones with their
        /// symbols and every other value as a dot.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        private List<string> _Debug棋盘数据
        {
            get
            {
                List<string> lines = new List<string>();
                for (int y = 1; y <= this.Size; y++)
                {
                    string line = null;
                    for (int x = 1; x <= this.Size; x++)
                    {
                        ST st = this[x, y];
                        if (st.IsBlack) { line += "✪"; continue; }
                        if (st.IsWhite) { line += "○"; continue; }
                        if (y == 1) { line += (x == 1 ? " · " : (x == Size ? " · " : " · ")); continue; }
                        if (y < Size) { line += (x == 1 ? " · " : (x == Size ? " · " : " · ")); continue; }
                        line += (x == 1 ? " · " : (x == Size ? " · " : " · "));
                    }
                    lines.Add(line);
                }
                return lines;
            }
        }
    }
}
