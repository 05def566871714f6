/*
 * Contract for objects that accept an integer time point through SetDuration.
 */
namespace BelsaVo.Svg
{
    public interface ISetDuration
    {
        void SetDuration(int timePoint);
    }
}
