namespace BelsaVo.Sgf {
    /// <summary>
    /// 座标(Gsx) Sgf 属性
    /// </summary>
    public class SgfGsx : SgfMulti {
    }
}
