namespace BelsaVo.Sgf {
    /// <summary>
    /// 步骤出错(ErrStep) Sgf 属性
    /// </summary>
    public class SgfErrStep : SgfProp {
    }
}
