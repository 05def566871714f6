/*
 * Holds a single-coordinate move property plus a free-form Tag, read depending on use as prisoners
 * and ko point, a reading note, or PGN text. Xy is re-parsed from Val on each access, and From and
 * To read its parts.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Sgf {
    /// <summary>
    /// 常规 Sgf 属性
    /// </summary>
    public class SgfStd : SgfProp {
        public string Tag;
        /// <summary>
        /// 对应的棋类数值属性，[x,y]
        /// </summary>
        public XY Xy {
            get { return XY.Parse(Val); }
            set { Val = value.ToString(); }
        }

        public XY From { get { return Xy.From; } }
        public XY To { get { return Xy.To; } }

        public ColorType Color {
            get { return Key == "B" ? ColorType.Black : ColorType.White; }
        }

        public bool IsBlack { get { return Key == "B"; } }
        public bool IsWhite { get { return Key == "W"; } }
        public bool IsRed { get { return Key == "W"; } }

        public bool HasPrisoner { get { return !string.IsNullOrEmpty(Tag); } }
        public IEnumerable<XY> Prisoners {
            get {
                // Prisoners come from the part of Tag before the first '/', split on ','; when a
                // ko point is present it sits inside that part too.
                if(!string.IsNullOrEmpty(Tag))
                    foreach(var v in Tag.Split('/')[0].Split(',').Select(XY.Parse))
                        yield return v;
            }
        }

        /// <summary>围棋打劫的坐标</summary>
        public XY Ko {
            get {
                // Ko is read only when '/' sits at index 2, taking the two characters before it;
                // otherwise Pass is returned.
                return !string.IsNullOrEmpty(Tag) && Tag.IndexOf('/') == 2 ?
                    XY.Parse(Tag.Left(2)) :
                    XY.Pass;
            }
        }

        /// <summary>经典读法中的选点</summary>
        public string 经典读法 { get { return Tag; } set { Tag = value; } }
        /// <summary>PGN 格式标记</summary>
        public string PgnText { get { return Tag; } set { Tag = value; } }

        /// <summary>
        /// Pass and points in 1 to 19 are accepted; a combined coordinate needs both From and To
        /// within 1 to 10.
        /// </summary>
        public override void CheckValid() {
            if(Xy.IsPass) return;
            if(Xy.InRange(1, 19)) return;
            if(Xy.IsCombine && From.InRange(1, 10) && To.InRange(1, 10)) return;
            throw new SgfException("非法坐标范围！");
        }

        public override string ToString() => Str.Bracket(Tag) + base.ToString();
    }// class SgfStd
}
