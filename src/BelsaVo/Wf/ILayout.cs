namespace BelsaVo.Wf
{
    /// <summary>
    /// 自行布局的控件
    /// </summary>
    public interface ILayout { }
}
