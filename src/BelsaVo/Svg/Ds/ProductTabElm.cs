/*
 * Builds a ProductElm for each child whose id is listed in MainForm.Products; other ids use the
 * base building.
 */
using System.Linq;

namespace BelsaVo.Svg.Ds
{
  /// <summary>
  /// 围棋、中象、国象页：id为产品键的子元素是产品
  /// </summary>
  public class ProductTabElm : GElm
  {
    protected override JvgElm BuildById(string id)
      => MainForm.Products.Contains(id) ? new ProductElm() : base.BuildById(id);
  }
}
