/*
 * Parses indented YAML-like text into a tree of Line objects and writes it back out as text. The
 * private text constructor first turns every non-blank input line into a flat Line, joining
 * continuation lines and splitting one-line list items. MakeLevel then nests the lines by their
 * leading-space counts. Each Line keeps its own key, value, trailing comment and list-item flag,
 * and holds its child lines as list elements. YmlLines and keyValNotes turn the tree back into
 * text, DetectGameType reads the GM entry near the top, and Equals compares two trees recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Dortatix
{
    /// <summary>
    /// Yml文档中的行结构（每一行可能也包含子行）
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class Line : List<Line>
    {
        /// <summary>关联的节点</summary>
        public Node Node;
        /// <summary>备注，如果这一行包含备注的话</summary>
        public string Notes;
        /// <summary>行主键，如果这一行包含键的话</summary>
        public string Key;
        /// <summary>行键值，如果这一行包含值的话</summary>
        public string Val;

        /// <summary>缩进的深度</summary>
        internal int Space;
        /// <summary>是否这一行表示的对象是一个列表值</summary>
        public bool Is列表项;

        /// <summary>隐式根据Yml文本生成新的 <see cref="Line"/></summary>
        public static implicit operator Line(string singleLine) { return singleLine == null ? null : new Line(singleLine); }
        /// <summary>根据给定的Yml文本集合初始化 <see cref="Line"/> 实例</summary>
        public static Line FromSingle(IEnumerable<string> lines) { return FromSingle(lines.ToArray()); }
        /// <summary>根据给定的Yml文本文本初始化 <see cref="Line"/> 实例</summary>
        public static Line FromSingle(params string[] lines)
        {
            // The text is parsed as a container, and after nesting it must hold exactly one
            // top-level line, which is returned on its own; any other count throws.
            var lines1 = new Line(lines);
            if (1 == lines1.Count) { return lines1[0]; }
            throw Gbl.Exception(null); // 不符合逻辑的结构
        }
        /// <summary>根据给定的Yml文本集合初始化 <see cref="Line"/> 实例</summary>
        public static Line FromMulti(IEnumerable<Line> list) { return new Line(list); }
        /// <summary>根据给定的Yml文本集合初始化 <see cref="Line"/> 实例</summary>
        public static Line FromMulti(IEnumerable<string> lines) { return new Line(lines); }
        /// <summary>根据给定的Yml文本集合初始化 <see cref="Line"/> 实例</summary>
        public static Line FromMulti(params string[] lines) { return new Line(lines); }
        /// <summary>簿记关联的 <see cref="IProp"/> 实例</summary>
        public IProp Prop { get; set; }

        /// <summary>是否Key是标准的B、W键</summary>
        public bool IsStd { get { return Key.In("B", "W"); } }
        /// <summary>是否是内部只包含一个子项的列表项</summary>
        public bool Is只有一个子项的列表 { get { return Is列表项 && Count == 1 && this[0].Key != null && 0 == this[0].Count; } }
        /// <summary>是否只十一个文档分隔符行</summary>
        public bool Is文件分隔行 { get { return Val == "---"; } }

        /// <summary>使用 <see cref="Line"/> 集合初始化 <see cref="Line"/> 实例</summary>
        Line(IEnumerable<Line> list)
        {
            // 父子关系需要预先构建好
            this.AddRange(list);
        }
        /// <summary>使用Yml文本初始化 <see cref="Line"/> 实例</summary>
        Line(IEnumerable<string> lines0)
        {
            // 保留一个索引历史也是为了保证Comment语体可以分行
            var lines = lines0.ToList(); var i = 0;
            // An index loop is used instead of foreach because AmendForMuiltyString moves i
            // forward past the continuation lines it consumes.
            while (i < lines.Count)
            {
                var text = lines[i];
                // 这种情况总是 可以忽略
                if (string.IsNullOrWhiteSpace(text)) {/*忽略空行*/}
                else
                {
                    // 多行文本的情况
                    if (text.EndsWith(@"\n\")) { AmendForMuiltyString(ref lines, ref i, ref text); }
                    // The implicit conversion runs the single-line constructor. Lines are added
                    // flat here and nested only later by MakeLevel.
                    var line = (Line)text; Add(line);

                    if (line.Is列表项 && line.Key != null) // 单行类对象写一起了
                    {
                        // For example, "- B: 1" at Space 0 becomes a bare list item followed by a
                        // new line "B: 1" at Space 2, which MakeLevel then nests under the item.
                        RestructEmbededList(ref line);
                    }
                }
                i++;
            }
            // 建立层次关系
            MakeLevel(this);
        }
        /// <summary>使用Yml文本单行初始化 <see cref="Line"/> 实例</summary>
        Line(string line)
        {
            Space = 0; // 输出时，可以控制输出Yml文本的层级感
            // Space is the count of leading spaces. Nesting in MakeLevel depends only on this
            // number.
            while (' ' == line[Space]) { Space++; }
            Key = line.Substring(Space).TrimEnd();
            // 分离出注释部分，统一处理，暂不考虑注释语体写之前的情况
            var j = Key.IndexOf(" #"); if (j >= 0) { while (' ' == Key[j - 1]) { j--; } Notes = Key.Substring(j); Key = Key.Left(j); }

            // A lone "-" opens a list item whose content is entirely in the more-indented lines
            // below it.
            if ("-" == Key) { Is列表项 = true; Key = null; return; } // 单独一个杠-，这是表示表示一个列表项
            // "- x: 1" keeps the list flag, and "x: 1" is then parsed as an ordinary key/value
            // below.
            if (Key.StartsWith("- ")) { Is列表项 = true; Key = Key.Substring(2); } // 有杠，并且后面直接是值表达式
            
            // "Name:" gives Key "Name" with a null Val, which usually means child lines follow.
            if (Key.EndsWith(":")) { Key = Key.LeftMinus(-1); } // 去掉尾部冒号
            else
            {
                // 有冒号在中间，Key-Val形式
                j = Key.IndexOf(": ");
                // Without ": " the whole text is a bare value: "abc" gives Val "abc" and Key null.
                // "a:b", with no space after the colon, is also treated as a value.
                if (j < 0) { Val = Key; Key = null; } // 单独一行的值定义
                else { Val = Key.Substring(j + 2); Key = Key.Left(j); }
            }
        }

        /// <summary>根据Yml文本的结构，探测（“猜测测”）出 <see cref="GameType"/> 枚举值</summary>
        public GameType DetectGameType()
        {
            // 第一个元素有可能是BOM；也可能第一个元素是GM键；当然还可能第1个元素表示一个列表
            var gmLine = js1stLineIsGM();
            // The value of the GM line must parse as a known GameType; Unknown is treated as
            // failure.
            var rr = Parser.ToEnum(gmLine.Val, GameType.Unknown);
            if (rr == GameType.Unknown) { throw new YmlException("无法解释Yml文本！"); }
            return rr;
        }

        /// <summary>以Yml文本格式输出内容，便于持久化</summary>
        public IEnumerable<string> YmlLines
        {
            get
            {
                var keyvalnotes = this.keyValNotes;

                if (!Is列表项)
                {
                    // A line with no key, value or comment, such as the root container, emits its
                    // children without extra indentation.
                    if (keyvalnotes == null)
                    {
                        // 本行没有内容时，直接输出子项
                        foreach (var subLine in this.SelectMany(l => l.YmlLines)) { yield return subLine; }
                        yield break;
                    }
                    yield return keyvalnotes;
                    // 直接子项要缩进两个字符
                    foreach (var subLine in this.SelectMany(l => l.YmlLines)) { yield return "  " + subLine; }
                    yield break;
                }

                if (Count == 0)
                {
                    // A list item that still has a key but no children cannot be written in this
                    // layout, so it is rejected.
                    if (Key != null) { throw new YmlException("无法解释Yml文本！"); }
                    yield return "- " + keyvalnotes;
                    yield break;
                }

                // 列表项的第一个子行紧跟在杠后面，其余子行缩进两个字符
                var prefix = "- ";
                foreach (var subLine in this.SelectMany(l => l.YmlLines))
                {
                    if (prefix == "- ")
                    {
                        // When the first child is itself a list item, it cannot follow "- " on the
                        // same line, so a bare "-" is emitted first and the child is indented
                        // beneath it.
                        if (subLine.StartsWith("-")) { yield return "-"; yield return "  " + subLine; }
                        else { yield return prefix + subLine; }
                        prefix = "  ";
                    }
                    else { yield return prefix + subLine; }
                }
            }
        }

        /// <summary>本行的简要文本形式</summary>
        public override string ToString()
        {
            var keyvalnotes = this.keyValNotes;

            if (!Is列表项) { return keyvalnotes ?? (Count == 0 ? "null" : string.Format("null({0}个子节点)", Count)); }

            if (keyvalnotes != null) { return "- " + keyvalnotes; }
            if (Count == 0) { throw new YmlException("非法空列表值！"); }
            // 独立列表项，如果不只包含一个键的话，全部放在同一个列表项下面
            if (Is只有一个子项的列表) { return string.Format("- {0}", this[0]); }
            // The fallback text shows the child count when the joined key text is null.
            return "- (" + (this.Join(l => l.Key, ",") ?? string.Format("{0}手", Count)) + ")";
        }

        /// <summary>本文行格式化的 <see cref="Key"/> 和 <see cref="Val"/> 和 <see cref="Notes"/> 文本形式</summary>
        internal string keyValNotes { get {
            // A leaf with an empty value renders as "null", so "Key:" with no children comes out
            // as "Key: null".
            var val = (Count == 0 && string.IsNullOrEmpty(Val)) ? "null" : Val;
            if (Key == null) { return val == null ? Notes : val + Notes; }
            if (val == null) { return Key + ":" + Notes; }
            return Key + ": " + val + Notes;
        } }

        // 结构化内嵌列表，写在同一行，这种情况开始不是很多；是为了方便回溯，当在同一行内发现多个集合项时，得到一个独立副本。实际应用这种对象较少。
        void RestructEmbededList(ref Line line)
        {
            // The list line's own key, value and comment are parsed again as a separate line two
            // spaces deeper, so nesting places it under the item.
            var line2 = (Line)line.keyValNotes; line2.Space = line.Space + 2; this.Add(line2);
            // After this the original line is a bare list item with no content of its own.
            line.Key = line.Val = line.Notes = null; 
        }
        /// <summary>若行已'\n\'结尾需要处理后续行，以保证文本内容可以换行处理</summary>
        static void AmendForMuiltyString(ref List<string> lines, ref int i, ref string text)
        {
            while (text.EndsWith(@"\n\"))
            {
                // Each continuation line loses up to four leading spaces of indentation before it
                // is appended.
                var value = lines[++i];
                if (value.Left(4) == "    ") { value = value.Substring(4); }
                // The trailing \n\ (three characters) is replaced by a real newline: `C: "a\n\`
                // followed by `    b"` becomes `C: "a`, a newline, and `b"`.
                text = text.LeftMinus(-3) + "\n" + value;
            }
            // The joined text must end with a closing quote; otherwise parsing fails.
            if (!text.EndsWith("\"")) { throw new YmlException("Comment文本格式不可识别！"); }
        }

        /// <summary>从一个只有单层级行的列表中创建出跨层级的行列表</summary>
        internal static void MakeLevel(Line that)
        {
            // When a line is moved into its predecessor, i stays put, so every following deeper
            // line joins the same parent. For example, A(0), B(2), C(4), D(0) gives A with
            // children [B, C] and D as a sibling of A, and the recursion then nests C under B.
            for (int i = 1; i < that.Count; )
            {
                var cur = that[i];
                var pre = that[i - 1];

                // i += 2 skips comparing both the "---" line and the line after it with their
                // predecessors, so each document section starts again at its own level.
                if(cur.Is文件分隔行) { i += 2; } // 跳过文件分隔标志行，Yml 支持一个文件是独立的对象
                else if (cur.Space > pre.Space) { pre.Add(cur); that.Remove(cur); } // 当前大于上一个时，划到子集合上
                else if (cur.Space < pre.Space) { throw new YmlException("Yml文档格式层次不可识别！"); } // 当前小于上一个行时，这种情况出错
                else { i++; }
            }

            // 递归每一个子项
            foreach (var item in that) { MakeLevel(item); }
        }

        /// <summary>前提: 这是一个全局对象 (游戏全局配置或MODAPI全局配置)</summary>
        Line js1stLineIsGM()
        {
            // The GM key is accepted either as the first top-level line or as the first child of
            // that line; any other layout throws.
            var rr = this[0];
            if ("GM" == rr.Key) { return rr; }

            rr = rr[0];
            if ("GM" == rr.Key) { return rr; }
            throw new YmlException("无法解释Yml文本！");
        }

        /// <summary>指示两个Yml文档对象是否相同</summary>
        internal static bool Equals(List<Line> list1, List<Line> list2)
        {
            if (list1.Count != list2.Count) { return false; }
            // Each pair is compared by the instance Equals, which checks the list flag and
            // rendered text and then recurses into the children through this method.
            for (int i = 0; i < list1.Count; i++) { if (!list1[i].Equals(list2[i])) { return false; } }
            return true;
        }
        /// <summary>判断两个行是否相同</summary>
        public bool Equals(Line line) { return Is列表项 == line.Is列表项 && this.keyValNotes == line.keyValNotes && Equals(this, line); }
    }
}
