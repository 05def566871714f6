/*
 * Base of all SGF properties: the static factory picks a subclass from the key, lets that subclass
 * parse the text through its SgfText setter, then attaches it to the node. Single-value subclasses
 * use the Key[Val] format handled here, while multi-value ones override SgfText. CheckValid does
 * nothing here and is overridden where a value has checkable meaning.
 */
namespace BelsaVo.Sgf {
    /// <summary>SGF文件属性</summary>
    public abstract class SgfProp {
        /// <summary>工厂方法，模板方法</summary>
        public static SgfProp Create(SgfNode node, string sgf) {
            // A text with no '[' makes IndexOf return -1 and Substring throw before any
            // SgfException; NSEQ is refused because SgfNSeq must be built from a Seq.
            var key = sgf.Substring(0, sgf.IndexOf('[')).Trim();
            if (key == "NSEQ")
                throw new SgfException("无法解释Sgf文本！");

            SgfProp result;

            // The tests run in order, so a key recognized as setup or standard never reaches the
            // specific cases; setup keys are resolved by the node's game type.
            if(SgfEx.IsSetup(key))
                switch(node.Seq.项目) {
                case "围棋":
                    result = new WqSetup();
                    break;
                case "中象":
                    result = new XqFen();
                    break;
                case "国象":
                    result = new YqFen();
                    break;
                default:
                    throw new SgfException("项目不支持的Setup关键字：" + sgf);
                }// switch
            else if(SgfEx.IsStandard(key))
                result = new SgfStd();
            else
                switch(key) {
                case "LB":
                    result = new SgfLB();
                    break;
                case "SL":
                    result = new SgfSeLect();
                    break;
                case "Q":
                    result = new SgfQ();
                    break;
                case "JVG":
                    result = new SgfJvg();
                    break;
                default:
                    // Marks and info keys are tested before the named keys below, and anything
                    // unmatched becomes SgfUnknown, so no key is rejected at this stage.
                    if(SgfEx.IsMark(key))
                        result = new SgfMark();
                    else if(SgfEx.IsInfo(key))
                        result = new SgfInfo();
                    else switch(key) {
                    case "C":
                        result = new SgfComment();
                        break;
                    case "SND":
                        result = new SgfSnd();
                        break;
                    case "QSND":
                        result = new SgfQSnd();
                        break;
                    case "FRH":
                        result = new SgfFreehand();
                        break;
                    case "PIC":
                        result = new SgfPic();
                        break;
                    case "P":
                        result = new SgfP();
                        break;
                    case "N":
                        result = new SgfName();
                        break;
                    case "T":
                        result = new SgfTime();
                        break;
                    case "MN":
                        result = new SgfMoveNumber();
                        break;
                    case "KEEPMARK":
                        result = new SgfKeepMark();
                        break;
                    case "IDIOM":
                        result = new SgfIdiom();
                        break;
                    case "M":
                        result = new SgfM();
                        break;
                    case "GSX":
                        result = new SgfGsx();
                        break;
                    case "CAP":
                        result = new SgfCap();
                        break;
                    case "ERRSTEP":
                        result = new SgfErrStep();
                        break;
                    default:
                        result = new SgfUnknown();
                        break;
                    }// switch
                    break;
                }// switch

            // node.Add runs only after the SgfText setter returns, so a property whose text fails
            // to parse is never added to the node.
            result.Node = node;
            result.SgfText = sgf;
            node.Add(result);
            return result;
        }
        /// <summary>又结构性的参数化判定</summary>
        public static bool Is参数化(string text) =>

            text != null &&
                (text.IndexOfAny(";[]".ToCharArray()) >= 0 ||
                StrEx.ContainsCR(text) && StrEx.GetWidth(text) > 100);

        public SgfNode Node { get; protected set; }
        /// <summary>当前 Sgf 属性的名称部分</summary>
        public string Key { get; protected internal set; }
        /// <summary>当前 Sgf 属性的值部分，虚拟的，推荐的重写法</summary>
        public virtual string Val { get; protected internal set; }

        /// <summary>基于当前的信息获取 Sgf 文本。只能用于单值属性</summary>
        public virtual string SgfText {
            get {
                // A blank Key throws; Val is written as stored, inside one pair of brackets.
                if(Str.IsNullOrWhiteSpace(Key)) throw Gbl.Exception();
                var val = Val;
                return Key + "[" + val + "]";
            }
            set {
                // Only the first bracketed value is read; any text after its closing ']' is
                // ignored.
                var li = value.IndexOf('[');
                if(li < 0)
                    throw new SgfException("无法解释Sgf文本！");
                Key = value.Substring(0, li).Trim();
                Val = ParseValue0(value.Substring(li));
            }
        }

        /// <summary>
        /// Finds the first ']' not preceded by a backslash and unescapes "\]" in the result, so
        /// "[a\]b]" yields a]b; if no unescaped ']' remains, it calls Gbl.Break and returns null.
        /// </summary>
        static string ParseValue0(string valTexts) {
            Gbl.Assert(valTexts[0] == '[');
            var ri = valTexts.IndexOf(']');
            while(ri > 0 && valTexts[ri - 1] == '\\') ri = valTexts.IndexOf(']', ri + 1);
            if(ri < 0) { Gbl.Break(); return null; }
            return valTexts.Substring(1, ri - 1).Replace("\\]", "]");
        }

        /// <summary>对有明确语义的属性添加语义正确性验证</summary>
        /// <exception cref="SgfException">属性值不符合 Sgf 要求。</exception>
        public virtual void CheckValid() { }

        public override string ToString() => SgfText;

        /// <summary>
        /// Protected, so instances are only made through subclasses.
        /// </summary>
        protected SgfProp() { }
    }// class SgfProp
}
