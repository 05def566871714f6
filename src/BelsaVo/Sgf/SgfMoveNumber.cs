namespace BelsaVo.Sgf {
    /// <summary>
    /// 手数(MN) Sgf 属性
    /// </summary>
    public class SgfMoveNumber : SgfProp {
        /// <summary>手数</summary>
        public int Num { get { return Val.ToInt(0); } }

        /// <exception cref="SgfException">属性值不符合 Sgf 要求。</exception>
        public override void CheckValid() {
            // Anything that does not read as a move number from 1 to 999 is rejected.
            if(!Val.ToInt(0).Between(1, 999))
                throw new SgfException("不可识别的MOVENUMBER内容！");
        }
    }// class SgfMoveNumber
}
