/*
 * Contract for any object that exposes a settable string Text property.
 */
namespace BelsaVo
{
    public interface ITextBox
    {
        string Text { get; set; }
    }
}
