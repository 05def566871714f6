namespace BelsaVo.Sgf {
    /// <summary>
    /// 延时(T) Sgf 属性
    /// </summary>
    public class SgfTime : SgfProp {

        /// <exception cref="SgfException">属性值不符合 Sgf 要求。</exception>
        public override void CheckValid() {
            // Only values that read as a number from 1 to 99999 pass.
            if(!Val.ToInt(0).Between(1, 99999))
                throw new SgfException("不可识别的T属性内容！");
        }
    }// class SgfTime
}
