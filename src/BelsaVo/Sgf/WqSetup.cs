/*
 * Represents a Go setup property whose stone color is the second character of Key; the setter
 * rewrites only that character, so Key needs at least two characters.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Sgf {
    /// <summary>
    /// 围棋摆子 Sgf 属性
    /// </summary>
    public class WqSetup : SgfMulti {
        public Wq.ST St {
            get { return Wq.ST.FromChar(Key[1]); }
            set { Key = Key[0].ToString() + (value.IsWhite ? "W" : "B"); }
        }

        public IEnumerable<XY> Coors {
            get {
                // Coors refuses HA, and CheckValid returns early for HA, so it never reaches
                // Coors.
                if(Key == "HA")
                    throw new SgfException("无法解释Sgf文本！");
                return Vals.Select(XY.Parse);
            }
        }

        public override void CheckValid() {
            if(Key == "HA") return;
            if(Coors.All(xy => xy.IsPass || xy.InRange(1, 19))) return;
            throw new SgfException("非法坐标范围！");
        }
    }// class WqSetup
}
