/*
 * Holds the UI resource keys as static fields, each built once from its Prefix.Name text.
 */
namespace BelsaVo.Svg.Ds
{
  /// <summary>
  /// 资源键（ResConfig.xml 中的 Prefix.Name）
  /// </summary>
  public static class RK
  {
    public static class UI
    {
      public static readonly ResKey Layout = "UI.Layout";
      public static readonly ResKey Index = "UI.Index";
      public static readonly ResKey Wq = "UI.Wq";
      public static readonly ResKey Xq = "UI.Xq";
      public static readonly ResKey Yq = "UI.Yq";
      public static readonly ResKey Activate = "UI.Activate";
    }
  }
}
