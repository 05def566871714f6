/*
 * Writes structural comment text into the parameter table and emits only its key; AdjustByPara
 * swaps a "$" key back for the stored text.
 */
namespace BelsaVo.Sgf {
    /// <summary>
    /// 简单注释(C) Sgf 属性
    /// </summary>
    public class SgfComment : SgfProp, IParaProp {
        public void AdjustByPara(SgfParas paras) {
            if(Val.StartsWith("$") && paras.TryGetValue(Val, out var v)) Val = v;
        }
        public string GetSgfText(SgfParas paras) {
            if(!Is参数化(Val)) return "C[" + Val + "]";
            var key = paras.AddSgf(Val);
            return "C[" + key + "]";
        }
    }// class SgfComment
}
