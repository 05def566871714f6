/*
 * Finds an element by id under the nearest defs child, searching parent and then each ancestor,
 * and appends it to parent; throws when no ancestor has a defs child.
 */
using BelsaVo.Wf;
using System;
using System.Linq;

namespace BelsaVo.Wf.Svg
{
    public static class ExJvgElm
    {
        public static VisElm CreateDefsElm(this JvgElm parent, string id)
        {
            JvgElm p = parent;
            var def = parent.FirstOrDefault(e => e.NodeName == "defs");
            while (def == null)
            {
                p = p.Parent;
                if (p == null) throw new Exception();
                def = p.FirstOrDefault(e => e.NodeName == "defs");
            }
            def = def.ById(id);
            return (VisElm)parent.Append(def);
        }
    }
}
