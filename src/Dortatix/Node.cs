/*
 * Holds one position in a game record as a list of properties and links it into a move tree. Prev
 * and Next form the main continuation, and a VarList property on a node holds VarRoot alternatives
 * to that same node, each sharing its Prev. Property objects come from a key-based factory whose
 * move and setup classes depend on Game.项目, so Game must be set before any property is created.
 * The Line property turns the node to and from its YML list item. Editing methods keep the Prev
 * links of the following node and its alternatives pointing at the right parent, and timing values
 * add up Durations along the Prev chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Dortatix {
    /// <summary>
    /// The node is itself the property list; the inherited Add is hidden so that properties go
    /// through the Create/Set/Add methods, which also set each property's owning Node.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class Node : List<IProp>, IMultilineText {
        #region 成员属性
        public Game Game { get; protected set; }
        /// <summary>
        /// Null only on the root; a VarRoot's Prev is the node its sibling alternative follows, not
        /// that sibling.
        /// </summary>
        public Node Prev;
        public Node Next;
        public bool HasNext => Next != null;
        /// <summary>
        /// Follows Next links only, so variations are never entered.
        /// </summary>
        public Node LastNode => this.Enum当前和后续节点.Last();

        /// <summary>
        /// Yields every possible following node: the main Next first, then each alternative stored
        /// in Next's VarList.
        /// </summary>
        public IEnumerable<Node> Nexts {    // 依次输出后续的每一个VarRoot和Node节点
            get {
                if(Next != null) {
                    yield return Next;
                    VarList vl = Next.VarList;
                    if(vl!=null) {
                        foreach(Node n in vl)
                            yield return n;
                    }
                }
            }
        }
        /// <summary>
        /// SingleOrDefault throws if two properties share the key, so keys are expected to be
        /// unique per node.
        /// </summary>
        public IProp GetProp(string key) { return this.SingleOrDefault(p => p.Key == key); }
        public PROP GetProp<PROP>() where PROP : IProp { return this.OfType<PROP>().FirstOrDefault(); }
        public bool HasProp(string key) { return this.Any(i => i.Key == key); }
        /// <summary>
        /// Only KvProp entries are searched; a non-KvProp with the key yields null.
        /// </summary>
        public string Val(string key) { return this.OfType<KvProp>().SingleOrDefault(kv => kv.Key == key)?.Val; }

        public bool IsRoot => Prev == null;
        /// <summary>
        /// True when this node lies on the path from the root to Game.Begin, Game.Begin itself
        /// included.
        /// </summary>
        public bool IsBegin区域 => Game.Begin.EnumFromRoot.Contains(this);
        public Fen Fen => GetProp<Fen>();
        public bool IsStd => this.Any(YmlKeys.IsStd);
        public Std GetStd() => this.OfType<Std>().SingleOrDefault();

        public bool IsEmpty => Count == 0;
        public string Comment => Val("C");
        public bool HasComment => Comment != null;
        public string Cha => GetProp<Charactors>()?.FirstOrDefault()?.Name;
        public string ChaAndComment => Cha.Fmt("[#]") + Comment;    // C属性中的[角色名]已被替换了
        public string Snd => Val("Snd");
        public bool HasSnd => Snd != null;
        public bool IsSetup => this.Any(YmlKeys.IsSetup);
        public bool HasMark => this.Any(YmlKeys.IsMark);
        public string MN => Val("MN");
        /// <summary>
        /// Move number: 0 for nodes without a move. An explicit MoveNumber wins; otherwise it walks
        /// back to the nearest earlier move and adds one (e.g. previous move numbered 5 gives 6).
        /// The first move of a variation restarts at 1 unless the game is a problem or position.
        /// </summary>
        public int Number {
            get {
                if(!IsStd) return 0;
                MoveNumber mn = GetProp<MoveNumber>();
                if(mn != null) return mn.Num;
                if(!Game.Is题目或局面 && Is变化图的第一手) return 1;
                for(Node n = Prev; n != null; n = n.Prev) {
                    if(n.IsStd) return n.Number + 1;
                    mn = n.GetProp<MoveNumber>();
                    if(mn != null) return mn.Num;
                    if(!Game.Is题目或局面 && n.Is变化图的第一手) return 1;
                }
                return 1;
            }
        }
        public bool Is变化图的第一手 => (this is VarRoot) && !(this is Game);
        /// <summary>
        /// True when this node, or any ancestor, is the first node of a variation.
        /// </summary>
        public bool InVariation => Is变化图的第一手 || !IsRoot && Prev.InVariation;
        /// <summary>
        /// Null for nodes on the main line; otherwise walks back to the nearest ancestor that is in
        /// Game.MainNodes.
        /// </summary>
        public Node VarRoot {
            get {
                if(Game.MainNodes.Contains(this)) return null;
                for(Node n = this; ; n = n.Prev) {
                    if(Game.MainNodes.Contains(n)) return n;
                }
            }
        }
        public VarList VarList => this.OfType<VarList>().SingleOrDefault();
        public Picture Picture => this.OfType<Picture>().SingleOrDefault();
        public Animate Animate => this.OfType<Animate>().SingleOrDefault();
        /// <summary>
        /// Side to move after this node: the root uses Game.FirstPlayer, an explicit PL value ("w"
        /// or "W" means White, anything else Black) overrides, a move hands the turn to the
        /// opponent, and any other node inherits from Prev.
        /// </summary>
        public ColorType NextColor {
            get {
                if(IsRoot) return Game.FirstPlayer;
                string pl = Val("PL");
                if(pl != null) return pl.In("w", "W") ? ColorType.White : ColorType.Black;
                Std std = GetStd();
                return std != null ? std.Color.Opp() : Prev.NextColor;
            }
        }
        #endregion

        /// <summary>
        /// Only a Game, a VarRoot or a NextSeq may be built without a predecessor; a Game becomes
        /// its own Game, while VarRoot creators assign Game through an initializer.
        /// </summary>
        protected Node() {
            Game g = this as Game;
            if(g != null) Game = g;
            else if(!(this is VarRoot) && !(this is NextSeq)) throw Gbl.Exception();
        }
        /// <summary>
        /// Inheriting Game from prev here lets the property factory pick game-specific classes as
        /// soon as Line is assigned.
        /// </summary>
        protected Node(Node prev) {
            Prev = prev;
            Game = prev.Game;
        }
        /// <summary>
        /// Only one main continuation is allowed; further branches must go through AddVar on that
        /// continuation.
        /// </summary>
        public Node CreateNext(Line line = null) {
            if(Next != null) throw Gbl.Exception();
            Next = new Node(this);
            if(line != null) Next.Line = line;
            return Next;
        }
        /// <summary>
        /// Adds an alternative to this node, so it shares this node's Prev; the root has no
        /// alternatives. Game is set before Line so the factory can resolve move and setup keys.
        /// </summary>
        public VarRoot AddVar(Line line = null) {
            if(Prev == null) throw Gbl.Exception();
            if(VarList == null) CreateEmptyProp<VarList>();
            VarRoot n = new VarRoot() { Prev = Prev, Game = Game };
            VarList.Add(n);
            if(line != null) n.Line = line;
            return n;
        }
        /// <summary>
        /// Hides List.Add only when called through a Node reference; callers holding a
        /// List&lt;IProp&gt; still reach the base method.
        /// </summary>
        [Obsolete("应使用SetProp或AddProp方法替代！")]
        public new void Add(IProp prop) { throw Gbl.Exception(); }
        internal void AddCore(IProp prop) { base.Add(prop); }

        /// <summary>
        /// The key is the class name, e.g. CreateEmptyProp&lt;VarList&gt;() gives key "VarList".
        /// </summary>
        public PROP CreateEmptyProp<PROP>(bool add = true) where PROP : IProp, new() {   // 创建一个空的属性
            PROP prop = new PROP() { Node = this, Key = typeof(PROP).Name };
            if(add) AddCore(prop);
            return prop;
        }
        /// <summary>
        /// Builds the property through createProp and binds it to this node; add=false returns an
        /// unattached property with its Node already set.
        /// </summary>
        public IProp CreateEmptyProp(string key, bool add = true) { // 创建一个空的属性
            if(string.IsNullOrEmpty(key)) throw new YmlException("不支持空键的数据！");
            IProp prop = createProp(ref key);
            prop.Node = this;
            prop.Key = key;
            if(add) AddCore(prop);
            return prop;
        }
        public IProp CreateProp(Line line, bool add = true) {
            IProp prop = CreateEmptyProp(line.Key, add);
            prop.Line = line;
            return prop;
        }
        #region 根据key和value保存（无则创建）或删除
        /// <summary>
        /// A missing property is created only for a non-null value, a null value removes the
        /// property, and an existing property that is not a KvProp makes the call fail.
        /// </summary>
        public void SetProp(string key, string val) {
            IProp prop = GetProp(key);
            if(prop == null) {  // 创建或者无操作
                if(val != null) ((KvProp)CreateEmptyProp(key)).Val = val;
                return;
            }
            if(val == null) {   // 只要val == null 则删除KvProp属性或者MultiXyProp中的一个值。
                Remove(prop);
                return;
            }
            KvProp kv = prop as KvProp;
            if(kv != null) {    // 包括MultiXyProp的值修改也通过该语句
                kv.Val = val;
                return;
            }
            throw new YmlException("无法解释Yml文本！");
        }
        /// <summary>
        /// A repeated key on a MultiXyProp appends ("A" then "B" gives "A,B"); other KvProps are
        /// overwritten. An existing non-KvProp with the key makes the cast throw.
        /// </summary>
        public KvProp AddProp(string key, string val) { // 对于MultiXyProp属性，支持添加新的一个值
            if(val == null) throw new YmlException("不支持空属性！");
            KvProp prop = (KvProp)GetProp(key);
            if(prop == null) {
                KvProp kv = (KvProp)CreateEmptyProp(key);    // 对于MultiXyProp属性，使用这个键自然会创建这个属性
                kv.Val = val;
                return kv;
            } else if(prop is MultiXyProp) {
                prop.Val += "," + val;
                return prop;
            } else {
                prop.Val = val;
                return prop;
            }
        }
        public IProp AddProp(string key, XY xy) { return AddProp(key, xy.ToString()); }
        #endregion

        /// <summary>
        /// Splices an empty node between this node and its old Next. The old Next's alternatives
        /// move with it, so their Prev must also point at the new node.
        /// </summary>
        public Node InsertNextEmptyNode() {
            Node n0 = Next;
            Next = null;
            Node n1 = CreateNext();
            n1.Next = n0;
            if(n0 != null) {
                n0.Prev = n1;
                n0.VarList?.ForEach(v => v.Prev = n1);
            }
            return n1;
        }
        public bool Remove(string key) {
            if(!HasProp(key)) return false;
            Remove(GetProp(key));
            return true;
        }
        /// <summary>
        /// Removes this node and returns its Prev; the root and nodes with alternatives cannot be
        /// deleted.
        /// </summary>
        public Node Delete() {
            if(IsRoot) throw Gbl.Exception("非法删除操作！");
            if(VarList != null && VarList.Count != 0) throw Gbl.Exception("非法删除操作！");
            Node prev = Prev;
            if(prev.Next == this) prev.Next = Next;
            else {
                // A node that is not prev's main continuation must be one of its alternatives.
                if(prev.Next.VarList == null || !prev.Next.VarList.Contains(this)) throw Gbl.Exception();
                VarList vl = prev.Next.VarList;
                int index = vl.IndexOf((VarRoot)this);
                vl.RemoveAt(index);
                // Promotes the continuation: e.g. list [A, X, B], delete X whose Next Y has
                // alternatives [Z], gives [A, R, Z, B], where R carries Y's properties apart from
                // its VarList.
                if(HasNext) {   // 变化图的后续着手（及其变化图）接替成为变化图的第一手
                    VarRoot root = new VarRoot() { Prev = prev, Game = Game, Next = Next.Next };
                    Next.Where(p => !(p is VarList)).ToList().ForEach(p => { p.Node = root; root.AddCore(p); });
                    vl.InsertRange(index, Next.VarList?.Prepend(root) ?? new[] { root });
                    if(root.HasNext) {
                        root.Next.Prev = root;
                        root.Next.VarList?.ForEach(n => n.Prev = root);
                    }
                }
            }
            // In both cases the followers that had this node as Prev are re-parented to prev.
            if(HasNext) {
                Next.Prev = prev;
                Next.VarList?.ForEach(v => v.Prev = prev);
            }
            // Clearing the links detaches this node so it no longer reaches the tree.
            Game = null;
            Prev = null;
            Next = null;
            return prev;
        }
        /// <summary>
        /// Walks Prev links to the root and reverses them, giving root first and this node last.
        /// </summary>
        public IEnumerable<Node> EnumFromRoot {
            get {
                foreach(Node n in enumToRoot().Reverse()) yield return n;
            }
        }
        public IEnumerable<Node> Enum当前和后续节点 { //只枚举主干路径上的节点
            get {
                for(Node n = this; n != null; n = n.Next) {
                    yield return n;
                }
            }
        }
        /// <summary>
        /// Recurses through the whole subtree below this node: a move swaps its B/W key, otherwise
        /// the stones of Go setups change colour.
        /// </summary>
        public void SwapBlackWhite() {
            Std std = GetStd();
            if(std != null) {
                std.Key = std.Key == "B" ? "W" : "B";
            } else {
                foreach(WqSetup setup in this.OfType<WqSetup>().Where(s => s.St.IsStone))
                    setup.St = setup.St.Opp;
            }
            Next?.SwapBlackWhite();
            VarList?.ForEach(n => n.SwapBlackWhite());
        }
        /// <summary>
        /// Parses a fresh copy of the game from Game.Line, mirrors its x coordinates (size 19: x=3
        /// becomes 17), then retraces this node's path. At each step it takes the copy's Next or
        /// the alternative at the same VarList index, and returns the matching node.
        /// </summary>
        public Node CreateHorizentalGame() {    // 复制产生水平翻转的棋局
            Game game = new Game() { Line = Game.Line };
            game.SwapCoor(xy => new XY(Game.Size + 1 - xy.x, xy.y).ToString());
            Node node0 = game;
            foreach(Node n in this.EnumFromRoot.Skip(1)) {
                if(n.Prev.Next == n) node0 = node0.Next;
                else {
                    int index = n.Prev.Next.VarList.IndexOf(n);
                    node0 = node0.Next.VarList[index];
                }
            }
            return node0;
        }
        public Node CreateVerticalGame() {    // 复制产生垂直翻转的棋局
            Game game = new Game() { Line = Game.Line };
            game.SwapCoor(xy => new XY(xy.x, Game.Size + 1 - xy.y).ToString());
            Node node0 = game;
            foreach(Node n in this.EnumFromRoot.Skip(1)) {
                if(n.Prev.Next == n) node0 = node0.Next;
                else {
                    int index = n.Prev.Next.VarList.IndexOf(n);
                    node0 = node0.Next.VarList[index];
                }
            }
            return node0;
        }
        /// <summary>
        /// Rewrites every coordinate-bearing property of this node and its whole subtree; RunAsType
        /// calls are tried in order until one reports a match.
        /// </summary>
        private void SwapCoor(Func<XY, string> func) {		// 函数func是将谱中的坐标进行翻转产生新的坐标
            Action<WqSetup> action0 = s => s.Val = s.Coors.Select(func).Join();
            // Label properties keep the coordinate in the key, so the key itself is rewritten.
            Action<MarkLB> action1 = l => { foreach(KvProp kv in l) kv.Key = func(XY.Parse(kv.Key)); };
            Action<Mark> action2 = m => m.Val = m.Coors.Select(func).Join();
            Action<MarkFromTo> action3 = m => m.Val = m.Coors.Select(func).Join();
            Action<IProp> actionStd = std => {
                {   // WqStd, XqStd, YqStd
                    WqStd wq = std as WqStd;
                    if(wq != null) {
                        // A Go pass has no board point, so it is left unchanged.
                        if(!wq.Xy.IsPass) wq.Val = func(wq.Xy);
                        return;
                    }
                    XqStd xq = std as XqStd;
                    if(xq != null) {
                        xq.Val = func(xq.Xy);
                        return;
                    }
                    YqStd yq = std as YqStd;
                    if(yq != null) {
                        yq.Val = func(yq.Xy);
                        return;
                    }
                    throw Gbl.Exception();
                }
            };
            foreach(IProp prop in this) {
                if(YmlKeys.IsStd(prop)) {
                    actionStd(prop);
                    continue;
                }
                if(prop.RunAsType(action0)) continue;   // WqSetup
                if(prop.RunAsType(action1)) continue;   // MarkLB
                if(prop.RunAsType(action2)) continue;   // Mark
                if(prop.RunAsType(action3)) continue;   // MarkFromTo
            }
            Next?.SwapCoor(func);
            VarList?.ForEach(n => n.SwapCoor(func));
        }

        #region 局部属性
        /// <summary>
        /// Recursive sum of the Durations of all ancestors, e.g. ancestors lasting 1000 and 2000
        /// give 3000.
        /// </summary>
        public int StartTime => Prev == null ? 0 : (Prev.StartTime + Prev.Duration);
        public int Duration {
            get {
                int oldDuration = 原始时长计算函数();
                return Is需要创建课件演讲角色 ? oldDuration + PropT.创建演讲角色延时 : oldDuration;
            }
        }

        /// <summary>
        /// When the previous node carries T, this is the part of the previous sound left after T:
        /// from its Snd length if it has one, else from what was left before it. E.g. a sound of
        /// 5000 with T 2000 leaves 3000; results never go below 0.
        /// </summary>
        private int 之前剩余时间() {    // 用于声音播放完时跳转。
            if(Prev == null) return 0;
            string t0 = Prev.Val("T");
            if(t0 == null) return 0;
            Res8 res = (Res8)Prev.Val("Snd");
            return res == null // T属性必出现在Snd属性之后，对于T属性剩余时间：（播放中的声音时长 - T属性值）
                ? Math.Max(0, Prev.之前剩余时间() - Parser.ToInt(t0, 0))
                : Math.Max(0, res.Mp3R时长 - Parser.ToInt(t0, 0));
        }

        /// <summary>
        /// Replays the Charactors entries of all earlier nodes on the path to track a left and a
        /// right slot. A hidden entry clears the slot it holds, and a new name fills the slot
        /// chosen by IsLeft. True if any character on this node occupies neither slot.
        /// </summary>
        public bool Is需要创建课件演讲角色 {
            get {
                Charactors cha = GetProp<Charactors>();
                if(cha == null) return false;
                // 当前面已遍历的节点中没有确定的左人物和右人物且本节点中有且仅有一个人物，则需创建。这个节点已存在的人物不在前面已遍历的节点中。
                return cha.Any(prop => {
                    string cur = prop.Name;
                    string left = null;
                    string right = null;
                    foreach(Node n in EnumFromRoot.TakeWhile(x => x != this)) {
                        Charactors characs = n.GetProp<Charactors>();
                        if(characs != null) {
                            foreach(Charactors.Item item in characs) {
                                if(left == item.Name) {
                                    if(item.IsHide) left = null;
                                } else if(right == item.Name) {
                                    if(item.IsHide) right = null;
                                } else {
                                    if(item.IsLeft) left = item.Name;
                                    else right = item.Name;
                                }
                            }
                        }
                    }
                    return left != cur && right != cur;
                });
            }
        }

        /// <summary>
        /// Requires an R value; any trailing +/- part is cut off before parsing.
        /// </summary>
        public int R {
            get {
                string r0 = Val("R");
                int index = r0.IndexOfAny(new[] { '+', '-' });
                return int.Parse(index < 0 ? r0 : r0.Left(index));
            }
        }
        /// <summary>
        /// The signed part of R, e.g. "3+2" gives 2 and "5-1" gives -1; no R or no sign gives 0.
        /// </summary>
        public int KmLevel {
            get {
                string r0 = Val("R");
                if(r0 == null) return 0;
                int index = r0.IndexOfAny(new[] { '+', '-' });
                return index < 0 ? 0 : int.Parse(r0.Substring(index));
            }
        }
        public bool IsKmLevel优势 => KmLevel.Switch(GetProp<WqStd>().IsWhite, false, GetProp<WqStd>().IsBlack);
        public bool IsKmLevel劣势 => KmLevel.Switch(GetProp<WqStd>().IsBlack, false, GetProp<WqStd>().IsWhite);
        public int BM => int.TryParse(Val("BM"), out int t) ? t : 0;
        /// <summary>
        /// The stored integer is scaled down by 10000, e.g. 2500 gives 0.25; missing or unparsable
        /// gives 0.
        /// </summary>
        public float Rate => float.TryParse(Val("RATE"), out float t) ? t / 10000 : 0.0f;   // 0到1之间，或者0
        /// <summary>
        /// Non-move nodes always return true; in a problem only "false" disables it, elsewhere only
        /// "true" enables it.
        /// </summary>
        public bool IsKeepMark {
            get {// 对局双方行棋后的局面胜负评估反转？默认：题目为false，其他情形都是true。
                if(!IsStd) return true;
                return Game.Is题目 ? Val("KeepMark") != "false" : Val("KeepMark") == "true";
            }
        }

        public bool ContainsMark(XY xy) { return this.OfType<IMark>().Any(m => m.Contains(xy)); }

        public Node CloneGameUpdatable() {  // 直接采用克隆的形式得到的棋谱变化树，在随后的编辑中未考虑保持Xqp属性的对齐。
            Game g = Game.FromLines(Game.Lines);
            // Same path retracing as the flip methods, applied to a copy reparsed from Game.Lines.
            return this.EnumFromRoot.Skip(1).Aggregate((Node)g, (c, n) => n.Prev.Next == n ? c.Next : c.Next.VarList[n.Prev.Next.VarList.IndexOf(n)]);
        }
        #endregion

        #region 单行文本表示
        /// <summary>
        /// The getter builds a "-" list item whose children are the property lines in YmlKeys
        /// order, and an empty node becomes "- null". The setter replaces all properties from a
        /// single entry, a keyless item with children, or a childless item, then validates.
        /// </summary>
        public Line Line {
            get {
                if(Count == 0) return "- null";
                Line line = "-";
                line.Node = this;
                foreach(Line ln in YmlKeys.OrderProps(Game, this).Select(p => p.Line)) line.Add(ln);
                return line;
            }
            set {
                Clear();
                if(!value.Is列表项) {
                    CreateProp(value);
                } else if(value.Key == null && value.Val == null) {
                    foreach(var l in value) CreateProp(l);
                } else if(value.Count == 0) {
                    CreateProp(value);
                } else {
                    throw Gbl.Exception();
                }
                CheckValid();
            }
        }
        /// <summary>
        /// Variation nodes are validated recursively, but Next is not.
        /// </summary>
        public virtual void CheckValid() {
            if(IsRoot && (Count == 0 || this[0].Key != "GM")) throw new YmlException("根节点第一个属性必须为GM！");
            this.ForEach(prop => prop.CheckValid());
            this.VarList?.ForEach(var => var.CheckValid());
        }
        public override string ToString() {
            // Combines the bracketed move text, the first YML line of the first property, and the
            // keys of the remaining properties.
            return stdText() + this[0].Line.YmlLines.First() + propKeysText();
        }
        /// <summary>
        /// Keys with a dedicated structured class are matched here; all others fall through to the
        /// key/value factory.
        /// </summary>
        private IProp createProp(ref string key) {
            switch(key) {   // 将每种属性恰当的分类定义出来
                case "LB": return new MarkLB();
                case "Subject": return new Subject();
                case "Jvg": return new Jvg();
                case "Picture": return new Picture();
                case "Animate": return new Animate();
                case "Idiom": return new Idiom();
                case "VarList": return new VarList();
                case "Charactors": return new Charactors();
                case "NextSeq": return new NextSeq();
                case "Options": return new LstProp(); // 让Options属性分割的字符串数组保持在各Item中，方便读取
                case "Freehand": return new Freehand();
                default: return createKvProp(ref key);
            }
        }
        /// <summary>
        /// Checks run in order, so move and setup keys are matched before GM, marks and info keys.
        /// Unrecognized keys not listed in YmlKeys.Node become Unknown.
        /// </summary>
        KvProp createKvProp(ref string key) {
            if(YmlKeys.IsStd(key)) return createKvProp_std(ref key);
            if(YmlKeys.IsSetup(key)) return createKvProp_setup(ref key);
            if(key == "GM") return new Info();
            if(key == "Q") throw new YmlException("Yml格式不再支持Q属性！");
            if(key.In("SL", "AR")) return new MarkFromTo();
            if(key == "RM") return new MarkRM();
            if(YmlKeys.IsMark(key)) return new Mark();
            if(YmlKeys.IsInfo(key)) return new Info();
            switch(key) {   // 将每种属性恰当的分类定义出来
                case "C": return new Comment();
                case "T": return new PropT();
                case "MN": return new MoveNumber();
                default:if(YmlKeys.Node.Contains(key)) return new KvProp();
                    return new Unknown();
            }
        }
        /// <summary>
        /// The move class depends on the game's 项目; an unsupported 项目 rejects the key.
        /// </summary>
        KvProp createKvProp_std(ref string key) {
            switch(Game.项目) {
                case "围棋": return new WqStd();
                case "中象": return new XqStd();
                case "国象": return new YqStd();
            }
            throw new YmlException("项目不支持的Std关键字：" + key);
        }
        KvProp createKvProp_setup(ref string key) {
            switch(Game.项目) {
                case "围棋": return new WqSetup();
                case "中象": return new XqFen();
                case "国象": return new YqFen();
            }
            throw new YmlException("项目不支持的Setup关键字：" + key);
        }
        #endregion

        IEnumerable<Node> enumToRoot() {    // 从本节点至根节点的节点序列
            for(Node n = this; n != null; n = n.Prev) yield return n;
        }
        string IMultilineText.MultilineText => Line.YmlLines.JoinCR();

        /// <summary>
        /// Own duration, first match wins: explicit T, Snd length, sound time left over, a Yq
        /// move's animation time (at least the leftover), leftover alone, comment reading time,
        /// then PropT.空节点默认延时.
        /// </summary>
        int 原始时长计算函数() {
            string t = Val("T");
            if(t != null) return int.Parse(t);
            string snd = Val("Snd");
            if(snd != null) return ((Res8)snd).Mp3R时长;
            int leftTime = 之前剩余时间();
            YqStd std = GetStd() as YqStd;
            if(std != null) return Math.Max(leftTime, std.走子动画延时_考虑王车易位 + PropT.象棋走子后延时);
            if(leftTime > 0) return leftTime;
            string comment = Val("C");
            if(comment != null) return YmlHelper.GetCommentTextDuration(comment);
            return PropT.空节点默认延时;
        }

        /// <summary>
        /// Null for nodes without a move, so ToString then starts directly with the property text.
        /// </summary>
        string stdText() {
            Std std = GetStd();
            if(std != null) {
                WqStd wq = std as WqStd;
                if(wq != null) return Str.Bracket(wq.Move?.附加信息);
                XqStd xq = std as XqStd;
                if(xq != null) return Str.Bracket(xq.Move?.经典读法);
                YqStd yq = std as YqStd;
                if(yq != null) return Str.Bracket(yq.Move?.PgnText);
            }
            return null;
        }
        /// <summary>
        /// Lists child keys after the first, e.g. "(C,LB)"; with one child or none it returns null.
        /// </summary>
        string propKeysText() {
            Line line = Line;
            return line.Count <= 1 ? null : "(" + line.Skip(1).Join(l => l.Key, ",") + ")";
        }
    }
}
