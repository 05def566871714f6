namespace BelsaVo.Sgf {
    /// <summary>
    /// 保留标记(KeepMark) Sgf 属性
    /// </summary>
    public class SgfKeepMark : SgfProp {
    }
}
