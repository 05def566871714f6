namespace BelsaVo.Sgf {
    /// <summary>
    /// 轨迹信息(Frh) Sgf 属性
    /// </summary>
    public class SgfFreehand : SgfMulti {
    }// class SgfFreehand
}
