/*
 * Creates a sprite from a type name by searching a configurable list of assemblies in order and
 * calling the first matching type's parameterless constructor.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using static BelsaVo.Wf.Ad;
using BelsaVo;

namespace BelsaVo.Svg
{
    public class Invoker
    {
        [BelsaVoConfig]
        public static string[] AssemblyList = new string[] { "{Entry}:BelsaVo.Svg." + Gbl.ProcessName, "{Calling}:BelsaVo.Svg" };

        public static JvgElm Reflect(string typeMsg)
        {
            Assembly ass;
            foreach(var msg in AssemblyList)
            {
                var kp = msg.Split(':');
                switch(kp[0])
                {
                    case "{Entry}":
                        ass = Assembly.GetEntryAssembly();
                        break;
                    case "{Calling}":
                        ass = Assembly.GetCallingAssembly();
                        break;
                    default:
                        // Any other source is loaded as a DLL file named after it.
                        ass = Assembly.LoadFrom(kp[0] + ".dll");
                        break;
                }

                // E.g. "Board" is looked up as "BelsaVo.Svg.<process name>.Board", then
                // "BelsaVo.Svg.Board"; an entry without a colon uses the bare name.
                Type type = ass.GetType(kp.Length == 1 ? typeMsg : kp[1] + "." + typeMsg);
                if (type != null)
                {
                    // Only a public constructor with no parameters is found.
                    var cons = type.GetConstructor(Type.EmptyTypes);
                    if (cons == null)
                    {
                        Gbl.Break("无法创建精灵：" + typeMsg);
                        return null;
                    }
                    return (JvgElm)cons.Invoke(new object[0]);
                }
            }
            
            Gbl.Break();
            return null;
        }

    }
}
