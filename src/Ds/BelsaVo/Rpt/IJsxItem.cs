/*
 * Contract that exposes a settable JsxItem through the Jsx property.
 */
namespace BelsaVo.Rpt
{
    public interface IJsxItem
    {
        JsxItem Jsx { get; set; }
    }
}
