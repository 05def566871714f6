/*
 * Represents one node of an SGF game tree as a list of properties, linked to its parent through
 * Prev and to its children through Nexts, with Nexts[0] as the main continuation. Node text such
 * as ";B[pd]C[hi]" is split by EnumProps into one chunk per property, and each chunk goes to
 * SgfProp.Create. Move numbers, the colour to play, playback timing and win rates are read from
 * those properties, often by walking back along Prev. Editing members (InsertNext, Delete,
 * SwapBlackWhite, SwapCoor) rewire Prev and Nexts together so the two links stay consistent.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System;

namespace BelsaVo.Sgf;

/// <summary>
/// 节点
/// </summary>
[DebuggerDisplay("{ToString()}")]
public class SgfNode : List<SgfProp>
{
    /// <summary>
    /// Expects node text without the leading ';' and yields one chunk per property, holding the key
    /// and all its bracketed values. For "B[pd]C[hi]" the first '[' is at 1, so the key is "B". Its
    /// value closes at 4 and the next character is not '[', so "B[pd]" is yielded. Scanning resumes
    /// at 5 and yields "C[hi]".
    /// </summary>
    public static IEnumerable<string> EnumProps(string nodeText)
    {
        int prevPos = 0;

        while (prevPos < nodeText.Length)
        {
            int spos = nodeText.IndexOf('[', prevPos);

            if (spos < 0)
                throw new SgfException("不可识别节点文本：" + nodeText);

            // Whitespace before a key was already skipped after the previous value, so only the
            // end needs trimming. An empty key passes the upper-case check, because All is true on
            // an empty sequence.
            string key = nodeText.Substring(prevPos, spos - prevPos).TrimEnd();

            if (!key.All(char.IsUpper))
                throw new SgfException("属性名称非法：" + key);

            bool hasMoreVal;

            do
            {
                spos = FindEndPosForProp(nodeText, spos + 1);

                if (spos < 0)
                    throw new SgfException("方括号未能匹配！");

                spos++;

                // Skipping whitespace lets values like "AB[aa] [bb]" stay in one chunk, and it
                // leaves prevPos on the next key.
                while (spos < nodeText.Length && char.IsWhiteSpace(nodeText, spos))
                    spos++;

                hasMoreVal = spos < nodeText.Length && nodeText[spos] == '[';
            }
            while (hasMoreVal);

            if (spos >= nodeText.Length)
            {
                yield return nodeText.Substring(prevPos, spos - prevPos);
                yield break;
            }

            yield return nodeText.Substring(prevPos, spos - prevPos).TrimEnd();

            // The next key starts at the first non-whitespace character after this property's last
            // value.
            prevPos = spos;
        }
    }

    // 碰到中括号稽查sgf格式是否正确
    private static int FindEndPosForProp(string nodeText, int startPos)
    {
        // Returns the first ']' that is not preceded by a backslash, so an escaped "\]" inside a
        // value such as "C[a\]b]" does not end it. startPos is at least 1, so reading endPos - 1
        // stays in range.
        while (true)
        {
            int endPos = nodeText.IndexOf(']', startPos);

            if (endPos < 0)
                throw new SgfException("方括号未能匹配：" + nodeText);

            if (nodeText[endPos - 1] != '\\')
                return endPos;

            startPos = endPos + 1;
        }
    }


    public SgfProp Prop(string key)
    {
        // SingleOrDefault returns null when the key is absent and throws when two properties share
        // the key.
        return this.SingleOrDefault(p => p.Key == key);
    }

    public PROP Prop<PROP>() where PROP : SgfProp
    {
        return this.OfType<PROP>().SingleOrDefault();
    }

    public bool HasProp(string key)
    {
        return this.Any(i => i.Key == key);
    }

    public string Val(string key)
    {
        return Prop(key)?.Val;
    }

    public int Int(string key)
    {
        return Int(key, 0);
    }

    public int Int(string key, int defValue)
    {
        SgfProp prop = Prop(key);
        // defValue is used only when the property is absent. A present value goes through
        // Parser.ToInt with 0 as its fallback instead.
        return prop == null ? defValue : Parser.ToInt(prop.Val, 0);
    }

    #region 子序列、连接

    public SgfGame Game => Seq?.Game;
    public Seq Seq { get; private set; }

    // 前一个节点
    public SgfNode Prev { get; private set; }

    // 后一个节点
    public SgfNode Next => Nexts.Count == 0 ? null : Nexts[0];

    // 是否有后一个节点
    public bool HasNext => Nexts.Count > 0;

    /// <summary>
    /// 上一手着法节点（根节点也将停止）
    /// </summary>
    public SgfNode PrevStandardOrRoot
    {
        get
        {
            // Starts from the parent, or from this node if it is the root, and walks back to the
            // nearest move node. The loop always ends, because a root has no Prev and counts as
            // IsRoot.
            SgfNode node = Prev ?? this;

            while (true)
            {
                if (node.IsStd || node.IsRoot)
                    return node;

                node = node.Prev;
            }
        }
    }

    public bool IsRoot => Prev == null;
    public bool IsGameRoot => IsRoot && Seq.IsGame;
    /// <summary>
    /// True when this node lies on the path from the root to the game's Begin node.
    /// </summary>
    public bool IsBegin区域 => Game.Begin.EnumFromRoot.Contains(this);

    // 局面属性 FEN
    public SgfFen Fen => Prop<SgfFen>();

    #endregion

    #region 棋局着法

    // 是否是着法（包括PASS）
    public bool IsStd => this.Any(p => p.IsStd());
    // 着法属性
    public SgfStd Std => Prop<SgfStd>();
    // 坐标属性
    public XY Xy => Std.Xy;
    // 是否pass
    public bool IsPass => Std?.Xy.IsPass ?? false;
    // 是否空节点
    public bool IsEmpty => Count == 0;

    #endregion

    #region 注释、声音

    // 注释
    public string Comment
    {
        get => Val("C");
        // Passing null removes the C property through SetProp.
        set => SetProp("C", value);
    }

    // 是否具有注释
    public bool HasComment => Comment != null;

    // 注释中角色的部分，譬如“黑：”/“白：”
    public string Comment角色部分
    {
        get
        {
            string txt = Comment;

            if (txt == null)
                return null;

            int pos = txt.IndexOf('：');

            // A role prefix is recognised only when the full-width colon's index passes Between(2,
            // 4). For example, "黑棋：好" has its colon at 2.
            return pos.Between(2, 4) ? txt.Substring(0, pos) : null;
        }
    }

    // 注释中朗读的部分
    public string Comment朗读部分
    {
        get
        {
            string txt = Comment;

            if (txt == null)
                return null;

            int pos = txt.IndexOf('：');

            // Without a recognised prefix, the whole comment is read aloud.
            return pos.Between(2, 4) ? txt.Substring(pos + 1) : txt;
        }
    }

    // 是否特指声音
    public string Snd => Val("SND");
    public bool HasSnd => Snd != null;

    #endregion

    #region 特殊属性

    // 是否有设招命令
    public bool IsSetup => this.Any(p => p.IsSetup());

    // 是否有标记
    public bool HasMark => this.Any(p => p.IsMark());

    // 是否有手绘
    public bool HasFreehand => this.Any(p => p.IsFreehand());

    // 是否有图片
    public bool HasPic => this.Any(p => p.Is图像());

    // 获取手数编码的实际值
    public int MN => Int("MN");

    // 当前着子手数
    public int Number
    {
        // Non-moves get 0, and an explicit move-number property wins. Outside problem or position
        // games, a variation's first move restarts at 1. Otherwise the number comes from the
        // nearest earlier move plus one, or from a number or variation start found first.
        get
        {
            if (!IsStd)
                return 0;

            SgfMoveNumber numProp = Prop<SgfMoveNumber>();

            if (numProp != null)
                return numProp.Num;

            if (!Game.Is题目或局面 && Is变化图的第一手)
                return 1;

            // For root, B move, W move, the W move takes B.Number + 1. For B, the walk back finds
            // no earlier move and ends at 1, so W is 2.
            for (SgfNode node = Prev; node != null; node = node.Prev)
            {
                if (node.IsStd)
                    return node.Number + 1;

                numProp = node.Prop<SgfMoveNumber>();

                if (numProp != null)
                    return numProp.Num;

                if (!Game.Is题目或局面 && node.Is变化图的第一手)
                    return 1;
            }

            return 1;
        }
    }

    // 是否是变化图的第一手
    public bool Is变化图的第一手
    {
        // A node is a variation's first move when it is not its parent's first child. It also is
        // one when it follows, through non-move nodes only, a node that is such a first child.
        get
        {
            if (IsRoot)
                return false;

            if (Prev.Nexts.IndexOf(this) > 0)
                return true;

            if (Prev.IsStd)
                return false;

            return Prev.Is变化图的第一手;
        }
    }

    // 是否位于变化图中（包括首着）
    public bool InVariation => Is变化图的第一手 || !IsRoot && Prev.InVariation;

    // 变化图的根节点（包括首着）
    public SgfNode VarRoot
    {
        get
        {
            // Main-line nodes return null. Other nodes walk back to the main-line node where their
            // branch leaves, which relies on the main line containing the root.
            if (Game.MainNodes.Contains(this))
                return null;

            SgfNode node = this;

            do
            {
                if (Game.MainNodes.Contains(node))
                    return node;

                node = node.Prev;
            }
            while (true);
        }
    }

    // 下一步应下的颜色
    public ColorType NextColor
    {
        // PL overrides the sequence of colours, where "w" or "W" means White and any other value
        // means Black. A move passes the turn to the opposite colour, and a non-move node inherits
        // its parent's answer.
        get
        {
            if (IsRoot)
                return Game.FirstPlayer;

            string val = Val("PL");

            if (val != null)
                return val.In("w", "W") ? ColorType.White : ColorType.Black;

            if (IsStd)
                return Std.Color.Opp();

            return Prev.NextColor;
        }
    }

    /// <summary>
    /// Adds the nodes that follow along the first-child line to this node's move number.
    /// </summary>
    public int 当前序列NodeCount
    {
        get
        {
            int count = Number;

            for (SgfNode node = Next; node != null; node = node.Next)
                count++;

            return count;
        }
    }

    #endregion

    /// <summary>
    /// Children of this node, in order. Next, HasNext and EnumRestNodes follow only index 0.
    /// </summary>
    public readonly List<SgfNode> Nexts = new List<SgfNode>();

    /// <summary>
    /// Builds a sequence's root, which has no parent.
    /// </summary>
    internal SgfNode(Seq seq)
    {
        Seq = seq;
    }

    public SgfNode(SgfNode prev)
    {
        Prev = prev;
        // Registers the node as the parent's last child and shares the parent's sequence.
        prev.Nexts.Add(this);
        Seq = Prev.Seq;
    }

    public SgfNode(SgfNode prev, string sgf) : this(prev)
    {
        SetSgfText(sgf);
    }

    // 当该级下只有一个节点时，插入额外的节点
    public SgfNode InsertNext(string sgf)
    {
        // Only a node with exactly one child can have a node spliced in after it.
        if (Nexts.Count != 1)
            throw new SgfException("无法解释Sgf文本！");

        SgfNode next = Next;
        next.Prev = null;
        Nexts.Clear();

        // The constructor adds the new node to this.Nexts, so only the old child's links need
        // repairing.
        SgfNode node = new SgfNode(this, sgf);
        node.Nexts.Add(next);
        next.Prev = node;
        return node;
    }

    #region 计时关联

    /// <summary>
    /// Fallback duration when a node has no T, no SND, no remaining sound time and no comment.
    /// </summary>
    public static int 节点默认延时 = 6;

    // 换算成统一的Tick时长
    public int StartTime => Prev == null ? 0 : Prev.StartTime + Prev.Duration;

    /// <summary>
    /// Sources are tried in this order: an explicit T, the length of the SND sound, the time left
    /// over from the parent's sound, a time derived from the comment, and the default.
    /// </summary>
    public int Duration
    {
        get
        {
            string t = Val("T");

            if (t != null)
                return int.Parse(t);

            string snd = Val("SND");

            if (snd != null)
                return GetSndDuration(snd);

            if (Prev != null && Prev.节点剩余时间 > 0)
                return Prev.节点剩余时间;

            string c = Val("C");

            if (c != null)
                return SgfEx.GetCommentTextDuration(c);

            return 节点默认延时;
        }
    }

    /// <summary>
    /// Sound time still running after this node's T. With SND 20 and T 8 the remainder is 12, so a
    /// following node without T or SND lasts 12. If that node has T 5, it leaves max(0, 12 - 5) = 7
    /// for the node after it.
    /// </summary>
    int 节点剩余时间
    {
        get
        {
            string t = Val("T");
            var snd = Val("SND");

            if (snd == null)
            {
                if (t == null)
                    return 0;

                // The root check keeps Prev from being read on a node without a parent.
                return IsRoot ? 0 : Math.Max(0, Prev.节点剩余时间 - Parser.ToInt(t, 0));
            }

            if (t == null)
                return 0;

            return Math.Max(0, GetSndDuration(snd) - Parser.ToInt(t, 0));
        }
    }

    int GetSndDuration(Res8 snd)
    {
        // Sounds with Is声音R carry their length directly. Any other sound is loaded as a ResSndItem
        // just long enough to read Duration10, and is then disposed.
        if (snd.Is声音R)
            return snd.Mp3R时长;

        Gbl.Break();

        var item = new ResSndItem();
        item.ConstructRid(snd);

        int duration = item.Data.Duration10;
        item.Dispose();
        return duration;
    }

    #endregion

    // 解析当前包含的胜率信息，R[黑胜率+白成数] 譬如：4000+3
    public int WinRate
    {
        get
        {
            // For example, "4000+3" is a black win rate of 4000 with a white level of 3. Text
            // without a sign is returned as parsed.
            string txt = Val("R");
            int idx = txt.IndexOfAny(new char[] { '+', '-' });

            if (idx < 0)
                return int.Parse(txt);

            // The side to move has the advantage when a black move carries '+' or a white move
            // carries '-'. In that case the result is offset by 8500.
            bool isBlack优势 = Std.IsBlack == (txt[idx] == '+');

            if (isBlack优势)
                return 8500 + Get(ref txt, idx);

            return Get(ref txt, idx);
        }
    }

    public int R
    {
        get
        {
            string txt = Val("R");
            int idx = txt.IndexOfAny(new char[] { '+', '-' });
            // Keeps only the number before the sign.
            return int.Parse(idx < 0 ? txt : txt.Left(idx));
        }
    }

    public int KmLevel
    {
        get
        {
            string txt = Val("R");
            int idx = txt.IndexOfAny(new char[] { '+', '-' });
            // Parses the text from the sign onward, so "+3" gives 3 and "-2" gives -2. Text
            // without a sign gives 0.
            return idx < 0 ? 0 : int.Parse(txt.Substring(idx));
        }
    }

    public bool IsKmLevel优势 => Gbl.Switch(KmLevel, Std.IsWhite, false, Std.IsBlack);
    public bool IsKmLevel劣势 => Gbl.Switch(KmLevel, Std.IsBlack, false, Std.IsWhite);

    // 获取着法是胜势手/准胜手
    public int BM => int.TryParse(Val("BM"), out int bm) ? bm : 0;

    /// <summary>
    /// A null val removes the property. A missing property is created as "key[val]", except when
    /// val is null, in which case nothing happens.
    /// </summary>
    public void SetProp(string key, string val)
    {
        SgfProp prop = Prop(key);

        if (prop == null)
        {
            if (val != null)
                SgfProp.Create(this, key + "[" + val + "]");

            return;
        }

        if (val == null)
        {
            Remove(prop);
            return;
        }

        prop.Val = val;
    }

    public SgfProp SetProp(string sgf)
    {
        // The key is everything before the first '['. An existing property has its whole text
        // replaced.
        string key = sgf.LeftIndex('[');
        SgfProp prop = Prop(key);

        if (prop == null)
            return SgfProp.Create(this, sgf);

        prop.SgfText = sgf;
        return prop;
    }

    // 只针对列表类属性
    public SgfProp AddProp(string sgf)
    {
        string key = sgf.LeftIndex('[');
        SgfProp prop = Prop(key);

        if (prop == null)
            return SgfProp.Create(this, sgf);

        // Appends only the bracketed values, so "AB[aa]" plus "AB[bb]" becomes "AB[aa][bb]".
        prop.SgfText += sgf.Substring(key.Length);
        return prop;
    }

    //添加一个属性值
    public SgfMulti AddProp(string key, string val)
    {
        Gbl.Assert(val != null);

        SgfProp prop = Prop(key);

        if (prop == null)
            return (SgfMulti)SgfProp.Create(this, key + "[" + val + "]");

        SgfMulti multi = prop as SgfMulti;

        if (multi == null)
            throw Gbl.Exception("此方法仅接受Multi类属性！");

        // Duplicate values are rejected rather than ignored.
        if (multi.Vals.Contains(val))
            throw new SgfException("不允许添加重复的属性值" + key + ":" + val);

        multi.Vals.Add(val);
        return multi;
    }



    public SgfMulti AddProp(string key, XY xy)
    {
        string val = xy.ToString();

        if (xy.IsCombine && key.IsMark())
            val = xy.ToString();

        return AddProp(key, val);
    }

    // 着法节点是否要求保留标记
    public bool IsKeepMark
    {
        get
        {
            // Non-move nodes always keep marks. In problem games, moves keep them unless KEEPMARK
            // is "F"; elsewhere, only when it is "T".
            if (!IsStd)
                return true;

            return Game.Is题目 ? Val("KEEPMARK") != "F" : Val("KEEPMARK") == "T";
        }
    }

    //是否含有点xy的mark
    public bool ContainsMark(XY xy)
    {
        return this.OfType<SgfMark>().Any(m => m.Contains(xy));
    }

    public IEnumerable<SgfNode> EnumFromRoot
    {
        get
        {
            // Collects the chain from this node up to the root, then reverses it, so the root
            // comes first and this node comes last.
            foreach (SgfNode node in GetPrevs().Reverse())
                yield return node;
        }
    }

    public IEnumerable<SgfNode> EnumRestNodes
    {
        get
        {
            for (SgfNode node = Next; node != null; node = node.Next)
                yield return node;
        }
    }

    /// <summary>
    /// Flips the colour key of a move, or the colour of setup stones. It then recurses into every
    /// descendant, not just the main line.
    /// </summary>
    public void SwapBlackWhite()
    {
        if (IsStd)
            Std.Key = Std.Key == "B" ? "W" : "B";
        else
            foreach (WqSetup setup in this.OfType<WqSetup>().Where(s => s.St.IsStone))
                setup.St = setup.St.Opp;

        foreach (SgfNode node in Nexts)
            node.SwapBlackWhite();
    }

    public SgfNode CreateHorizentalGame()
    {
        // Reparses the whole file into a new game and mirrors every x across the board. On a 19
        // board, x = 3 becomes 19 + 1 - 3 = 17.
        SgfGame branch = SgfFile.CreateGame(Game.File.FileText);

        branch.Root.SwapCoor(xy => new XY(Game.Size + 1 - xy.x, xy.y).ToString());

        SgfNode b = branch.Root;

        // Follows the same child indexes from the copy's root to reach the node matching this one.
        // This relies on the copy having the same tree shape.
        foreach (SgfNode node in EnumFromRoot.Skip(1))
            b = b.Nexts[node.Prev.Nexts.IndexOf(node)];

        return b;
    }

    public SgfNode CreateVerticalGame()
    {
        SgfGame branch = SgfFile.CreateGame(Game.File.FileText);

        branch.Root.SwapCoor(xy => new XY(xy.x, Game.Size + 1 - xy.y).ToString());

        SgfNode b = branch.Root;

        foreach (SgfNode node in EnumFromRoot.Skip(1))
            b = b.Nexts[node.Prev.Nexts.IndexOf(node)];

        return b;
    }

    /// <summary>
    /// Rewrites coordinates in moves (passes excepted), setup lists, labels, marks and selections.
    /// It then recurses into all children.
    /// </summary>
    void SwapCoor(Func<XY, string> func)
    {
        Action<SgfStd> s1 = s =>
        {
            if (!s.Xy.IsPass)
                SetProp(s.Key, func(s.Xy));
        };

        Action<WqSetup> s2 = s =>
        {
            var coors = s.Coors.ToArray();
            s.Vals.Clear();

            foreach (var xy in coors)
                s.Vals.Add(func(xy));
        };

        Action<SgfLB> s3 = l =>
        {
            for (int i = 0; i < l.Vals.Count; i++)
            {
                string s = l.Vals[i];
                // A label starts with a two-character coordinate, and the rest of the value is
                // kept unchanged.
                XY xy = XY.Parse(s.Substring(0, 2));
                l.Vals[i] = func(xy) + s.Substring(2);
            }
        };

        Action<SgfMark> s4 = m =>
        {
            for (int i = 0; i < m.Vals.Count; i++)
                m.Vals[i] = func(XY.Parse(m.Vals[i]));
        };

        Action<SgfSeLect> s5 = m =>
        {
            for (int i = 0; i < m.Vals.Count; i++)
                m.Vals[i] = func(XY.Parse(m.Vals[i]));
        };

        foreach (SgfProp prop in this)
        {
            // Each property is offered to the handlers in order. The chain stops at the first
            // IsType call that returns true.
            if (prop.IsType(s1)) { }
            else if (prop.IsType(s2)) { }
            else if (prop.IsType(s3)) { }
            else if (prop.IsType(s4)) { }
            else if (prop.IsType(s5)) { }
        }

        foreach (SgfNode node in Nexts)
            node.SwapCoor(func);
    }

    public bool Remove(string key)
    {
        if (!HasProp(key))
            return false;

        Remove(Prop(key));
        return true;
    }

    /// <summary>
    /// Unlinks this node and puts its children where it stood in the parent's list, keeping their
    /// order. With children [A, X, C] and X's children [D, E], the parent ends with [A, D, E, C].
    /// The method returns the parent.
    /// </summary>
    public SgfNode Delete()
    {
        if (IsRoot)
            throw new SgfException("非法删除操作！");

        SgfNode prev = this.Prev;
        int idx = prev.Nexts.IndexOf(this);
        prev.Nexts.RemoveAt(idx);

        foreach (SgfNode next in Nexts)
        {
            prev.Nexts.Insert(idx++, next);
            next.Prev = prev;
        }

        Seq = null;
        Prev = null;
        return prev;
    }

    #region 复制、保存、转换

    /// <summary>
    /// Serialises the node as ';' followed by each property's text.
    /// </summary>
    public string SgfText => ";" + this.Merge(p => p.SgfText);

    public void SetSgfText(string value)
    {
        // Clearing first means a null value leaves the node empty, and a failed parse leaves it
        // partly filled.
        Clear();

        if (value == null)
            return;

        if (!value.StartsWith(";"))
            throw new SgfException("无法解释Sgf文本！");

        foreach (string sgf in EnumProps(value.Substring(1)))
            SgfProp.Create(this, sgf);
    }

    public void SetSgfText(string value, SgfParas paras)
    {
        Clear();

        if (value == null)
            return;

        if (!value.StartsWith(";"))
            throw new SgfException("无法解释Sgf文本！");

        // Same as SetSgfText(string), except that each created property implementing IParaProp is
        // then adjusted by paras.
        foreach (string sgf in EnumProps(value.Substring(1)))
        {
            SgfProp prop = SgfProp.Create(this, sgf);

            if (prop is IParaProp p)
                p.AdjustByPara(paras);
        }
    }
    #endregion

    public override string ToString()
    {
        return Str.Bracket(Std?.Tag) + SgfText;
    }

    #region private

    /// <summary>
    /// r2 starts at 1500 and is halved once for each level above 1, up to 9. For "4000+3", r2 = 375
    /// and the result is 4000 * 375 / 10000 + 1125 = 1275. A result above 1500 throws.
    /// </summary>
    private int Get(ref string txt, int idx)
    {
        int r1 = int.Parse(txt.Left(idx));
        int shu = Math.Min(9, int.Parse(txt.Substring(idx + 1)));
        int r2 = 1500;

        for (; shu > 1; shu--)
            r2 /= 2;

        int rate = r1 * r2 / 10000 + (1500 - r2);

        if (rate > 1500)
            throw Gbl.Exception();

        return rate;
    }

    private IEnumerable<SgfNode> GetPrevs()
    {
        // Yields this node first and the root last.
        for (SgfNode node = this; node != null; node = node.Prev)
            yield return node;
    }

    #endregion
}
