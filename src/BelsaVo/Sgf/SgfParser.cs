/*
 * Turns SGF text into games, node trees or Seq branches by consuming Val from the front: each
 * Parse method cuts off a sequence or node and leaves the rest in Val. SetFile splits the file
 * into parenthesised games, creates an empty game of each detected type and fills it through
 * ToGame. SetGame and SetSeq refill an existing game or sequence. ParseSequences chains ';' nodes
 * and branches on '(', while AddProp resolves '$' parameter references and NSEQ blocks through
 * Paras.
 */
using System;
using System.Linq;

namespace BelsaVo.Sgf
{
    public class SgfParser
    {
        /// <summary>
        /// Holds the unparsed remainder; the parse methods shorten it as they consume text, and
        /// ToString returns it.
        /// </summary>
        public string Val;
        public SgfParas Paras;

        #region 内部

        public static void SetFile(SgfFile file, string fileText)
        {
            file.Clear();
            var parser = new SgfParser(fileText);
            parser.Paras = SgfParas.FromFileText(parser);
            // The first game is parsed before the loop, so text that does not start with '(;'
            // throws. Only that first game gets AP and CA, and only when it has no AP.
            var game = parser.CreateGame(file);//新建文件，必然至少会有1个序列
            if (game.Val("AP") == null)//AP和CA代表（BelsaVo）
            {
                game.SetVal("AP", "BelsaVo:V6");
                game.SetVal("CA", "utf-8");
            }
            while (!parser.IsNullOrEmpty) parser.CreateGame(file);//空字符串或全空白
        }
        public static void SetGame(SgfGame game, string gameText)
        {
            // An existing game is emptied first, and the text must be wrapped in one pair of
            // parentheses.
            if (!game.IsEmpty)
            {
                game.Root.Nexts.Clear();
                game.Root.Clear();
            }
            var parser = new SgfParser(gameText.Trim());
            parser.去除首尾括号();
            parser.Paras = SgfParas.FromGameText(parser);
            game.Root.Clear();
            parser.ToGame(game);
        }
        public static void SetSeq(Seq seq, string seqText, SgfParas paras) { new SgfParser(seqText) { Paras = paras }.ToSeq(seq); }

        public bool IsNullOrEmpty { get { return string.IsNullOrEmpty(Val); } }

        #endregion
        #region 构造

        private static SgfParser FromGameText(string gameText) { var p = new SgfParser(gameText); p.Paras = SgfParas.FromGameText(p); return p; }
        private SgfParser(string val) { this.Val = val; }

        #endregion

        #region 解析文件

        private SgfGame CreateGame(SgfFile file)
        {
            var seq = ParseFirstSeq();
            // Each game's type and parameters come from its own text only.
            var type = SgfEx.检测类型(seq);
            if (type == SgfType.Unknown) throw new SgfException("不可识别的对局类型！");
            var parser = new SgfParser(seq);
            parser.去除首尾括号();
            parser.Paras = SgfParas.FromGameText(parser);

            // The game joins file before its text is parsed, so if ToGame throws, file keeps the
            // partly filled game.
            var game = file.CreateEmptyGame(type);
            parser.ToGame(game);
            return game;
        }

        #endregion
        #region Game

        private void ToGame(SgfGame game)
        {
            // Root properties pass through AddProp, and the root must then hold GM; ToSeq instead
            // clears its own target and needs no GM.
            if (Val[0] != ';') throw new SgfException("无法解释Sgf文本！");
            var rootText = ParseFirstNodeText();
            SgfNode.EnumProps(rootText.Substring(1)).ForEach(p => AddProp(game.Root, p));
            if (!game.Root.HasProp("GM")) throw new SgfException("非根节点Sgf文本！");
            ParseSequences(game.Root);
            game.定位开始节点();
        }
        private void ToSeq(Seq seq)
        {
            if (seq.IsGame) throw Gbl.Exception();
            if (Val[0] != ';') throw new SgfException("无法解释Sgf文本！");
            seq.Root.Clear();
            seq.Root.Nexts.Clear();
            var rootText = ParseFirstNodeText();
            SgfNode.EnumProps(rootText.Substring(1)).ForEach(p => AddProp(seq.Root, p));
            ParseSequences(seq.Root);
            seq.定位开始节点();
        }
        private void ParseSequences(SgfNode prev)
        {
            while (!IsNullOrEmpty)
            {
                var ch = this.Val[0];
                switch (ch)
                {
                    // After a '(' everything left must be variations. Each is cut off and parsed
                    // from the same prev, so all of them branch from it, and a remainder that does
                    // not start with '(;' throws.
                    case '(':
                        do
                        {
                            var seqText = ParseFirstSeq();
                            var parser = new SgfParser(seqText) { Paras = this.Paras };
                            parser.去除首尾括号();
                            parser.ParseSequences(prev);
                        } while (!IsNullOrEmpty);
                        return;
                    // Each pass drops text through the next '>', so everything after the first '<'
                    // is discarded, and a remainder without a '>' throws.
                    case '<':
                        do
                        {
                            int p = Val.IndexOf('>');
                            if (p < 0) throw new SgfException("尖括号不匹配！");
                            this.Val = this.Val.Substring(p + 1).TrimStart(default(char[]));
                        } while (!IsNullOrEmpty);
                        return;
                    default: //";"
                        // The new node is built from prev and then becomes prev, so the next ';'
                        // node is built from it in turn.
                        var nodeText = ParseFirstNodeText();
                        prev = new SgfNode(prev);
                        prev.SetSgfText(nodeText, Paras);
                        break;
                }
            }
        }
        private void AddProp(SgfNode node, string sgf)
        {
            // A repeated key merges only into an SgfMulti, adding just the values it lacks; any
            // other repeat throws. E.g., AB[aa] followed by AB[aa][bb] adds [bb].
            string key = StrEx.LeftIndex(sgf, '[');
            SgfProp prop = node.Prop(key);
            if (prop != null)
            {
                var sm = prop as SgfMulti;
                if (sm == null) throw new SgfException("不支持重复定义属性：" + key);
                string valsText = SgfMulti.ParseValues(sgf.Substring(key.Length)).Except(sm.Vals).Merge(v => "[" + v + "]");
                if (valsText != null) sm.SgfText += valsText;
                return;
            }

            if (key == "NSEQ") { CreateNSeq(node, sgf); return; }
            var p = SgfProp.Create(node, sgf);
            // A '$' value of a parameter property is replaced from Paras, e.g. $1 by Paras["$1"];
            // an undefined name throws.
            if (p is IParaProp && p.Val.StartsWith("$"))
            {
                if (!Paras.ContainsKey(p.Val)) throw new SgfException("未定义参数：" + p.Val);
                p.Val = Paras[p.Val];
            }
        }
        private SgfNSeq CreateNSeq(SgfNode node, string sgf)
        {
            // The bracket text, as shortened by StrEx.LeftMinus, must name a defined '$'
            // parameter. Its stored text is parsed by ToSeq, with the same Paras, into a new
            // SgfNSeq created on node.
            int startIndex = sgf.IndexOf('[');
            string key = StrEx.LeftMinus(sgf.Substring(startIndex + 1), -1);
            if (key[0] != '$') throw new SgfException("不可识别的NSEQ参数！");
            if (!Paras.ContainsKey(key)) throw new SgfException("未定义NSEQ的内容：" + key);

            var p = new SgfParser(Paras[key]) { Paras = this.Paras };
            var ss = new SgfNSeq(node, null);
            p.ToSeq(ss.Seq);
            return ss;
        }

        #endregion

        #region 小括号处理

        private void 去除首尾括号()
        {
            if (!Val.StartsWith("(") || !Val.EndsWith(")")) throw new SgfException("Sgf文本不可识别");
            this.Val = Val.Substring(1, Val.Length - 2).Trim();
        }

        public string ParseFirstSeq()//获取完整序列文本，如"(;app[]init[]RE[黑胜1目];a[aa];(;b[ab])(;b[cb]))"的第一个序列
        {
            if (!Val.StartsWith("(;")) throw new SgfException("不可识别的序列文本！");
            // The scan starts after the '(' so that paren is not counted. The result includes the
            // matching ')', and Val keeps what follows, left-trimmed.
            int endPos = FindEndPosForSequence(1);
            if (endPos < 0) throw new SgfException("Sgf文本括号匹配异常！");
            var txt = Val.Substring(0, endPos + 1);
            this.Val = Val.Substring(endPos + 1).TrimStart(default(char[]));
            return txt;
        }
        private int FindEndPosForSequence(int startPos)
        {
            // squaredCount is only ever 0 or 1. Inside a [...] value, '[' and parentheses are
            // ignored and a backslash skips one character; outside, parentheses are counted and a
            // ')' at depth 0 ends the sequence. E.g., in (;C[a)b];B[aa](;W[bb])) the ')' inside C
            // is ignored, (;W[bb]) nets zero, and the last ')' is returned.
            int squaredCount = 0, roundedCount = 0;
            do
            {
                switch (Val[startPos])
                {
                    case '[': if (squaredCount == 0) squaredCount++; break;
                    case '(': if (squaredCount == 0) roundedCount++; break;
                    case ']': if (squaredCount > 0) squaredCount--; break;
                    case ')':
                        if (roundedCount == 0 && squaredCount == 0) return startPos;
                        if (squaredCount == 0) roundedCount--; break;
                    case '\\': if (squaredCount > 0) startPos++; break;//\]  \)
                }
                startPos++;
            } while (startPos < Val.Length);
            return -1;
        }

        //提取第一个节点的全部文本，如ParseFirstNodeText("(;app[]init[]RE[黑胜1目]B[dd];a[aa];(;b[ab])(;b[cb])")
        private string ParseFirstNodeText()
        {
            if (Val == ";") { Val = ""; return ";"; }//EN中存在这个乱七八糟的节点
            // The node ends before the first ';', '(' or '<' outside a value; if none follows, all
            // of Val is the node and must end with ']'.
            int endpos = FindEndPosForNode(1);
            if (endpos < 0)
            {
                if (!Val.EndsWith("]")) throw new SgfException("节点文本不可识别！");
                var val = Val;
                this.Val = "";
                return val;
            }

            var node = Val.Substring(0, endpos).TrimEnd(default(char[]));
            this.Val = Val.Substring(endpos).TrimStart(default(char[]));
            if (node.Length > 1 && !node.EndsWith("]")) throw new SgfException("节点文本不可识别！");
            return node;
        }
        private int FindEndPosForNode(int startpos)
        {
            int squaredCount = 0;
            do
            {
                switch (Val[startpos])
                {
                    // Here a backslash skips the next character both inside and outside values,
                    // unlike in FindEndPosForSequence.
                    case '\\': startpos++; break;//\]
                    case '[': if (squaredCount == 0) squaredCount++; break;
                    case ']': if (squaredCount > 0) squaredCount--; break;
                    default: if (squaredCount <= 0 && Val[startpos].In(';', '(', '<')) return startpos; break;
                }
                startpos++;
            } while (startpos < Val.Length);
            return -1;
        }

        #endregion

        public override string ToString() { return Val; }
    }
}
