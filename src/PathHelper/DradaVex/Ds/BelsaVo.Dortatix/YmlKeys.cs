/*
 * Defines the property objects a Node carries in Yml text. Each property holds a key, a value and
 * trailing Notes. Its Line view renders it as "Key: Val" text and parses it back, and CheckValid
 * throws YmlException on content it rejects. KvProp is the single-value base: Std subclasses read
 * the value as an XY move, Fen subclasses check FEN board strings, Mark subclasses hold
 * comma-separated coordinates, and Comment quotes and escapes free text. LstProp and DicProp carry
 * nested child lines, with DicProp building each child through Node.CreateEmptyProp. Several
 * checks read Node.Game.Size, so Node must be set before CheckValid runs.
 */
using BelsaVo.Boards;
using BelsaVo.Dortatix.Wq;
using System;
using System.Collections.Generic;
using System.Linq;
using static BelsaVo.Dortatix.YmlKeys;

namespace BelsaVo.Dortatix
{
    /// <summary>
    /// A bare key plus Notes text that is appended verbatim after it when rendered; converting a
    /// string sets only Key and leaves Notes null, which string concatenation treats as empty.
    /// </summary>
    public class KeyData
    {
        public string Notes;

        public static implicit operator KeyData(string data) => new KeyData { Key = data };
        public string Key { get; set; }

        public override string ToString()
        {
            return Key + Notes;
        }
    }

    #region Kv属性	
    public class KvProp : KeyData, IProp
    {
        public Node Node { get; set; }
        public string Val { get; set; }

        /// <summary>
        /// Renders "Key: Val" followed by Notes and links the new Line back to this prop; for
        /// example Key "B", Val "dd", Notes " #x" gives "B: dd #x". A blank Key throws instead.
        /// </summary>
        public virtual Line Line
        {
            get
            {
                if (Str.IsNullOrWhiteSpace(Key)) throw Gbl.Exception();

                var line = (Line)(Key + ": " + Val + Notes);
                line.Prop = this;
                return line;
            }
            // The fields are assigned before the checks, so a value that throws still leaves its
            // Key, Val and Notes in place. A null key, an empty value or a value starting with a
            // space is rejected.
            set
            {
                Key = value.Key;
                Val = value.Val;
                Notes = value.Notes;

                if (value.Key == null) throw new YmlException("要求键值对：" + value);
                if (string.IsNullOrEmpty(Val) || Val.StartsWith(" ")) throw new YmlException("非法的KV属性值：" + value);
            }
        }


        /// <summary>
        /// The base check only knows a few keys: a null key may not carry a value, Snd must be
        /// eight characters starting with R, and PL must be W or B in either case; any other key
        /// passes.
        /// </summary>
        public virtual void CheckValid()
        {
            switch (Key)
            {
                case null:
                    if (Val != null) throw new YmlException("不可识别的内容：" + Val);
                    break;

                case "Snd":
                    if (!Val.StartsWith("R") || Val.Length != 8) throw new YmlException("不可识别的Snd内容：" + Val);
                    break;

                case "PL":
                    if (Val.NotIn("W", "w", "B", "b")) throw new YmlException("不可识别的PL内容：" + Val);
                    break;
            }
        }
        public override string ToString() => Str.JoinsWith(": ", Key, Val) + Notes;
    }

    public class MultiXyProp : KvProp { }

    /// <summary>
    /// A move property whose Val is parsed as an XY on every read, so From, To and Xy all reparse
    /// the text.
    /// </summary>
    public abstract class Std : KvProp
    {
        public XY Xy { get => XY.Parse(Val); set => Val = value.ToString(); }
        public XY From { get => Xy.From; }
        public XY To { get => Xy.To; }
        /// <summary>
        /// Only the key "B" counts as black; every other key, including unknown ones, reports
        /// White.
        /// </summary>
        public ColorType Color { get => IsBlack ? ColorType.Black : ColorType.White; }
        public bool IsBlack { get => Key == "B"; }
        public bool IsWhite { get => Key == "W"; }
        public bool IsRed { get => Key == "W"; }
        /// <summary>
        /// A pass is written as "*", an empty value or "pass".
        /// </summary>
        public bool IsPass { get => Val.In("*", "", "pass"); }
    }

    /// <summary>
    /// Move is attached from inside the assembly after the move is played, and is null until then.
    /// </summary>
    public class WqStd : Std
    {
        public BelsaVo.Dortatix.Wq.Move Move { get; internal set; }

        /// <summary>
        /// A pass returns false before Move is touched, so pass moves never need a Move object
        /// here.
        /// </summary>
        public bool HasPrisoner { get => !Xy.IsPass && Move.HasPrisoner; }
        public IEnumerable<XY> Prisoners { get => Move?.Prisoners; }
        public XY Ko { get => Move.Ko; }

        /// <summary>
        /// Passes are accepted; any other point must lie within 1..Game.Size, which requires Node
        /// and its Game to be set.
        /// </summary>
        public override void CheckValid()
        {
            if (Xy.IsPass) return;
            if (Xy.InRange(1, this.Node.Game.Size)) return;
            throw new YmlException("非法坐标范围：" + Val);
        }

        /// <summary>
        /// Appends the move in parentheses only when a Move is attached; a null string adds
        /// nothing.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + (Move == null ? null : string.Format("({0})", Move));
        }
    }

    public class XqStd : Std
    {
        public BelsaVo.Dortatix.Xq.Move Move { get; internal set; }
        public string 经典读法 { get => Move.经典读法; }
        /// <summary>
        /// Passes take no delay; other moves derive it from the squared distance between From and
        /// To.
        /// </summary>
        public int 走子动画延时 { get => Xy.IsPass ? 0 : 走子动画延时Core(From, To); }
        /// <summary>
        /// Uses squared distance: up to 4 gives 3, 60 or more gives 10, and values between give 3
        /// plus one step per 8. From (1,1) to (1,5): 0+16=16, so 3+(16-4)/8 = 4. The largest value
        /// below the cap, 59, gives 9, so results stay within 3..10.
        /// </summary>
        private static int 走子动画延时Core(XY From, XY To)
        {
            int 相距格数 = (From.x - To.x) * (From.x - To.x) + (From.y - To.y) * (From.y - To.y);
            if (相距格数 <=  4) return 3;
            if (相距格数 >= 60) return 10;

            return 3 + (相距格数 - 4) / 8;
        }

        /// <summary>
        /// Both endpoints must have x in 1..9 and y in 1..10, a fixed board size unlike the
        /// Game.Size check used by WqStd.
        /// </summary>
        public override void CheckValid()
        {
            if (IsPass) return;
            if (From.x.Between(1, 9) && To.x.Between(1, 9) && From.y.Between(1, 10) && To.y.Between(1, 10)) return;
            throw new YmlException("非法坐标范围：" + Val);
        }
        public override string ToString()
        {
            return base.ToString() + MoveText();
        }
        /// <summary>
        /// A normal move shows only 经典读法 in parentheses; other move types add the type after a
        /// comma, for example "(读法,类型)".
        /// </summary>
        private string MoveText() => Move == null ? null : Move.Type == BelsaVo.Dortatix.Xq.MoveType.正常 ? "(" + Move.经典读法 + ")" : string.Format("({0},{1})", Move.经典读法, Move.Type);
    }

    public class YqStd : Std
    {
        public BelsaVo.Dortatix.Yq.Move Move { get; internal set; }
        /// <summary>
        /// With no Move attached the text is "pass".
        /// </summary>
        public string PgnText { get => Move == null ? "pass" : Move.PgnText; }
        public int 走子动画延时 { get => Xy.IsPass ? 0 : 走子动画延时Core(From, To); }
        /// <summary>
        /// When the Move is flagged 王车易位, the delay of its second piece path is added to the main
        /// path, so such a move takes the sum of both delays.
        /// </summary>
        public int 走子动画延时_考虑王车易位 { get => Xy.IsPass ? 0 : 走子动画延时Core(From, To) + (Move?.Is王车易位 ?? false ? 走子动画延时Core(Move.王车易位From, Move.王车易位To) : 0); }
        private static int 走子动画延时Core(XY From, XY To)
        {
            int 相距格数 = (From.x - To.x) * (From.x - To.x) + (From.y - To.y) * (From.y - To.y);

            if (相距格数 <= 4) return 3;
            if (相距格数 >= 60) return 10;

            return 3 + (相距格数 - 4) / 8;
        }
        
        public override void CheckValid()
        {
            if (IsPass) return;
            // Both endpoints must lie in 1..8 on both axes.
            if (From.InRange(1, 8) && To.InRange(1, 8)) return;
            throw new YmlException("非法坐标范围：" + Val);
        }
        /// <summary>
        /// Builds the suffix from PgnText, then adds the move type only when it is not Normal and
        /// the result only when it is not NoRepeat. A normal non-repeating "e4" gives just "e4",
        /// while a repeating one gives "e4,Result".
        /// </summary>
        public string 附加信息
        {
            get
            {
                if (Move == null) return null;
                if (Move.Type == BelsaVo.Dortatix.Yq.MoveType.Normal)
                    return Move.Result == BelsaVo.Dortatix.Yq.MoveResultType.NoRepeat ? Move.PgnText : $"{Move.PgnText},{Move.Result}";
                else
                    return Move.Result == BelsaVo.Dortatix.Yq.MoveResultType.NoRepeat ? $"{Move.PgnText},{Move.Type}" : $"{Move.PgnText},{Move.Type},{Move.Result}";
            }
        }

        public override string ToString()
        {
            return base.ToString() + Str.Bracket(附加信息);
        }
    }

    /// <summary>
    /// The second character of the two-character Key selects the stone type. The setter keeps the
    /// first character and replaces the second with W or B, so "AB" set to white becomes "AW". Key
    /// must have at least two characters.
    /// </summary>
    public class WqSetup : MultiXyProp
    {
        public BelsaVo.Dortatix.Wq.ST St
        {
            get => BelsaVo.Dortatix.Wq.ST.FromChar(Key[1]);
            set => Key = Key[0] + (value.IsWhite ? "W" : "B");
        }
        /// <summary>
        /// The HA key does not hold a coordinate list, so reading Coors for it throws rather than
        /// parsing.
        /// </summary>
        public IEnumerable<XY> Coors
        {
            get
            {
                if (Key == "HA") throw new YmlException("无法解释Yml文本！");
                return Val.Split(',').Select(XY.Parse);
            }
        }

        /// <summary>
        /// HA is skipped entirely; other keys allow pass entries alongside points within
        /// 1..Game.Size.
        /// </summary>
        public override void CheckValid()
        {
            if (Key == "HA") return;
            var sz = Node.Game.Size;
            if (Coors.All(xy => xy.IsPass || xy.InRange(1, sz))) return;
            throw new YmlException("非法坐标范围：" + Val);
        }
    }
    #endregion

    #region Fen属性
    /// <summary>
    /// Converting to string yields the FEN text, or null for a null prop. FirstPart is the board
    /// field before the first space, tab or newline.
    /// </summary>
    public abstract class Fen : KvProp
    {
        public static implicit operator string(Fen fen)
        {
            return fen?.Val;
        }
        public string FirstPart { get => Val?.Split(' ', '\t', '\n')[0]; }
    }

    public class XqFen : Fen
    {		
        #region 静态成员
        public const string DefaultBoard = "rnbakabnr/9/1c5c1/p1p1p1p1p/9/9/P1P1P1P1P/1C5C1/9/RNBAKABNR w - - 0 1";
        public const string EmptyBoard = "9/9/9/9/9/9/9/9/9/9 w - - 0 1";
        public const string EmptyBoardButKing = "4k4/9/9/9/9/9/9/9/9/4K4 w - - 0 1";
        /// <summary>
        /// Counts piece letters in the board field and stops at the first space-class separator.
        /// For "4k4/9/9/9/9/9/9/9/9/4K4 w - - 0 1" the result is 2, because digits and '/' are
        /// skipped and counting ends before "w". Tabs and newlines are not separators here.
        /// </summary>
        public static int StoneCount(string fenText)
        {
            int count = 0;
            foreach (var c in fenText)					{
                if (char.IsLetter(c)) ++count;
                else if (char.IsSeparator(c)) break;
            }
            return count;
        }
        public static string GetBoardData(string fenText)
        {
            return fenText?.Split(' ', '\t', '\n')[0];
        }
        /// <summary>
        /// Accepts empty-run digits 1 to 9 and the listed piece letters in either case.
        /// </summary>
        internal static bool IsFenChar(char c) => c.Between('1', '9') || char.ToUpper(c).In('P', 'R', 'N', 'B', 'Q', 'K', 'A', 'C');
        /// <summary>
        /// A row's width is the sum of its digit runs plus one per piece; for example "1c5c1" gives
        /// 1+1+5+1+1 = 9, which must equal BoardBase.SizeX.
        /// </summary>
        internal static bool IsFenRowWidthValid(string line) => line.Sum(c => char.IsDigit(c) ? c - '0' : 1) == BelsaVo.Dortatix.Xq.BoardBase.SizeX;
        /// <summary>
        /// True only when the second space-separated field is b or B. A null FEN or a board-only
        /// FEN counts as red first, and splitting is on spaces only.
        /// </summary>
        public static bool Is黑先(string fen)
        {
            if(fen == null) return false;
            var parts = fen.Split(' ');
            return parts.Length > 1 && parts[1].In("b", "B"); 
        }
        /// <summary>
        /// Without a Fen, black-first writes the default board with its turn letter changed to b,
        /// and red-first leaves things alone. A board-only Fen gains " b - - 0 1" for black-first
        /// and is left as is for red-first. Otherwise field two is replaced, and a red-first result
        /// equal to DefaultBoard is stored as null.
        /// </summary>
        public static void Set黑先(Node root, bool is黑先)
        {
            if (root.Fen == null)
            {
                if (is黑先) root.SetProp("Fen", DefaultBoard.Replace('w', 'b'));
                return;
            }
            var parts = root.Fen.Val.Split(' ');
            if (is黑先)
            {
                if (parts.Length == 1)
                {
                    root.SetProp("Fen", root.Fen.Val + " b - - 0 1");
                }
                else
                {
                    parts[1] = "b";
                    root.SetProp("Fen", parts.JoinSP(null));
                }
            }
            else
            {
                if (parts.Length > 1)
                {
                    parts[1] = "w";
                    var fen = parts.JoinSP(null);
                    root.SetProp("Fen", fen == DefaultBoard ? null : fen);
                }
            }
        }

        #endregion 

        /// <summary>
        /// Fields are split on any whitespace with empties dropped, and only 1, 2 or 6 fields are
        /// accepted. The board needs exactly SizeY rows, valid characters and full-width rows. The
        /// side field must be w or b, and the castling and en-passant fields must be "-". The last
        /// two fields must be "-" or integers.
        /// </summary>
        public override void CheckValid() {
            if (Val == null) return;

            var vs = Val.Split(' ', '\t', '\n').Where(s => !string.IsNullOrEmpty(s)).ToArray();
            if (!vs.Length.In(1, 2, 6)) throw new YmlException("不可识别的Fen格式：" + Val);

            var lines = vs[0].Split('/');
            if (lines.Length != BelsaVo.Dortatix.Xq.BoardBase.SizeY) throw new YmlException("不可识别的Fen格式：" + Val);
            if (!lines.All(s => s.All(IsFenChar))) throw new YmlException("不可识别的Fen棋子字符：" + Val);
            if (!lines.All(IsFenRowWidthValid)) throw new YmlException("不可识别的Fen格式：" + Val);
            if (vs.Length >= 2 && !vs[1].In("w", "W", "b", "B")) throw new YmlException("不可识别的Fen走子方描述内容：" + Val);
            if (vs.Length >= 3 && vs[2] != "-") throw new YmlException("不可识别的Fen王车易位内容：" + Val);
            if (vs.Length >= 4 && vs[3] != "-") throw new YmlException("不可识别的Fen吃过路兵内容：" + Val);
            if (vs.Length >= 5 && vs[4] != "-" && !int.TryParse(vs[4], out var n)) throw new YmlException("不可识别的Fen自然限招内容：" + Val);
            if (vs.Length >= 6 && vs[5] != "-" && !int.TryParse(vs[5], out n)) throw new YmlException("不可识别的Fen棋局步数内容：" + Val);
        }
    }

    public class YqFen : Fen
    {
        #region 静态成员
        /// <summary>
        /// The same standard FEN layout as XqFen, on an 8-wide board.
        /// </summary>
        public static string DefaultBoard { get => "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1"; }
        public static string EmptyBoard { get => "8/8/8/8/8/8/8/8 w - - 0 1"; }
        public static string EmptyBoardButKing { get => "3k4/8/8/8/8/8/8/3K4 w - - 0 1"; }

        public static int StoneCount(string fenText)
        {
            int count = 0;
            foreach (var c in fenText)
            {
                if (char.IsLetter(c)) ++count;
                else if (char.IsSeparator(c)) break;
            }
            return count;
        }
        internal static bool IsFenChar(char c) => c.Between('1', '8') || char.ToUpper(c).In('P', 'R', 'N', 'B', 'Q', 'K');
        internal static bool IsFenRowWidthValid(string line) => line.Sum(c => char.IsDigit(c) ? c - '0' : 1) == BelsaVo.Dortatix.Yq.BoardBase.Size;
        /// <summary>
        /// Accepts "-" or a two-character square with file a to h and rank 3 or 6, for example
        /// "e3".
        /// </summary>
        internal static bool IsEnPassantValid(string ss) {
            if (ss == "-") return true;
            if (ss.Length != 2) return false;
            if (ss[1].NotIn('3', '6')) return false;
            return ss[0].Between('a', 'h');               
        }
        public static bool Is黑先(string fen)
        {
            if (fen == null) return false;
            var parts = fen.Split(' ');
            return parts.Length > 1 && parts[1].In("b", "B");
        }
        /// <summary>
        /// Same flow as XqFen.Set黑先, applied to this class's default board.
        /// </summary>
        public static void Set黑先(Node root, bool is黑先)
        {
            if (root.Fen == null)
            {
                if (is黑先) root.SetProp("Fen", DefaultBoard.Replace('w', 'b'));
                return;
            }
            var parts = root.Fen.Val.Split(' ');
            if (is黑先)
            {
			    if (parts.Length == 1)
			    {
					root.SetProp("Fen", root.Fen.Val + " b - - 0 1");
			    }
			    else
				{
                    parts[1] = "b";
                    root.SetProp("Fen", parts.JoinSP(null));
				}
            }
            else
            {
                if (parts.Length > 1)
                {
                    parts[1] = "w";
                    var fen = parts.JoinSP(null);
                    root.SetProp("Fen", fen == DefaultBoard ? null : fen);
                }
            }
        }
        #endregion

        /// <summary>
        /// Accepts 1, 2, 3, 4 or 6 fields, so a 5-field text is rejected. The castling field may be
        /// "-" or any string of K, Q, k and q. The en-passant field goes through IsEnPassantValid.
        /// </summary>
        public override void CheckValid()
        {
            if (Val == null) return;

            var vs = Val.Split(' ', '\t', '\n').Where(s => !string.IsNullOrEmpty(s)).ToArray();
            if (!vs.Length.In(1, 2, 3, 4, 6)) throw new YmlException("不可识别的Fen格式：" + Val);

            var lines = vs[0].Split('/');
            if (lines.Length != BelsaVo.Dortatix.Yq.BoardBase.Size) throw new YmlException("不可识别的Fen格式：" + Val);
            if (!lines.All(s => s.All(IsFenChar))) throw new YmlException("不可识别的Fen棋子字符：" + Val);
            if (!lines.All(IsFenRowWidthValid)) throw new YmlException("不可识别的Fen格式：" + Val);
            if (vs.Length >= 2 && !vs[1].In("w", "W", "b", "B")) throw new YmlException("不可识别的Fen先后手描述内容：" + Val);
            if (vs.Length >= 3 && vs[2] != "-" && vs[2].Any(c => c.NotIn('K', 'k', 'Q', 'q'))) throw new YmlException("不可识别的Fen王车易位内容：" + Val);
            if (vs.Length >= 4 && !IsEnPassantValid(vs[3])) throw new YmlException("不可识别的Fen吃过路兵内容：" + Val);
            if (vs.Length >= 5 && vs[4] != "-" && !int.TryParse(vs[4], out var n)) throw new YmlException("不可识别的Fen自然限招内容：" + Val);
            if (vs.Length >= 6 && vs[5] != "-" && !int.TryParse(vs[5], out n)) throw new YmlException("不可识别的Fen棋局步数内容：" + Val);
        }
    }
    #endregion

    #region Mark类属性
    /// <summary>
    /// Val is a comma-separated list of XY texts. Each Coors read reparses it, and Remove rewrites
    /// Val and detaches the mark from its Node once no coordinate is left.
    /// </summary>
    public class Mark : MultiXyProp, IMark
    {
        public static bool Is表情标记(string key) => key.In("Sad", "Normal", "Glad");
        public IEnumerable<XY> Coors { get => Val.Split(',').Select(XY.Parse); }
        public bool Contains(XY xy) => Coors.Contains(xy);
        public void Remove(XY xy)
        {
            Val = Val.Split(',').Where(s => XY.Parse(s) != xy).Join(null, ",");
            if (string.IsNullOrEmpty(Val)) Node.Remove(this);
        }
        /// <summary>
        /// Every coordinate must lie within 1..Game.Size; unlike MarkRM there is no pass or
        /// combined from-to exception here.
        /// </summary>
        public override void CheckValid()
        {
            var size = Node.Game.Size;
            if (!Coors.All(xy => xy.InRange(1, size))) throw new YmlException("坐标范围非法：" + Val);
        }

        /// <summary>
        /// Both DD and SL map to 阴影, but the reverse lookup turns 阴影 back into DD only, so SL does
        /// not round-trip. Unknown keys hit Gbl.Break and return null.
        /// </summary>
        public static string MarkKey2ImageName(string key)
        {
            switch (key)
            {
                case "TR": return "三角形";
                case "SQ": return "方形";
                case "CR": return "圆形";
                case "MA": return "交叉";
                case "Diamond": return "菱形";
                case "Star": return "五角星";
                case "Forbid": return "禁止";
                case "TB": return "黑旗";
                case "TW": return "白旗";
                case "Frame": return "边框";
                case "AR": return "短箭头";
                case "LN": return "短线条";
                case "DD": return "阴影";
                case "SL": return "阴影";
                case "Sad": return "哀伤";
                case "Glad": return "高兴";
                case "Normal": return "正常";
            }
            Gbl.Break();
            return null;
        }
        /// <summary>
        /// The 黑子 and 白子 variants of each expression image collapse to the same key as the plain
        /// name, so the colour is lost on the way back.
        /// </summary>
        public static string ImageName2MarkKey(string imageName)
        {
            switch (imageName)
            {
                case "三角形": return "TR";
                case "方形": return "SQ";
                case "圆形": return "CR";
                case "交叉": return "MA";
                case "菱形": return "Diamond";
                case "五角星": return "Star";
                case "禁止": return "Forbid";
                case "黑旗": return "TB";
                case "白旗": return "TW";
                case "边框": return "Frame";
                case "短箭头": return "AR";
                case "短线条": return "LN";
                case "阴影": return "DD";
                #region 下面是表情标记
                case "黑子哀伤":
                case "白子哀伤":
                case "哀伤": return "Sad";
                case "黑子高兴":
                case "白子高兴":
                case "高兴": return "Glad";
                case "黑子正常":
                case "白子正常":
                case "正常": return "Normal";
                #endregion
            }
            Gbl.Break();
            return null;
        }
    }

    /// <summary>
    /// Each child KvProp uses a coordinate text as its key and the label text as its value;
    /// coordinates are parsed from the keys on every read.
    /// </summary>
    public class MarkLB : KvDicProp, IMark
    {
        public IEnumerable<XY> Coors { get => this.Select(kv => XY.Parse(kv.Key)); }
        /// <summary>
        /// The label is created through the Node so it gets the right prop type and owner before
        /// its value is set; the cast expects CreateEmptyProp to return a KvProp.
        /// </summary>
        public KvProp AddLabel(XY xy, string text)
        {
            var kvp = (KvProp)Node.CreateEmptyProp(xy.ToString(), false);
            kvp.Val = text;
            Add(kvp);
            return kvp;
        }
        public bool Contains(XY xy) => this.Any(kv => XY.Parse(kv.Key) == xy);
        /// <summary>
        /// Removes every label at the point, and detaches the whole LB prop from its Node when none
        /// remain.
        /// </summary>
        public void Remove(XY xy)
        {
            RemoveAll(kv => XY.Parse(kv.Key) == xy);
            if (Count == 0) Node.Remove(this);
        }

        public override void CheckValid()
        {
            var size = Node.Game.Size;
            if (this.Any(kv => !XY.Parse(kv.Key).InRange(1, size))) throw new YmlException("不可识别的LB内容：" + Coors.Join(null, ","));
        }
    }

    /// <summary>
    /// The literal value "null" means clear all marks. Otherwise entries may be passes, single
    /// points, or combined from-to pairs with both ends checked against Game.Size.
    /// </summary>
    public class MarkRM : Mark
    {
        public bool Is全部清除 { get => Val == "null"; }
        public override void CheckValid()
        {
            var size = Node.Game.Size;
            if (!Coors.All(xy => xy.IsPass || (xy.IsCombine ? xy.From.InRange(1, size) && xy.To.InRange(1, size) : xy.InRange(1, size)))) throw new YmlException("坐标范围非法：" + Val);
        }
    }

    public class MarkFromTo : Mark
    {
        public override void CheckValid()
        {
            // SL with the literal value "null" skips checking; combined entries need both ends in
            // range, and single points are checked directly.
            if (Val == "null" && Key == "SL") return;
            var size = Node.Game.Size;
            if (!Coors.All(xy => xy.IsCombine ? xy.From.InRange(1, size) && xy.To.InRange(1, size) : xy.InRange(1, size))) throw new YmlException("坐标范围非法：" + Val);
        }
    }
    #endregion

    #region 其他自定义属性
    /// <summary>
    /// GM must exactly match a GameType enum member name and AP must equal the one supported
    /// string. SZ must parse to 2..19, and an unparsable value becomes 0 and is rejected. Other
    /// keys pass unchecked.
    /// </summary>
    public class Info : KvProp
    {
        public override void CheckValid()
        {
            switch (Key)
            {
                case "GM":
                    if (!Enum.GetNames(typeof(GameType)).Contains(Val)) throw new YmlException("不可识别的GM类型：" + Val);
                    break;

                case "AP":
                    if (Val != "BelsaVoV7") throw new YmlException("不支持的AP版本：" + Val);
                    break;

                case "SZ":
                    if (!Parser.ToInt(Val, 0).Between(2, 19)) throw new YmlException("不支持的棋盘大小：" + Val);
                    break;
            }
        }
    }

    public class Comment : KvProp
    {
        /// <summary>
        /// Renders through LineVal so values that need it come out quoted and escaped; unlike
        /// KvProp the setter performs no validation.
        /// </summary>
        public override Line Line
        {
            get
            {
                if (Str.IsNullOrWhiteSpace(Key)) throw Gbl.Exception();

                var t = LineVal + Notes;
                var line = (Line)(Key + ": " + t);
                line.Prop = this;
                return line;
            }
            set
            {
                Key = value.Key;
                LineVal = value.Val;
                Notes = value.Notes;
            }
        }

        /// <summary>
        /// Values that pass NeedQuote are returned unchanged. Quoted values escape newlines as \n
        /// and double quotes as \", so a"b becomes "a\"b".
        /// </summary>
        private string LineVal
        {
            get
            {
                if (NeedQuote())
                {
 					// Display width counts each 中文 character as 2 and every other character as 1;
 					// from 200 up, each escaped newline is followed by a backslash line break and
 					// four spaces of indentation.
 					var width = Gbl.Range(0, Val.Length - 1, 1).Sum(n => { return Gbl.Is中文字符(Val, n) ? 2 : 1; });				
                    if(width < 200)
						return "\"" + Val.Replace("\r\n", "\n").Replace("\n", "\\n").Replace("\"", "\\\"") + "\"";
                    else
					{
						var space4 = new string(' ', 4);
						return "\"" + Val.Replace("\r\n", "\n").Replace("\n", "\\n\\\n" + space4).Replace("\"", "\\\"") + "\"";						
					}
                }
                else
                    return Val;
            }
            // A value wrapped in double quotes is unwrapped, with \n turned into CRLF and \" back
            // into a quote; unquoted text is stored as is.
            set
            {
                if (value.StartsWith("\"") && value.EndsWith("\""))
                {
                    value = value.Substring(1).LeftMinus(-1).Replace("\\n", "\r\n").Replace("\\\"", "\"");
                }
                Val = value;
            }
        }

        /// <summary>
        /// Quoting is needed for a newline or double quote, a leading '[', or any ": " or " #"
        /// inside the value.
        /// </summary>
        private bool NeedQuote()
        {
            if (Val.IndexOfAny(new[] { '\n', '"' }) >= 0) return true;
            if (Val.StartsWith("[")) return true;
            if (Val.Contains(": ")) return true;
            if (Val.Contains(" #")) return true;
            return false;
        }
    }
    #endregion

    #region 与逻辑相关的属性
    public class PropT : KvProp
    {
        /// <summary>
        /// Val must parse to an integer in 1..99999; unparsable text becomes 0 and fails.
        /// </summary>
        public override void CheckValid()
        {
            if (!Parser.ToInt(Val, 0).Between(1, 99999)) throw new YmlException("不可识别的T属性内容：" + Val);
        }

        /// <summary>
        /// Public mutable delay settings shared by all instances, each starting at 5.
        /// </summary>
        public static int 空节点默认延时 = 5;
        public static int 象棋走子后延时 = 5;
        public static int 创建演讲角色延时 = 5;
    }
    #endregion

    #region 笔迹属性
    public class Freehand : LstProp { }
    #endregion

	#region 对局复盘-田园诗
	public class MoveNumber : KvProp
    {
        /// <summary>
        /// Unparsable text reads as 0, which CheckValid rejects since it requires 1..999.
        /// </summary>
        public int Num { get => Parser.ToInt(Val, 0); }
        public override void CheckValid()
        {
            if (!Parser.ToInt(Val, 0).Between(1, 999)) throw new YmlException("不可识别的MoveNumber内容：" + Val);
        }
    }
    #endregion

	#region 作品自评-风卷残云
	public class Jvg : Info
    {
        /// <summary>
        /// Converts the eight-character Val to a Res8 on every read. CheckValid replaces the Info
        /// key checks entirely and requires the resource to be an image or Svg.
        /// </summary>
        public Res8 Rid { get => (Res8)Val; }
        public override void CheckValid()
        {
            if (Val.Length != 8 || !Rid.Is图像或Svg) throw new YmlException("不可识别的Jvg内容：" + Val);
        }
    }
	#endregion

    #region 属性列表

    public class Unknown : KvProp { }

    /// <summary>
    /// Rendered as a "Key:" header line with one "- item" child line per entry. The setter clears
    /// the list first, requires each child line to have no key, and stores each child's value as an
    /// item Key.
    /// </summary>
    public class LstProp : List<KeyData>, IProp, IMultilineText
    {
        public string Notes;
        public Node Node { get; set; }
        public string Key { get; set; }
        public virtual Line Line
        {
            get
            {
                var line = (Line)(Key + ":" + Notes);
                line.Prop = this;
                foreach (var kd in this)
                {
                    line.Add((Line)("- " + kd.Key + kd.Notes));
                }
                return line;
            }
            set
            {
                Key = value.Key;
                Notes = value.Notes;

                Clear();
                foreach (var svl in value)
                {
                    if (svl.Key != null) throw new YmlException("列表项非法Key值: " + svl.Key);
                    Add(new KeyData { Key = svl.Val, Notes = svl.Notes });
                }
            }
        }
        public virtual void CheckValid()
        {
            // Items starting with "-" are rejected.
            foreach (var kd in this) if (kd.Key.StartsWith("-")) throw new YmlException("不允许的列表值：" + kd.Key);
        }

        string IMultilineText.MultilineText => this.Line.YmlLines.JoinCR();
    }

    /// <summary>
    /// Holds typed child props under one header line. The setter rebuilds the list from the child
    /// lines, creating each through Node.CreateEmptyProp, so Node must be set first. Each child is
    /// added before its Line is assigned, so one that throws stays in the list.
    /// </summary>
    public class DicProp<PROP> : List<PROP>, IProp, IMultilineText where PROP : IProp, new()
    {
        public string Notes;
        public Node Node { get; set; }
        public string Key { get; set; }
        protected virtual string[] OrderKeys { get => null; }
        public virtual Line Line
        {
            get
            {
                var line = (Line)(Key + ":" + Notes);
                line.Prop = this;
                foreach (var l in OrderedProps().Select(p => p.Line)) line.Add(l);
                var r = line;
                return r;
            }
            set
            {
                Key = value.Key;
                Notes = value.Notes;

                Clear();
                foreach (var l in value)
                {
                    var p = this.Node.CreateEmptyProp<PROP>(false);
                    base.Add(p);
                    p.Line = l;
                }
            }
        }

        /// <summary>
        /// Without OrderKeys, ordering is handed to YmlKeys.OrderProps for the game. With them,
        /// each child sorts by its key's position in the array, unlisted keys get 999 and go last,
        /// and OrderBy keeps their relative order.
        /// </summary>
        private IEnumerable<IProp> OrderedProps()
        {
            return OrderKeys == null
                ? YmlKeys.OrderProps(Node.Game, this.Select(p => (IProp)p))
                : (IEnumerable<IProp>)this.OrderBy(p => {
                    var index = OrderKeys.IndexOf(p.Key);
                    return index < 0 ? 999 : index;
                })
            ;
        }

        /// <summary>
        /// Validity is just each child's own CheckValid, stopping at the first that throws.
        /// </summary>
        public virtual void CheckValid()
        {
            this.ForEach(p => p.CheckValid());
        }

        public override string ToString()
        {
            return Key + ": " + Str.Bracket(this.Join(p => p.Key, ",")) + Notes;
        }

        string IMultilineText.MultilineText => this.Line.YmlLines.JoinCR();
    }

    /// <summary>
    /// Val returns the value of the single child with that key, or null when none exists.
    /// SingleOrDefault throws if the key appears twice.
    /// </summary>
    public class KvDicProp : DicProp<KvProp>
    {
        public string Val(string key) => this.SingleOrDefault(kv => kv.Key == key)?.Val;
        /// <summary>
        /// A null value removes an existing entry or does nothing when absent. A new key is created
        /// through the Node and appended, and an existing one has its value replaced.
        /// </summary>
        public void SetVal(string key, string val)
        {
            var kv = this.SingleOrDefault(p => p.Key == key);
            if (kv == null)
            {
                if (val == null) return;
                var kvp = (KvProp)Node.CreateEmptyProp(key, false);
                kvp.Val = val;
                Add(kvp);
                return;
            }

            if (val == null) Remove(kv);
            else kv.Val = val;
        }
    }
    #endregion
}
