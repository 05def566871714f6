/*
 * Loads one SGF sequence into memory as a root node with its main line and variation branches, and
 * reads nearly all of its settings from property values on that root. The properties turn those
 * root values into the game kind, puzzle question and answer, lettered choices, sound ids and the
 * side that moves first. Begin is only set by 定位开始节点, which walks forward from Root as AUTOSHOW
 * says. AllNodes walks the whole tree depth-first, and EnumResources uses it to gather distinct
 * sound, picture and cursor resource ids from the root and every node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaVo.Wf;
using BelsaVo.Sgf.Wq;
using BelsaVo.Sgf.Xq;
using BelsaVo.Sgf.Yq;

namespace BelsaVo.Sgf
{
    /// <summary>序列：从SGF文本装载到内存的对象</summary>
    /// <remarks>一个序列(Seq) = 所有节点(Node)及其变化图(Variation)</remarks>
    public class Seq
    {
        #region 属性
        /// <summary>序列所属的游戏</summary>
        public SgfGame Game { get; private set; }

        /// <summary>序列所属的文档</summary>
        public SgfFile File { get { return Game.File; } }

        /// <summary>本序列是文档的游戏序列还是教学序列</summary>
        public bool IsGame { get { return this is SgfGame; } }

        /// <summary>游戏序列的项目类型</summary>
        public string 项目
        {
            get
            {
                // The remainder of GM modulo 50 picks the kind, so GM 51 and GM 1 both give 围棋;
                // any remainder other than 1, 7 or 3 gives 其他.
                switch (Game.GM % 50)
                {
                    case 1: return "围棋";
                    case 7: return "中象";
                    case 3: return "国象";
                    default: return "其他";
                }
            }
        }

        /// <summary>返回序列根节点定义的 某一属性值</summary>
        public string Val(string key)
        {
            // Only the root is read, so a key set on a later node is not seen here.
            return Root.Val(key);
        }

        /// <summary>设置序列根节点定义的 某一属性值</summary>
        public void SetVal(string key, string val)
        {
            Root.SetProp(key, val);
        }

        /// <summary>序列的根节点</summary>
        public SgfNode Root { get; private set; }

        /// <summary>序列实际开始的节点（由AUTOSHOW决定）</summary>
        public SgfNode Begin { get; private set; }

        /// <summary>序列自身最后1手棋的节点</summary>
        public SgfNode Last
        {
            get
            {
                // Only the Next link is followed at each node, so the walk ends at the last node
                // of the main line and never enters another branch in Nexts.
                SgfNode node = Root;
                while (true)
                {
                    if (node.Next == null)
                        return node;
                    node = node.Next;
                }
            }
        }

        /// <summary>序列的根节点定义的TYPE内容</summary>
        public string TYPE { get { return Val("TYPE"); } }

        /// <summary>序列的根节点定义的NSEQ内容</summary>
        public Seq Next { get { return Root.Prop<SgfNSeq>()?.Seq; } }

        /// <summary>序列的根节点定义的AUTOSHOW内容</summary>
        public string AutoShow { get { return Val("AUTOSHOW"); } }

        /// <summary>序列的根节点定义的AUTOANSWER内容</summary>
        public bool AutoAnswer { get { return Val("AUTOANSWER") != "F"; } }

        /// <summary>序列的根节点定义的Q内容</summary>
        public SgfQ Q { get { return Root.Prop<SgfQ>(); } }

        /// <summary>【谜题】序列的根节点定义的题目内容</summary>
        public string Q题目内容 { get { return StrEx.LeftIndex(Q.Vals[0], '$'); } }

        /// <summary>【谜题】序列的根节点定义的校验答案</summary>
        public string Q答案 { get { return StrEx.RightIndex(Q.Vals[0], '$'); } }

        /// <summary>【选择题】选择题中的选项内容</summary>
        public IEnumerable<string> 选择题选项内容
        {
            get
            {
                // The lambda captures ch and increments it per item, so Vals [q, "red", "blue"]
                // yields "A. red" then "B. blue".
                char ch = 'A';
                // Skip(1) drops Vals[0], which holds the question text and its '$'-separated
                // answer.
                return Q.Vals.Skip(1).Select(v => string.Format("{0}. {1}", ch++, v));//选项
            }
        }

        /// <summary>默认的音频ID</summary>
        public string QSnd { get { return Val("QSND"); } }

        /// <summary>符号演示的模式</summary>
        public string MStarTo { get { return Val("MSTARTO"); } }

        /// <summary>符号对应的操作</summary>
        public string MOp { get { return Val("MOP"); } }

        /// <summary>获得序列的根节点定义的IDIOM</summary>
        public SgfIdiom Idiom { get { return Root.Prop<SgfIdiom>(); } }

        /// <summary>答案</summary>
        public string A { get { return Val("A"); } }

        /// <summary>序列的根节点定义的ASEQ内容</summary>
        public string ASeq { get { return Val("ASEQ"); } }

        /// <summary>正确的音效</summary>
        public string ASnd { get { return Val("ASND"); } }

        /// <summary>判断谁先走：围棋看HA和PL，中象、国象看FEN</summary>
        public ColorType FirstPlayer
        {
            get
            {
                switch (项目)
                {
                    case "围棋":
                        // A HA setup above 1 on the root makes white move first; 0, 1 or an
                        // unparsed value falls through to PL. SingleOrDefault throws if the root
                        // holds two HA setups.
                        var ha = Root.OfType<WqSetup>().SingleOrDefault(s => s.Key == "HA");
                        if (ha != null && ha.Vals[0].ToInt(0) > 1) return ColorType.白;
                        // PL "W" or "w" gives white; any other value, or no PL, gives black.
                        return Val("PL").In("W", "w") ? ColorType.白 : ColorType.黑;
                    case "中象": return Xq.FenHelper.Is黑先(Root.Prop<SgfFen>()) ? ColorType.黑 : ColorType.白;
                    case "国象": return Yq.FenHelper.Is黑先(Root.Prop<SgfFen>()) ? ColorType.黑 : ColorType.白;
                    // Kinds other than the three handled ones have no first-move rule and throw.
                    default: throw Gbl.Exception();
                }
            }
        }

        #endregion

        /// <summary>
        /// Only a subclass that is an SgfGame can use this, otherwise the cast throws; a game
        /// sequence is its own Game.
        /// </summary>
        protected Seq()
        {
            Game = (SgfGame)this;    //Seq父类，SgfGame子类
            Root = new SgfNode(this);
        }

        /// <summary>
        /// Used for sequences that belong to an existing game, so Game and File resolve through
        /// that game.
        /// </summary>
        public Seq(SgfGame game)//读取文件时所进入的游戏序列的构造方法
        {
            Game = game;
            Root = new SgfNode(this);
        }

        /// <summary>由AUTOSHOW确定开始位置</summary>
        public void 定位开始节点()
        {
            // Begin starts at Root, so every early return below leaves it there.
            Begin = Root;

            //非谜题不看AUTOSHOW
            if (Val("TYPE")?.EndsWith("题") == false) return;

            var val = Val("AUTOSHOW");
            if (val == null) return;

            if (val == "最后")
            {                                                        //最后1手
                while (Begin.HasNext) Begin = Begin.Next;
            }
            else
            {                                                                //指定的手数
                // Any other value is a move count: "3" steps Next three times from Root, and a
                // value ToInt(0) turns into 0 or less leaves Begin at Root.
                for (int i = 0; i < val.ToInt(0); i++)
                {
                    // A main line shorter than the count throws instead of stopping at its end.
                    if (!Begin.HasNext)
                        throw new SgfException("无法定位AUTOSHOW的位置！");
                    Begin = Begin.Next;
                }
            }
        }

        /// <summary>枚举序列中的所有节点</summary>
        public IEnumerable<SgfNode> AllNodes
        {
            get { return EnumAllNodesCore(Root); }
        }

        /// <summary>枚举所有节点</summary>
        private static IEnumerable<SgfNode> EnumAllNodesCore(SgfNode node)
        {
            // Pre-order: the node itself, then each branch in Nexts order is walked completely
            // before the next sibling; each tree level adds one nested enumerator.
            yield return node;
            foreach (var next in node.Nexts)
                foreach (var n in EnumAllNodesCore(next))
                    yield return n;
        }

        /// <summary>枚举资源</summary>
        public IEnumerable<string> EnumResources
        {
            // Distinct lists a resource used on several nodes once.
            get { return EnumResourcesCore().Distinct(); }
        }

        private IEnumerable<string> EnumResourcesCore()
        {
            // The root's QSND default sound is yielded before any node's sounds.
            var val = Val("QSND");
            if (val != null) yield return val;
            foreach (var node in AllNodes)
            {
                var snd = node.Prop<SgfSnd>();
                if (snd != null)
                    yield return snd.Val;

                var idiom = node.Prop<SgfIdiom>();
                if (idiom != null)
                {
                    // Only the idiom's non-null sound and picture slots are yielded.
                    foreach (var res in new[] { idiom.Snd1, idiom.Snd2, idiom.Pic1, idiom.Pic2 }.Where(r => r != null))
                        yield return res;
                }

                var pic = node.Prop<SgfPic>();
                if (pic != null)
                {
                    foreach (var prop in pic.Sprites)
                    {
                        // Only sprites named JVG contribute their Rid.
                        if (prop.Name == "JVG")
                            yield return prop.Rid;
                    }
                }

                // The cast gives null when CUR is missing or is not an SgfMulti, and then nothing
                // is added.
                var cur = node.Prop("CUR") as SgfMulti;
                if (cur != null)
                {
                    foreach (var next in node.Nexts)
                    {
                        if (next.Prop("CUR") != null)
                        {
                            // When this node and at least one child both carry CUR, the fifth CUR
                            // value of this node, or "5|3" if it has fewer than five, is split at
                            // '|'; "5|3" yields "wq:5j3" and "wq:5end3". The break adds the pair
                            // once per node however many children match.
                            var v = cur.Vals.Count >= 5 ? cur.Vals[4] : "5|3";
                            var vv = v.Split('|');
                            yield return "wq:" + vv[0] + "j" + vv[1];
                            yield return "wq:" + vv[0] + "end" + vv[1];
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the sequence back into SGF text through SgfMaker.
        /// </summary>
        public override string ToString() { return SgfMaker.FromSeq(this, null); }
    }
}
