/*
 * Parses a P property in which each value describes one sprite: a name followed by '$'-separated
 * entries of the form Name:par/par. Sprites are rebuilt from Vals on each enumeration, so parse
 * errors surface whenever the sequence is iterated, including during CheckValid. Each Prop splits
 * its first parameter on '~' into an optional From and a To, reads the second parameter as a
 * duration, and writes itself back out through SgfText.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Sgf
{
    public class SgfP : SgfMulti
    {
        public IEnumerable<Sprite> Sprites
        {
            get
            {
                foreach (string s in this.Vals)
                    yield return new Sprite(s);
            }
        }

        public override void CheckValid()
        {
            // Enumerating the sprites constructs each one, so a value without '$' or an entry
            // without ':' throws here before any name is checked.
            Sprites.ForEach(s => s.CheckValid());
        }

        public class Sprite
        {
            public string Name { get; private set; }
            public List<Prop> Props { get; private set; }

            public Sprite(string sgfVal)
            {
                int i = sgfVal.IndexOf('$');
                if (i < 0) throw new SgfException("未找到必须的分隔符$");
                Name = sgfVal.Left(i);
                // Everything after the first '$' is split into entries, so "s1$X:0~5/20$Y:3"
                // yields props X and Y, and a trailing '$' yields an empty entry that the Prop
                // constructor rejects.
                this.Props = new List<Prop>(sgfVal.Substring(i + 1).Split('$').Select(s => new Prop(s)));
            }

            public void CheckValid()
            {
                this.Props.ForEach(p => p.CheckValid());
            }

            public class Prop
            {
                public string Name;
                public string[] Pars;

                public string From
                {
                    get
                    {
                        var ss = Pars[0].Split('~');
                        // A single piece such as "5" means only a target is given: From is null
                        // and To is "5".
                        return ss.Length == 1 ? null : ss[0];
                    }
                }
                public string To
                {
                    get { return this.Pars[0].Split('~').Last(); }
                }
                public string Dur
                {
                    get { return this.Pars.Length == 1 ? null : this.Pars[1]; }
                }
                public float FromF { get { return Parser.ToFloat(this.From, 0); } }
                public float ToF { get { return Parser.ToFloat(this.To, 0); } }
                /// <summary>
                /// Dur is parsed as an integer in tenths, so "20" gives 2.0; 0 is passed as the
                /// fallback when Dur is missing.
                /// </summary>
                public float DurF { get { return Parser.ToInt(this.Dur, 0) / 10f; } }
                
                public bool IsLoop { get { return this.Pars.Contains("Loop"); } }
                /// <summary>
                /// IsAnimation only checks that a second parameter parses as a float, while IsLoop
                /// matches "Loop" in any parameter position.
                /// </summary>
                public bool IsAnimation { get { Single _; return this.Pars.Length > 1 && Single.TryParse(this.Pars[1], out _); } }

                public Prop(string sgfText)
                {
                    int i = sgfText.IndexOf(':');
                    if (i < 0) throw new SgfException("无法解释Sgf文本！");
                    this.Name = sgfText.Left(i);
                    // Only the first ':' ends the name, so later colons stay inside the
                    // parameters.
                    this.Pars = sgfText.Substring(i + 1).Split('/');
                }
                public void CheckValid()
                {
                    if (Name.NotIn("X", "Y", "L", "S", "R", "V", "A", "P", "F", "Z", "T"))
                        throw new SgfException("不可识别的P角色属性：" + Name);
                }
                public string SgfText
                {
                    get { return this.Name + ":" + this.Pars.Join(null, "/"); }
                }
                public override string ToString()
                {
                    return SgfText;
                }
            }
        }
    }
}
