namespace BelsaVo.Sgf {
    /// <summary>未知 Sgf 属性</summary>
    public class SgfUnknown : SgfMulti {
    }
}
