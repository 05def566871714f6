namespace BelsaVo
{
    /// <summary>
    /// 含有边距属性。
    /// </summary>
    class DivElm : PkElm
    {

    }
}
