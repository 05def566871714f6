/*
 * Extension helpers that import a definition by id from the nearest defs element on the parent or
 * its ancestors, and that run a dialog now or defer it while Mts.InsideWait is set.
 */
using BelsaVo.Svg;
using System;
using System.Linq;

namespace BelsaVo.Svg
{
  public static class ExJvgElm
  {
    public static JvgElm CreateDefsElm(this JvgElm parent, string id)
    {
      var p0 = parent;
      JvgElm p1 = parent.FirstOrDefault(e => e.NodeName == "defs");
      while (p1 == null)
      {
        p0 = p0.Parent;
        // Reaching the top of the tree with no defs found throws.
        if (p0 == null) throw new Exception();
        p1 = p0.FirstOrDefault(e => e.NodeName == "defs");
      }
      p1 = p1.ById(id);
      return parent.Import(p1);
    }

    public static void ShowDialog(this Wf.Form form, Action<bool> callback)
    {
      if (Mts.InsideWait)
      {
        // Deferred: the callback fires only when ShowDialogAction is later invoked.
        Mts.ShowDialogAction = () =>
        {
          var ok = form.RunDialog();
          callback.Call(ok);
        };
      }
      else
      {
        var ok = form.RunDialog();
        callback.Call(ok);
      }
    }
  }
}
