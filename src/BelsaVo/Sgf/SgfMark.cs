/*
 * Models mark, label, selection and game-info properties. Mark coordinates are re-parsed from Vals
 * on each enumeration of Coors, so Contains, Remove and CheckValid always work on the current
 * values. SgfLB reads each coordinate from the text before ':' rather than through LeftIndex('$').
 * Two static tables translate between mark keys and the image names used as resource keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Sgf {
    /// <summary>
    /// 标记 Sgf 属性
    /// </summary>
    public class SgfMark : SgfMulti {
        public static bool Is表情标记(string key) {
            return key == "SAD" || key == "NORMAL" || key == "GLAD";
        }
        public virtual IEnumerable<XY> Coors {
            get {
                foreach(var t in Vals) {
                    yield return XY.Parse(t.LeftIndex('$'));
                }
            }
        }
        public override bool Contains(XY xy) {
            return ExtendedMethods.Contains(Coors, xy);
        }
        /// <summary>
        /// Removes every value whose coordinate equals xy, so repeated entries for the same point
        /// all go.
        /// </summary>
        public virtual void Remove(XY xy) { Vals.RemoveAll(v => XY.Parse(v.LeftIndex('$')) == xy); }

        /// <summary>
        /// A coordinate passes if it is combined or lies in 1 to 19; one failing coordinate rejects
        /// the whole property.
        /// </summary>
        public override void CheckValid() {
            if(!Coors.All(xy => xy.IsCombine || xy.InRange(1, 19)))
                throw new SgfException("坐标范围非法！");
        }

        /// <summary>
        /// 返回的字符串死包含在资源文件中。
        /// </summary>
        public static string MarkKey2ImageName(string key) {
            // DD and SL map to the same image name, so ImageName2MarkKey turns that name back into
            // DD; an unknown key calls Gbl.Break and returns null.
            switch(key) {
            case "TR": return "三角形";
            case "SQ": return "方形";
            case "CR": return "圆形";
            case "MA": return "交叉";
            case "DIAMOND": return "菱形";
            case "STAR": return "五角星";
            case "FORBID": return "禁止";
            case "TB": return "黑旗";
            case "TW": return "白旗";
            case "FRAME": return "边框";
            case "AR": return "短箭头";
            case "LN": return "短线条";
            case "DD": return "阴影";
            case "SL":
                return "阴影";
            //表情记号
            case "SAD": return "哀伤";
            case "GLAD": return "高兴";
            case "NORMAL": return "正常";
            default:
                Gbl.Break();
                return null;
            }
        }
        /// <summary>
        /// 此处的字符串来自资源文件中。
        /// </summary>
        public static string ImageName2MarkKey(string imageName) {
            // Black and white variants of a face image collapse to the same key, so this direction
            // is many-to-one; an unmatched name calls Gbl.Break and returns null.
            switch(imageName) {
            case "三角形": return "TR";
            case "方形": return "SQ";
            case "圆形": return "CR";
            case "交叉": return "MA";
            case "菱形": return "DIAMOND";
            case "五角星": return "STAR";
            case "禁止": return "FORBID";
            case "黑旗": return "TB";
            case "白旗": return "TW";
            case "边框": return "FRAME";
            case "短箭头": return "AR";
            case "短线条": return "LN";
            case "阴影": return "DD";
            //表情记号
            case "黑子哀伤":
            case "白子哀伤":
            case "哀伤": return "SAD";
            case "黑子高兴":
            case "白子高兴":
            case "高兴": return "GLAD";
            case "黑子正常":
            case "白子正常":
            case "正常": return "NORMAL";
            default:
                Gbl.Break();
                return null;
            }
        }
    }// class SgfMark

    /// <summary>
    /// 标记(Lb) Sgf 属性
    /// </summary>
    public class SgfLB : SgfMark {
        /// <summary>
        /// Takes the text before the first ':' of each value; a value without ':' would make
        /// Substring throw, which CheckValid avoids.
        /// </summary>
        public override IEnumerable<XY> Coors {
            get {
                foreach(var t in Vals) {
                    yield return XY.Parse(t.Substring(0, t.IndexOf(':')));
                }
            }
        }
        /// <summary>
        /// Matches the coordinate's string form followed by ':', so only the part before the label
        /// can match.
        /// </summary>
        public override bool Contains(XY xy) { return Vals.Any(v => v.StartsWith(xy + ":")); }
        public override void Remove(XY xy) { Vals.RemoveAll(v => v.StartsWith(xy + ":")); }

        public override void CheckValid() {
            // The || short-circuits, so Coors is enumerated only once every value is known to hold
            // ':'; pass points are accepted here, while SgfMark accepts combined coordinates.
            if(!Vals.All(s => ExtendedMethods.Contains(s, ':')) ||
                !Coors.All(xy => xy.IsPass || xy.InRange(1, 19)))
                throw new SgfException("不可识别的LB内容！");
        }
    }// class SgfLB

    /// <summary>
    /// 选择(Sl) Sgf 属性
    /// </summary>
    public class SgfSeLect : SgfMulti {
        /// <summary>
        /// True when the first value is empty, as parsing SL[] produces.
        /// </summary>
        public bool Is清除 { get { return Vals.Count > 0 && Vals[0] == ""; } }

        public IEnumerable<XY> Coors {
            get {
                foreach(var t in Vals) {
                    yield return XY.Parse(t.LeftIndex('$'));
                }
            }
        }
    }// class SgfSeLect

    /// <summary>
    /// 对局信息(Sz, Gm, Rs) Sgf 属性
    /// </summary>
    public class SgfInfo : SgfProp {
        /// <exception cref="SgfException">属性值不符合 Sgf 要求。</exception>
        public override void CheckValid() {
            // Only GM and SZ are checked and other info keys pass; a value read as 0 fails both
            // checks, since 0 is in neither accepted set.
            switch(Key) {
            case "GM":
                if(!Val.ToInt(0).In(1, 3, 7, 50, 51, 53, 57))
                    throw new SgfException("不可识别的GM内容！");
                break;
            case "SZ":
                if(!Val.ToInt(0).Between(2, 19))
                    throw new SgfException("不支持的棋盘大小！");
                break;
            }
        }
    }// class SgfInfo
}
