/*
 * Models question and scene data that is attached to sequence nodes as property lists. Subject
 * gathers the key/value and list properties of a question. It rebuilds them from a parsed Line,
 * writes them back in a fixed key order, and validates them against the game's GM suffix for
 * question-and-answer or marking questions. Charactors and Idiom are dictionary properties whose
 * items expose named values, and Idiom requires exactly two items. New child properties are
 * created through the owning Node, so Node must be assigned before any setter or add call.
 */
using BelsaVo.Dortatix.Wq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace BelsaVo.Dortatix
{
    /// <summary>
    /// &概 用Line[]标记节点，例如&概 +Start
    /// </summary>
    public class Subject : List<IProp>, IProp, IMultilineText
    {
        /// <summary>
        /// Text that follows "Key:" on the header line; the Line getter writes it back after the
        /// colon, and the Line setter copies it from the parsed line.
        /// </summary>
        public string Notes;

        #region IProp 成员
        public SeqRoot Node { get; set; }
        /// <summary>
        /// Only a SeqRoot can own a Subject, so assigning any other Node through the interface
        /// throws YmlException, while the public property keeps the narrower type.
        /// </summary>
        Node IProp.Node
        {
            get { return Node; }
            set
            {
                if (value is SeqRoot)
                    Node = value as SeqRoot;
                else
                    throw new YmlException("无法解释Yml文本！");
            }
        }

        public string Key { get; set; }
        #endregion
        public string Val(string key)
        {
            // SingleOrDefault throws if two properties share the key; a property that is not a
            // KvProp, such as a list, gives null just like a missing key.
            return (this.SingleOrDefault(kv => kv.Key == key) as KvProp)?.Val;
        }
        /// <summary>
        /// A null val means removal: an existing entry is dropped and a missing one stays absent,
        /// so SetVal(key, null) never creates an empty entry.
        /// </summary>
        public void SetVal(string key, string val)
        {
            var kp = this.SingleOrDefault(kv => kv.Key == key) as KvProp;
            if (kp == null)
            {
                if (val == null) return;

                // New entries come from the owning node's factory, so Node must already be set;
                // the cast throws if the factory returns anything other than a KvProp.
                kp = (KvProp)Node.CreateEmptyProp(key);
                kp.Val = val;
                Add(kp);
            }
            else
            {
                if (val == null)
                    Remove(kp);
                else
                    kp.Val = val;
            }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public string Comment { get { return Val("C"); } }
        /// <summary>
        /// 声效
        /// </summary>
        public string Snd { get { return Val("Snd"); } }
        /// <summary>
        /// 问答题答案
        /// </summary>
        public string Answer { get { return Val("Answer"); } }
        /// <summary>
        /// 选择项
        /// </summary>
        public LstProp Options { get { return (LstProp)this.SingleOrDefault(p => p.Key == "Options"); } }
        public Line Line
        {
            get
            {
                var lin = (Line)(Key + ":" + Notes);
                lin.Prop = this;

                // Children are written as C, Snd, Answer, Options first, and every other key gets
                // rank 999; OrderBy is stable, so children stored as Rights, Answer, C are emitted
                // as C, Answer, Rights.
                foreach (var p in this.OrderBy(prop =>
                {
                    int val = new[] { "C", "Snd", "Answer", "Options" }.IndexOf(prop.Key);
                    return val < 0 ? 999 : val;
                }).Select(p => p.Line)) lin.Add(p);

                return lin;
            }
            // Replaces the whole content: key and notes are copied, existing children are cleared,
            // and each child line is converted by Node.CreateProp, so Node must be assigned before
            // Line.
            set
            {
                Key = value.Key;
                Notes = value.Notes;
                Clear();
                foreach (var x in value) Add(Node.CreateProp(x));
            }
        }
        /// <summary>
        /// 正确位置
        /// </summary>
        public KvProp Rights { get { return (KvProp)this.SingleOrDefault(p => p.Key == "Rights"); } }
        /// <summary>
        /// 错误位置
        /// </summary>
        public KvProp Wrongs { get { return (KvProp)this.SingleOrDefault(p => p.Key == "Wrongs"); } }
        /// <summary>
        /// 正确位置集合
        /// </summary>
        public IEnumerable<XY> 正确位置
        {
            get
            {
                // Enumeration is lazy and reparses Rights on every pass; with no Rights entry
                // nothing is yielded, and a value with two comma-separated coordinates yields two
                // XY values.
                var val = Rights?.Val;
                if (val == null) yield break;
                foreach (var xy in val.Split(',').Select(XY.Parse)) yield return xy;
            }
        }
        /// <summary>
        /// 错误位置集合
        /// </summary>
        public IEnumerable<XY> 错误位置
        {
            get
            {
                // Same lazy parsing as the right positions, but over the Wrongs entry.
                var val = Wrongs?.Val;
                if (val == null) yield break;
                foreach (var xy in val.Split(',').Select(XY.Parse)) yield return xy;
            }
        }
        /// <summary>
        /// 定义的错误位置
        /// </summary>
        public bool Is定义错误位置 { get { return Wrongs != null; } }
        /// <summary>
        /// 答案标记样式
        /// </summary>
        public string MarkKey { get { return Val("MarkKey") ?? "Star"; } }
        /// <summary>
        /// 全部的Rights位置都位于棋子
        /// </summary>
        /// <param name="board"></param>
        /// <returns></returns>
        public bool Is都位于棋子上(StoneBoard board)
        {
            // True when no right positions are defined, because All over an empty sequence is
            // true.
            return 正确位置.All(c => board[c].IsStone);
        }
        /// <summary>
        /// 增加正确位置
        /// </summary>
        /// <param name="xy"></param>
        public void Add正确位置(XY xy)
        {
            // The first position creates the Rights entry from the node factory; later positions
            // are combined with the existing text by Str.Joins.
            if (Rights == null)
            {
                var kp = (KvProp)Node.CreateEmptyProp("Rights");
                kp.Val = xy.ToString();
                Add(kp);
            }
            else
            {
                Rights.Val = Str.Joins(Rights.Val, xy.ToString());
            }
        }
        /// <summary>
        /// 增加错误位置
        /// </summary>
        /// <param name="xy"></param>
        public void Add错误位置(XY xy)
        {
            if (Wrongs == null)
            {
                var kp = (KvProp)Node.CreateEmptyProp("Wrongs");
                kp.Val = xy.ToString();
                Add(kp);
            }
            else
            {
                Wrongs.Val = Str.Joins(Wrongs.Val, xy.ToString());
            }
        }
        /// <summary>
        /// 移除正确位置
        /// </summary>
        /// <param name="xy"></param>
        public void Remove正确位置(XY xy)
        {
            // Rebuilds the comma-separated list without any occurrence of xy; when the rebuilt
            // value comes back null, the now-empty Rights entry is removed from the list.
            Rights.Val = Rights.Val.Split(',').Select(XY.Parse).Where(c => c != xy).Join(c => c.ToString(), ",");
            if (Rights.Val == null)
            {
                Remove(Rights);
            }
        }
        /// <summary>
        /// 移除错误位置
        /// </summary>
        /// <param name="xy"></param>
        public void Remove错误位置(XY xy)
        {
            // Mirrors the removal of right positions, applied to the Wrongs entry.
            Wrongs.Val = Wrongs.Val.Split(',').Select(XY.Parse).Where(c => c != xy).Join(c => c.ToString(), ",");
            if (Wrongs.Val == null)
            {
                Remove(Wrongs);
            }
        }
        public void CheckValid()
        {
            // Subject content is allowed only on question games, and this is checked before any
            // GM-specific rule.
            if (!Node.Game.Is题目) throw new YmlException("只有题目类型才支持的Subject内容！");

            if (Node.GM.EndsWith("问答题"))
            {
                if (Answer == null) throw new YmlException("Subject的内容未指定Answer答案！");

                // Answer Y or N marks a true/false question, which must not carry Options; A to D
                // marks a multiple-choice question; anything else is rejected.
                if (Answer.In("Y", "N"))
                {
                    if (Options != null) throw new YmlException("判断题不需要指定选择项！");
                }
                else if (Answer.In("A", "B", "C", "D"))
                {
                    // Every choice needs at least two options, C needs three and D needs four, so
                    // Answer D with three options throws while Answer B with two passes.
                    if (Options == null || Options.Count < 2) throw new YmlException("选择题的答案项不完整！");
                    if (Answer == "C" && Options.Count < 3) throw new YmlException("选择题的答案项不完整！");
                    if (Answer == "D" && Options.Count < 4) throw new YmlException("选择题的答案项不完整！");
                }
                else
                    throw new YmlException("不可识别的Subject答案项：" + Answer);
            }
            else if (Node.GM.EndsWith("标记题"))
            {
                // Marking questions need Rights, and each comma-separated item is checked by
                // XY.InRange against the game's board size; Wrongs is optional but is checked the
                // same way when present. A GM with any other suffix gets no further checks.
                var size = Node.Game.Size;
                var cs = Rights?.Val;
                if (cs == null) throw new YmlException("标记题未指定Rights正确标记！");
                if (!cs.Split(',').All(c => XY.InRange(c, size))) throw new YmlException("坐标内容不可识别：" + cs);
                cs = Wrongs?.Val;
                if (cs != null && !cs.Split(',').All(c => XY.InRange(c, size))) throw new YmlException("坐标内容不可识别：" + cs);
            }
        }

        public override string ToString()
        {
            return "Subject" + this.Join(p => p.Key, ",").Fmt(":(#)");
        }

        string IMultilineText.MultilineText
        {
            // The multiline form is the YML lines of Line joined by JoinCR.
            get { return Line.YmlLines.JoinCR(); }
        }
    }
    /// <summary>
    /// 角色
    /// </summary>
    public class Charactors : DicProp<Charactors.Item>, IProp
    {
        /// <summary>
        /// 角色
        /// </summary>
        public class Item : KvDicProp
        {
            /// <summary>
            /// 角色
            /// </summary>
            public string Name { get { return Key; } }
            /// <summary>
            /// 是否左面人物
            /// </summary>
            public bool IsLeft { get { return Val("IsLeft") == "T"; } }
            /// <summary>
            /// 是否为隐藏的
            /// </summary>
            public bool IsHide { get { return Val("IsHide") == "T"; } }

            public Item() { }
        }
        public Charactors() { }
    }
    /// <summary>
    /// 一问一答对话情景
    /// </summary>
    public class Idiom : DicProp<Idiom.Item>
    {
        /// <summary>
        /// 成语
        /// </summary>
        public class Item : KvDicProp
        {
            /// <summary>
            /// 成语
            /// </summary>
            public string Name { get { return Key; } }
            /// <summary>
            /// 释义
            /// </summary>
            public string Explain { get { return Val("Explain"); } }
            /// <summary>
            /// 声音资源
            /// </summary>
            public Res8 Snd { get { return (Res8)Val("Snd"); } }
            /// <summary>
            /// 图像资源
            /// </summary>
            public Res8 Pic { get { return (Res8)Val("Pic"); } }

            public Item() { }
        }
        /// <summary>
        /// 释义
        /// </summary>
        public string 释义
        {
            // Reads items 0 and 1 directly, so it depends on the exactly-two rule in CheckValid;
            // the result is name, explanation, name, explanation, separated by CRLF.
            get { return this[0].Name + "\r\n" + this[0].Explain + "\r\n" + this[1].Name + "\r\n" + this[1].Explain; }
        }

        public override void CheckValid()
        {
            if (Count != 2) throw new YmlException("不支持的成语数量：" + Count);

            // Sound references must start with R and be exactly eight characters long; a
            // five-character value starting with R is rejected.
            var snd = this[0].Val("Snd");
            if (snd != null && (!snd.StartsWith("R") || snd.Length != 8)) throw new YmlException("不可识别的Idiom-Snd内容：" + snd);
            snd = this[1].Val("Snd");
            if (snd != null && (!snd.StartsWith("R") || snd.Length != 8)) throw new YmlException("不可识别的Idiom-Snd内容：" + snd);

            // Picture references follow the same eight-character rule but must start with L.
            snd = this[0].Val("Pic");
            if (snd != null && (!snd.StartsWith("L") || snd.Length != 8)) throw new YmlException("不可识别的Idiom-Pic内容：" + snd);
            snd = this[1].Val("Pic");
            if (snd != null && (!snd.StartsWith("L") || snd.Length != 8)) throw new YmlException("不可识别的Idiom-Pic内容：" + snd);
        }
    }
}
