namespace BelsaVo.Sgf {
    /// <summary>
    /// 问题音频(QSnd) Sgf 属性
    /// </summary>
    public class SgfQSnd : SgfProp {

        /// <exception cref="SgfException">属性值不符合 Sgf 要求。</exception>
        public override void CheckValid() {
            // The value must be exactly eight characters long; its content is not checked.
            if(Val.Length != 8)
                throw new SgfException("不可识别的QSND内容！");
        }
    }// class SgfQSnd
}
