/*
 * Re-lays out XML markup for editing by splitting the text into blocks (comments, self-closing
 * tags, text runs and nested elements) and printing them again with line breaks and two-space
 * indentation. Get编辑格式 builds the top-level list with CreateBlockList. Each XmlBlock finds its own
 * closing tag, keeps its opening and closing tag text, and recursively splits its inner markup.
 * The blocks' ToString then merges short runs onto one line, splits long self-closing tags into
 * two attribute lines, and indents nested content that is wide or multi-line. All of it works on
 * raw text positions, not on an XmlDocument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BelsaVo
{
    /// <summary>
    /// PkElm中用于把XML内容整理为编辑格式的部分
    /// </summary>
    public partial class PkElm
    {
        /// <summary>
        /// 获取影响格式化结果的的xml行块，以便于智能排版
        /// </summary>
        private class Block
        {
            /// <summary>
            /// Only 纯文本, 自结束 and 嵌套 change formatting; a comment block prints its source unchanged.
            /// </summary>
            protected enum _Type { 默认,注释,纯文本,自结束,嵌套,大括号,问号 }
            _Type Type;
            public string Src;
            /// <summary>
            /// From and To are inclusive indexes into Src, so Result is Src[From..To].
            /// </summary>
            public int From;
            public int To;
            public static string Get编辑格式(string multi)
            {
                // Null stays null; at the top level, blocks are always separated by line breaks.
                if (multi == null) return null;
                multi = multi.Trim();
                List<Block> blocks = CreateBlockList(multi);
                return blocks.JoinCR(b => b.ToString());
            }

            protected static List<Block> CreateBlockList(string inner)
            {
                List<Block> rt = new List<Block>();
                // Walks the text once, skipping whitespace between blocks. '<' starts a tag and
                // any other character starts a text run up to just before the next '<'. Every
                // block sets To, and scanning resumes at To+1.
                for (int i = 0; i < inner.Length;)
                {
                    if (char.IsWhiteSpace(inner, i)) { i++; continue; }
                    Block b;
                    switch (inner[i])
                    {
                        case '<':
                            int end = inner.IndexOf('>', i);
                            // A tag whose first '>' is preceded by '/' is self-closing unless it
                            // is a <! construct. <a x='1'/> therefore spans to its own '>'.
                            if (inner[end - 1] == '/' && inner[i + 1] != '!')
                                b = new Block(inner, i, _Type.自结束) { To = end };
                            else if (inner[i + 1] == '!') //注释
                            {
                                // A <! block must open as <!--; it ends at the matching -->,
                                // inclusive, so To is the index of its final '>'.
                                Gbl.Assert(inner[i + 2] == '-' && inner[i + 3] == '-');
                                end = inner.IndexOf("-->", i);
                                if (end < 0) throw new XmlException("未能定位注释内容的结束符！");
                                b = new Block(inner, i, _Type.注释) { To = end + 2 };
                            }
                            else
                                b = new XmlBlock(inner, i);//嵌套
                            break;
                        default:
                            b = new Block(inner, i, _Type.纯文本);
                            int ptr = inner.IndexOf('<', i);
                            // A text run with no later '<' extends to the end of the text.
                            b.To = ptr < 0 ? inner.Length - 1 : ptr - 1;
                            break;
                    }
                    rt.Add(b);
                    i = b.To + 1;
                }
                return rt;
            }
            protected static string GetText(List<Block> blocks)
            {
                // Keeps the blocks on one line when none spans several lines and their total width
                // is under 90 minus 10 per block, counting at most 5 blocks. Three blocks must fit
                // in under 60 columns, and five or more in under 40; otherwise each block gets its
                // own line.
                string[] arr = blocks.Select(b => b.ToString()).ToArray();
                if (arr.All(s => !s.Contains("\r\n")))
                {
                    int width = arr.Sum(s => s.GetWidth());
                    if (width < 90 - (Math.Min(5, arr.Length) * 10))
                        return arr.Merge();
                }
                return arr.JoinCR();
            }
            public string Result
            {
                get { return Src.Substring(From, To - From + 1); }
            }
            protected Block(string src, int from, _Type type)
            {
                this.Src = src;
                this.From = from;
                this.Type = type;
            }

            public override string ToString()
            {
                if (Type == _Type.纯文本)
                {
                    // Text keeps only its non-blank lines, each trimmed, joined by CRLF.
                    string[] lines = Result.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    return lines.Where(s => !Str.IsNullOrWhiteSpace(s))
                        .JoinCR(s => s.Trim());
                }
                if (Type == _Type.自结束) return Xml属性分行(Result);
                return Result;
            }

            protected static string Xml属性分行(string txt)
            {
                // Only tags wider than 120 are split. Splitting on quote-space separates the
                // attributes and the element name is taken off as head. Attributes go to the first
                // line until the next one would pass half the total width, and the rest go to the
                // second line. If either line is under 30 wide the tag is kept as it was, and the
                // second line is indented by the head's width plus one.
                if (txt.GetWidth() <= 120) return txt;
                string[] arr = txt.Split(@""" ");
                int end = arr[0].IndexOf(' ');
                string head = arr[0].Left(end);
                arr[0] = arr[0].Substring(end + 1);
                for (int i = 0; i < arr.Length; i++)
                    if (!arr[i].EndsWith(">")) arr[i] = arr[i].TrimStart() + "\"";
                int len = arr.Sum(s => s.GetWidth()) / 2;
                Str s1 = new Str(" "), s2 = new Str(" ");
                bool flag = true;
                foreach (var it in arr)
                {
                    if (flag && s1.GetWidth() + it.GetWidth() / 2 >= len) flag = false;
                    if (flag) s1.Join(it);
                    else s2.Join(it);
                }
                if (s1.GetWidth() < 30 || s2.GetWidth() < 30) return txt;
                s1 = $"{head} {s1}";
                s2 = new string(' ', head.GetWidth() + 1) + s2;
                s1.Seperator = "\r\n";
                s1.Join(s2);
                return s1;
            }
        }
        class XmlBlock : Block
        {
            List<Block> InnerList;
            string Begin;
            string End;
            /// <summary>
            /// The tag name is the text between '&lt;' and the first space or '&gt;'. 定位结束符 finds
            /// the closing tag, and the opening tag, the "&lt;/name&gt;" text and the trimmed inner
            /// markup are kept, the inner part split recursively. For "&lt;a
            /// x='1'&gt;&lt;b/&gt;&lt;/a&gt;": head is 8, key "a", To 16, end 13, and the inner
            /// list holds one self-closing block.
            /// </summary>
            public XmlBlock(string src, int from) : base(src, from, _Type.嵌套)
            {
                //确定尖括号区段内容
                int head = Src.IndexOf('>', From);
                int pos = Src.IndexOf(' ', From);
                if ((pos < 0 || pos > head)) pos = head;
                string key = Src.Substring(From + 1, pos - From - 1);
                To = 定位结束符(key, head + 1);
                // Index of the closing tag's '<': To minus the name length minus 2.
                int end = (To - key.Length) - 2;
                Begin = Src.Substring(From, head - From + 1);
                End = Src.Substring(end, key.Length + 3);
                string inner = Src.Substring(head + 1, end - head - 1).Trim();
                InnerList = CreateBlockList(inner);
            }
            /// <summary>
            /// Returns the index of the '&gt;' ending the matching "&lt;/key&gt;", searching from
            /// ptr. When no same-named opening tag comes before the next closing tag, that closing
            /// tag matches. Otherwise the nested opening is consumed first, and the search restarts
            /// after it. In &lt;a&gt;&lt;a&gt;&lt;/a&gt;&lt;/a&gt; the inner pair is skipped and
            /// index 13, the outer '&gt;', is returned.
            /// </summary>
            private int 定位结束符(string key, int ptr)
            {
                //<>体覆盖区块的定位
                //#-子区块之一部分或全包含于结束符之内(结束无障碍)
                //--子区块完全包含于结束符之外
                //________<AAA>--------#---</AAA>#/////////(定位成功)
                //________<AAA>--------#---</AAZ>，此时要后续搜索/////////
                //________<AAA>--------#-----</AAA>#////////(此刻寻找下一个</AAA>)
                //________<AAA>--------####_<AAA>//<AAA/>######//</AAA#>#/////////(定位成功)
                //#________<AAA>########<AAA>--------<AAA/>//######//#</AAA>/////////
                //________<AAA>--------#---<AAA/>//############</AAZ>，余下同上/////////

                int pos = Src.IndexOf("<" + key + " ", ptr);
                int end = Src.IndexOf("<" + key + ">", ptr);

                // The earlier of "<key " and "<key>" after ptr, or -1 when neither occurs.
                int begin = (pos < 0) ? end : //有子节点，但无属性
                        ((end < 0) ? pos : Math.Min(pos, end));

                //找下一个</>，判断是否有包含子<>的
                int ptrEnd = Src.IndexOf("</" + key + ">", ptr);

                //有子键名，但并未闭合的尖括号
                if (ptrEnd < 0) throw new XmlException($"无法定位尖括号关键字 {key} 的结束符！");

                //<>体覆盖区块的定位：先只搜索key<的index
                if (begin < 0 || ptrEnd < begin) return ptrEnd + key.Length + 2;//见上方情形1：定位成功

                //情形3，4扫描秒结局
                int findEndFirst = FindSignalEndIndex(begin + key.Length + 1);
                // -1 means the nested tag is not self-closing, so its own closing tag is found
                // recursively before the outer search goes on.
                if (findEndFirst < 0)
                { //情形2，5
                    findEndFirst = 定位结束符(key, begin + key.Length + 1); //后续相当于递归查找
                }
                if (findEndFirst < 0)
                    throw new XmlException($"无法找到尖括号关键字 {key} 的结束符！");
                return 定位结束符(key, findEndFirst + 1); //这就进行更新了ptr值，可以重复扫描后续循环
            }
            public override string ToString()
            {
                // When LayoutEx asks for it, inner content goes onto its own lines, each indented
                // by two spaces; otherwise it stays between the tags.
                string begin = Xml属性分行(Begin), inner = GetText(InnerList);
                if (inner == null) return begin + End;
                //决定是否inner换行：
                if (LayoutEx(begin, inner))
                    inner = "\r\n  " + inner.Replace("\r\n", "\r\n  ") + "\r\n";
                return begin + inner + End;
            }

            /// <summary>
            /// 从指定位置起查找下一个尖括号结束符，判断是否为自结束符
            /// </summary>
            /// <param name="pos0">开始查找的位置</param>
            /// <returns>小于0表示未找到</returns>
            private int FindSignalEndIndex(int pos0)
            {
                // Looks only at the first '>' after pos0 and returns it when it is preceded by
                // '/'; -1 means the nested tag is open.
                int end = Src.IndexOf('>', pos0);
                if (end < 0) throw new XmlException("未能找到匹配的尖括号结束符！");
                if (Src[end - 1] == '/') //找到自结束
                    return end;
                return -1;
            }
            private bool LayoutEx(string begin, string inner)
            {
                // Element content breaks when the whole line would reach 80 columns. Text content
                // breaks when it already has line breaks, is wider than 30 columns, or the tag
                // carries TextType.
                if (inner.StartsWith("<")) return (inner.GetWidth() + begin.GetWidth() + End.GetWidth() >= 80);
                if (inner.Contains('\r') || inner.Contains('\n')) return true;
                if (inner.GetWidth() > 30) return true;
                if (begin.Contains("TextType=")) return true;
                return false;
            }
        }

    } //partial class PkElm

}
