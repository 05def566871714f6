/*
 * VarRoot reads an optional Subject property and can create it on demand. SeqRoot adds the GM
 * value, its game type, and root-level validation.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BelsaVo.IF.Types;

namespace BelsaVo.Dortatix
{
    public class VarRoot : Node
    {
        public Subject Subject { get { return this.GetProp<Subject>(); } }

        public Subject GetOrCreateSubject()
        {
            return Subject ?? CreateEmptyProp<Subject>(true);
        }
    } // end of class

    public class SeqRoot : VarRoot
    {
        public string GM { get { return Val("GM"); } }

        public GameType Type
        {
            get
            {
                // Unparsable or missing GM gives GameType.Unknown.
                return Parser.ToEnum(GM, GameType.Unknown);
            }
        }

        public override void CheckValid()
        {
            // GM must be the first key, and no Animate key is allowed anywhere before the base
            // checks run.
            if (Count == 0 || this[0].Key != "GM") throw new YmlException("根节点第一个属性必须为GM！");
            if (this.Any(p => p.Key == "Animate")) throw new YmlException("根节点不允许动画内容！");
            base.CheckValid();
        }
    } // end of class

} // end of namespace
