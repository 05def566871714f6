/*
 * Declares a contract for objects that expose a readable and writable PageMng.
 */
using BelsaVo.Wf;

namespace BelsaVo
{
    public interface IPage
    {
        PageMng Page { get; set; }
    }
}
