/*
 * Holds a property with a list of bracketed values, parsing them from SGF text and writing them
 * back. Val maps onto the first element, so single-value code paths still work on these
 * properties.
 */
using System.Collections.Generic;

namespace BelsaVo.Sgf {
    /// <summary>
    /// 多数值 Sgf 属性
    /// </summary>
    public abstract class SgfMulti : SgfProp {
        /// <summary>返回第一个值</summary>
        public override string Val {
            // Throws if Vals is empty; the setter replaces the whole list with a one-element list.
            get { return Vals[0]; }
            protected internal set {
                Vals = new List<string>();
                Vals.Add(value);
            }
        }

        /// <summary>Sgf 属性的值。</summary>
        public List<string> Vals { get; protected set; }

        /// <summary>判断指定属性是否包含指定坐标。</summary>
        /// <param name="xy">要检测的坐标。</param>
        /// <returns>如果指定的属性中包含指定的坐标，便返回 true，否则返回 false。</returns>
        public virtual bool Contains(XY xy) => Vals.Contains(xy.ToString());

        public override string SgfText {
            get {
                // Writes Key, then each value in its own brackets; for AR, any '-' in a value is
                // written as ':'.
                return Key +
                    Vals.Merge(v =>
                        "[" + (Key == "AR" ? v.Replace("-", ":") : v) + "]");
            }
            set {
                var li = value.IndexOf('[');
                if(li < 0)
                    throw new SgfException("无法解释Sgf文本！");
                Key = value.Left(li).Trim();
                Vals = new List<string>(ParseValues(value.Substring(li)));
            }
        }

        /// <summary>
        /// Each value ends at the first ']' with no escape handling, so "[aa] [bb]" yields aa then
        /// bb; a missing ']' calls Gbl.Break and ends the sequence.
        /// </summary>
        public static IEnumerable<string> ParseValues(string valTexts) {
            while(!Str.IsNullOrWhiteSpace(valTexts)) {
                Gbl.Assert(valTexts[0] == '[');
                var ri = valTexts.IndexOf(']');
                if(ri < 0) { Gbl.Break(); yield break; }
                yield return valTexts.Substring(1, ri - 1);
                valTexts = valTexts.Substring(ri + 1).TrimStart();
            }
        }

        public SgfMulti() {
            Vals = new List<string>();
        }

        public override string ToString() { return SgfText; }
    }
}
