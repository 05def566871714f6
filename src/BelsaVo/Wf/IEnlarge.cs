/*
 * Contract with a single parameterless DoEnlarge method.
 */
namespace BelsaVo.Wf
{
    public interface IEnlarge
    {
        void DoEnlarge();
    }
}
