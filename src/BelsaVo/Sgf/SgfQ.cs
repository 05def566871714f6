/*
 * Validates a question property by its answer, taken from the first value through RightPart('$'),
 * and by its number of values.
 */
namespace BelsaVo.Sgf {
    /// <summary>
    /// 问答(Q) Sgf 属性
    /// </summary>
    public class SgfQ : SgfMulti {

        /// <exception cref="SgfException">属性值不符合 Sgf 要求。</exception>
        public override void CheckValid() {
            // Vals[0] throws if the list is empty; a null from RightPart is reported as a missing
            // answer.
            var c答案 = Vals[0].RightPart('$');
            if(c答案 == null)
                throw new SgfException("问答题未指定答案！");
            // A letter answer sets a minimum count: A or B need 3 values, C needs 4, D needs 5, so
            // answer C with four values passes; Y and N need exactly one.
            switch(c答案) {
            case "A":
            case "B":
                if(Vals.Count < 3)
                    throw new SgfException("问答题没有定义足够的参数！");
                break;
            case "C":
                if(Vals.Count < 4)
                    throw new SgfException("问答题没有定义足够的参数！");
                break;
            case "D":
                if(Vals.Count < 5)
                    throw new SgfException("问答题没有定义足够的参数！");
                break;
            case "Y":
            case "N":
                if(Vals.Count != 1)
                    throw new SgfException("问答题参数不匹配！");
                break;
            default:
                throw new SgfException("不可识别的答案内容：" + c答案);
            }
        }
    }// class SgfQ
}
