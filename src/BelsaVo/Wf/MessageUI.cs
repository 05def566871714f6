/*
 * An ILog that writes debug text to the console and sends prompts and "[E]"-tagged errors to
 * Gbl.Show.
 */
namespace BelsaVo.Wf {
    using System;
    public class GlobalMessageUi : ILog {
        #region ILog 成员
        public void Debug(string msg) { Console.WriteLine(msg); }
        public void Prompt(string msg) {
            Gbl.Show(msg);
        }
        public void Error(string msg) {
            Gbl.Show("[E]" + msg);
        }
        #endregion
    }
}
