/*
 * Named string pairs: From fills one from alternating key, value arguments, and the instance
 * converts to a key lookup delegate.
 */
using System;

namespace BelsaVo {
    public class Pars : NameCollection<string> {
        static public implicit operator Func<string, string>(Pars pars) {
            return pars.Attr;
        }

        string Attr(string key) {
            return this[key];
        }

        static public Pars From(params string[] list) {
            Pars pars = new Pars();
            // An odd count would leave a key without its value.
            if (list.Length % 2 != 0)
                throw Gbl.Exception();
            for (int i = 0; i < list.Length; i += 2) {
                pars.Add(list[i], list[i + 1]);
            }
            return pars;
        }
    }
}
