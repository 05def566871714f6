/*
 * Exposes a PageConfigElm for objects that carry page configuration.
 */
namespace BelsaVo.Wf
{
    public interface IConfigElm
    {
        PageConfigElm ConfigElm { get; }
    }
}
