/*
 * Holds a position string whose validity check is passed to the game's own FenHelper; the implicit
 * conversion yields Val, or null for a null instance.
 */
namespace BelsaVo.Sgf {
    /// <summary>
    /// 局面
    /// </summary>
    public abstract class SgfFen : SgfProp {
        public static implicit operator string(SgfFen fen) { return fen == null ? null : fen.Val; }
    }// class SgfFen

    public class XqFen : SgfFen {
        public override void CheckValid() {
            Xq.FenHelper.CheckValid(Val);
        }
    }
    public class YqFen : SgfFen {
        public override void CheckValid() {
            Yq.FenHelper.CheckValid(Val);
        }
    }
}
