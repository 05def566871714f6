namespace BelsaVo.Sgf {
    /// <summary>
    /// 提子(Cap) Sgf 属性
    /// </summary>
    public class SgfCap : SgfMulti {
    }
}
