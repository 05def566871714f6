/*
 * Wraps one sequence of an SGF file as a game: SgfGame finds its neighbours through its index in
 * the owning SgfFile, classifies itself by the name of its SgfType value, reads root-node
 * properties, and derives a title for sequences that carry no AP property from the nearest earlier
 * game that has one. SwapCore applies a coordinate transform to moves, captured stones, setup
 * stones, marks and selections in every node. SgfGameP and SgfVp add answer flags and a factory
 * from fixed SGF text, and SgfD exposes game-information properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelsaVo.Sgf
{
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class SgfGame : Seq
    {
        public SgfFile File { get; internal set; }

        public WareElm Ware { get { return File.Ware; } }

        /// <summary>
        /// Looked up with IndexOf on each call, so NextGame and PrevGame each search the file more
        /// than once. Without an owning file the index is 0.
        /// </summary>
        public int Index { get { return File == null ? 0 : File.IndexOf(this); } }

        public bool HasNextGame { get { return Index < File.Count - 1; } }

        public bool HasPrevGame { get { return Index > 0; } }

        public SgfGame NextGame { get { return Index < File.Count - 1 ? File[Index + 1] : null; } }

        public SgfGame PrevGame { get { return Index > 0 ? File[Index - 1] : null; } }

        /// <summary>
        /// Walks back while this game has no AP property. For games [A with AP, B, C], C.RootGame
        /// checks B and then stops at A. A first game without AP returns itself.
        /// </summary>
        public SgfGame RootGame { get { return Is连续的序列 && PrevGame != null ? PrevGame.RootGame : this; } }

        //// 序列判断

        public SgfType Type { get { return SgfEx.GetType(GM, TYPE); } }

        /// <summary>
        /// Tests the last two decimal digits of the enum value: 112 gives 12 and is true, 105 gives
        /// 5 and is false.
        /// </summary>
        public bool Is故事内容 => (int)Type % 100 >= 10;

        /// <summary>
        /// This and the predicates below test the first letter or the ending of the enum member's
        /// name, so renaming members changes the results.
        /// </summary>
        public bool Is围棋内容 => Type.ToString()[0] == 'W';

        public bool Is中象内容 => Type.ToString()[0] == 'X';

        public bool Is国象内容 => Type.ToString()[0] == 'Y';

        public bool Is非棋类内容 => Type.ToString()[0] == 'V';

        public bool Is题目 => Type.ToString().EndsWith("题目");

        public bool Is题目或局面 => Is题目 || Is局面;

        public bool Is课件 => Type.ToString().EndsWith("课件");

        public bool Is课件或复盘 => Is课件 || Is复盘;

        public bool Is课件或故事 => Is课件 || Is故事内容;

        public bool Is对局 => Type.ToString().EndsWith("对局");

        public bool Is棋谱 => Type.ToString().EndsWith("棋谱");

        /// <summary>
        /// Gives the same result as Is对局 || Is棋谱.
        /// </summary>
        public bool Is对局或棋谱 => Type.ToString().EndsWith("对局") || Type.ToString().EndsWith("棋谱");

        public bool Is复盘 => Type.ToString().EndsWith("复盘");

        public bool Is棋道 => Type.ToString().EndsWith("棋道");

        public bool Is局面 => Type.ToString().EndsWith("局面");

        public bool Is儿歌 => Type.ToString().EndsWith("儿歌");

        public bool Is知识题 => Type.ToString().EndsWith("知识题");

        public bool Is视频 => Type.ToString().EndsWith("视频");

        // seq正统属性

        public int GM { get { return Root.Int("GM"); } }

        public string AP { get { return Val("AP"); } }

        /// <summary>
        /// 连续序列判断：没有AP属性的序列即为连续的序列。
        /// </summary>
        public bool Is连续的序列 { get { return AP == null; } }

        public string SZ { get { return Val("SZ"); } }

        /// <summary>
        /// Without an SZ value the size defaults to 19 when GM is 1 and to 9 otherwise, so GM 50
        /// gives 9.
        /// </summary>
        public int Size { get { return Root.Int("SZ", GM == 1 ? 19 : 9); } }

        // seq主要属性

        public string SO { get { return Val("SO"); } }

        public string GN { get { return Val("GN"); } }

        /// <summary>序列的Title取GN属性，如果没有则按连续序列的特殊规则编码</summary>
        public virtual string Title
        {
            // A GN value always wins. Otherwise a game with AP gets null, and a game without AP is
            // numbered by its distance from the nearest earlier game with AP. With [A(AP, GN "X"),
            // B, C], B gives "X#1" and C gives "X#2"; with no such earlier game the result is
            // null.
            get
            {
                var gn = GN;
                if (gn != null) return gn;
                if (!Is连续的序列) return null;
                var i = 1;
                for (var item = PrevGame; item != null; item = item.PrevGame)
                {
                    if (!item.Is连续的序列)
                        return item.GN + "#" + i;
                    ++i;
                }
                return null;
            }
        }

        /// <summary>
        /// Empty means the root has no following node, no setup stones, no move, no marks and no Q
        /// or M property.
        /// </summary>
        public bool IsEmpty { get { return !Root.HasNext && !Root.IsSetup && !Root.IsStd && !Root.HasMark && !Root.HasProp("Q") && !Root.HasProp("M"); } }

        /// <summary>
        /// Sums only the main line, truncating each node's Duration to int before adding.
        /// GetAllGameDuration repeats the same loop.
        /// </summary>
        public int TotalDuration { get { var i = 0; for (var node = Root; node != null; node = node.Next) i += (int)node.Duration; return i; } }

        /// <summary>序列的SGF文本</summary>
        public string GameText
        {
            // Reading serializes the whole game, and setting parses the text back into this same
            // object.
            get { return SgfMaker.FromGame(this); }
            set { SgfParser.SetGame(this, value); }
        }

        protected internal SgfGame() { }

        /// <summary>全部序列</summary>
        public IEnumerable<Seq> AllSeqs { get { for (Seq item = this; item != null; item = item.Next) yield return item; } }

        /// <summary>全部节点</summary>
        public IEnumerable<SgfNode> AllNodes { get { foreach (var seq in AllSeqs) foreach (var node in seq.AllNodes) yield return node; } }

        /// <summary>主线节点</summary>
        public IEnumerable<SgfNode> MainNodes { get { for (var item = Root; item != null; item = item.Next) yield return item; } }

        /// <summary>获取全部的时长</summary>
        public int GetAllGameDuration()
        {
            var i = 0;
            for (var node = Root; node != null; node = node.Next) i += (int)node.Duration;
            return i;
        }

        /// <summary>交换盘面xy</summary>
        public void SwapXY()
        {
            // Transposes the board, so (3,5) becomes (5,3).
            SwapCore(c => new XY(c.y, c.x));
        }

        /// <summary>垂直镜像交换棋盘上的棋子（左右交换）</summary>
        public void SwapVertical()
        {
            // Maps y onto Size + 1 - y: on a 19 board y=1 becomes 19 and y=10 stays 10.
            SwapCore(c => new XY(c.x, Game.Size + 1 - c.y));
        }

        /// <summary>水平镜像交换棋盘上的棋子（上下交换）</summary>
        public void SwapHorizental()
        {
            SwapCore(c => new XY(Game.Size + 1 - c.x, c.y));
        }

        /// <summary>交换盘面坐标的工具方法</summary>
        private void SwapCore(Func<XY, XY> swap)
        {
            // Turns a coordinate into the text of its transformed position, for rebuilding
            // property values.
            Func<XY, string> coor = c => swap(c).ToString();
            foreach (var node in AllNodes)
            {
                // 标准节点的下子位置交换
                if (node.IsStd && !node.Xy.IsPass)
                {
                    // Passes are skipped because they have no board point to move.
                    node.Std.Xy = swap(node.Std.Xy);
                    if (node.Std.HasPrisoner)
                    {
                        // Captured stones are kept in Tag as comma-separated coordinates, so they
                        // are rewritten, and a trailing "/Ko" marker is carried over.
                        var str = node.Std.Prisoners.Join(coor, ",");
                        if (node.Std.Tag.ToString().EndsWith("/Ko")) str += "/Ko";
                        node.Std.Tag = str;
                    }
                }
                // 摆子
                foreach (var setup in node.OfType<WqSetup>())
                {
                    // HA values are not coordinates and are left unchanged.
                    if (setup.Key == "HA") continue;
                    // ToArray runs the lazy Select before Vals is cleared.
                    var ps = setup.Coors.Select(coor).ToArray();
                    setup.Vals.Clear();
                    setup.Vals.AddRange(ps);
                }
                // 标记
                foreach (var mark in node.OfType<SgfMark>())
                {
                    // LB values have the form "coordinate:text", so only the part before the colon
                    // is transformed. IsType appears to report a label, and then the plain rebuild
                    // below is skipped.
                    if (mark.IsType<SgfLB>(lb =>
                    {
                        for (var i = 0; i < mark.Vals.Count; i++)
                        {
                            mark.Vals[i] = string.Format("{0}:{1}", swap(XY.Parse(mark.Vals[i].LeftPart(':'))), mark.Vals[i].RightPart(':'));
                        }
                    })) continue;
                    var ps = mark.Coors.Select(coor).ToArray();
                    mark.Vals.Clear();
                    mark.Vals.AddRange(ps);
                }
                // SeLect
                foreach (var mark in node.OfType<SgfSeLect>())
                {
                    var ps = mark.Coors.Select(coor).ToArray();
                    mark.Vals.Clear();
                    mark.Vals.AddRange(ps);
                }
            }
        }



        public string ADebugSgfText { get { return GameText; } } // 调试用

        public SgfNode[] ADebugMainNodes { get { return MainNodes.ToArray(); } } // 调试用

        /// <summary>
        /// Subtracts one for the root, so a root plus three moves shows 手数:3.
        /// </summary>
        public override string ToString() { return string.Format("{0}({1},手数:{2})", Title, TYPE, MainNodes.Count() - 1); }
    }

    /// <summary>题目类序列的基类</summary>
    public abstract class SgfGameP : SgfGame
    {
        /// <summary>获取该序列在序列集合中的索引</summary>
        public int Position { get { return File == null ? 0 : File.IndexOf(this); } }

        /// <summary>正确答案标志</summary>
        public string AnswerFlags { get; set; }

        /// <summary>题目要求：问答题取题目内容，其他取首节点的注释</summary>
        public string 题目要求 { get { return TYPE == "问答题" ? Q题目内容 : Begin.Comment; } }

        protected SgfGameP() { }
    }

    /// <summary>
    /// Default parses a fixed SGF string through SgfFile.CreateGame and casts the result.
    /// </summary>
    public class SgfVp : SgfGameP
    {
        public static SgfVp Default() { return (SgfVp)SgfFile.CreateGame<SgfVp>("(;GM[50]FF[4]AP[BelsaVo:V6]CA[utf-8]GN[知识题])"); }
    }

    /// <summary>带对局信息属性的序列</summary>
    public class SgfD : SgfGame
    {
        // 标准对局信息属性

        public string EV { get { return Val("EV"); } }

        public string RO { get { return Val("RO"); } }

        /// <summary>
        /// Null without EV; otherwise the round is appended in brackets when present, so "Cup" and
        /// "Final" give "Cup(Final)".
        /// </summary>
        public string EventAndRound { get { return EV == null ? null : EV + (RO == null ? null : "(" + RO + ")"); } }

        public string PB { get { return Val("PB"); } }

        public string BR { get { return Val("BR"); } }

        public string BlackNameAndRank
        {
            // Starts from the player name and joins the rank onto it through Str.JoinBracket.
            get { Str str = PB; str.JoinBracket(BR); return str; }
        }

        public string PW { get { return Val("PW"); } }

        public string WR { get { return Val("WR"); } }

        public string WhiteNameAndRank
        {
            get { Str str = PW; str.JoinBracket(WR); return str; }
        }

        public string BT { get { return Val("BT"); } }

        public string WT { get { return Val("WT"); } }

        public string PC { get { return Val("PC"); } }

        public string DT { get { return Val("DT"); } }

        public string TM { get { return Val("TM"); } }

        public string AN { get { return Val("AN"); } }

        public string GC { get { return Val("GC"); } }

        public string RC { get { return Val("RC"); } }
    }
}
