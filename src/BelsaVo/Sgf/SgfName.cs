namespace BelsaVo.Sgf {
    /// <summary>
    /// 姓名(N) Sgf 属性
    /// </summary>
    public class SgfName : SgfProp {
    }// class SgfName
}
