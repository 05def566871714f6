/*
 * Implements IDisplayBox by writing to the console: plain messages as given, errors prefixed with
 * "(Error)", and a bare "OK" for completions.
 */
using BelsaVo;
using System;

namespace BelsaVo
{
    public class ConsoleDisplayBox : IDisplayBox
    {
        #region IDisplayBox 成员

        void IDisplayBox.Display(string msg)
        {
            Console.WriteLine(msg);
        }

        void IDisplayBox.DisplayOK(string lastMsg)
        {
            Console.WriteLine("OK");
        }

        void IDisplayBox.DisplayError(string msg)
        {
            Console.WriteLine("(Error)" + msg);
        }

        #endregion
    }
}
