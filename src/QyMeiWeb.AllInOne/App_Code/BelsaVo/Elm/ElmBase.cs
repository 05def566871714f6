/*
 * ElmRoot adds no members. It passes ELM as ElmBase's first two type arguments and ROOT as the
 * third.
 */
using BelsaVo;
using System.Windows.Forms;
using System.Xml.XPath;

namespace BelsaVo
{
    public class ElmRoot<ELM, ROOT> : ElmBase<ELM, ELM, ROOT>
        where ELM : ElmRoot<ELM, ROOT>, new()
        where ROOT : ElmBase, new()
    {

    }

}
