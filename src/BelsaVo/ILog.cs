/*
 * Message sink that Gbl uses for debug, prompt and error text.
 */
namespace BelsaVo
{
    public interface ILog
    {
        void Debug(string msg);
        void Prompt(string msg);
        void Error(string msg);
    }
}
