/*
 * Parses and validates PIC values. Each value is a '$'-separated list whose first part is a sprite
 * full name and whose later parts are Name:par/par entries or the single word Dispose. CheckValid
 * applies its own rules to the raw strings, while Sprites builds Sprite objects, each a list of
 * Prop entries. The two paths share only Prop.IsValid. A full name starts with an 8-character id,
 * which may be followed at index 8 by '.' or '*' and a sub-sprite name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Sgf
{
    public class SgfPic : SgfMulti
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
            //判定：
            //1，原始内容不为空； 2， 冒号前后组件总数>=2；
            if (!this.Vals.All(v =>
            {
                // The checks run in this order. An empty name fails. A bare 8-character name
                // passes. A '.' or '*' anywhere but index 8 fails. A bare longer name passes only
                // if it starts with "J" and has a separator at index 8. Otherwise the second part
                // must be non-blank and either Dispose or, together with every later part, a valid
                // Prop.
                var vs = v.Split('$');
                string name = vs[0];
                if (Str.IsNullOrWhiteSpace(name)) return false;
                if (vs.Length == 1 && name.Length == 8) return true; //动画名内容必须以总数8开始，破坏或动画
                int index = name.IndexOfAny(new[] { '*', '.' });
                if (index >= 0 && index != 8) return false;//切换组件必须以总数8位开始,暂不检查切换组件之后是不是空白字符或是数字；但是如果有分隔符*或者点，必须在第9位
                if (vs.Length == 1) return name.StartsWith("J") && (name.Length == 8 || index == 8); //合成元素如果只有一个分量
                string xSprite = vs[1];
                if (Str.IsNullOrWhiteSpace(xSprite)) return false;
                // Returning on Dispose leaves any parts after it unchecked, just as the
                // constructor stops reading there.
                if (xSprite == "Dispose") return true;
                for (int i = 1; i < vs.Length; i++)
                    if (!Sprite.Prop.IsValid(vs[i])) return false;
                return true;
            }))
                throw new SgfException("无法解释的PIC内容！");
        }

        public class Sprite : System.Collections.Generic.List<Sprite.Prop>
        {
            public class Prop
            {
                public static bool IsValid(string sgf)
                {
                    // Needs at least one ':' and no blank pieces, and the last '.' segment of the
                    // path must be one of the listed letters, so "sub.X:0~5" passes through "X".
                    var vs = sgf.Split(':');
                    if (vs.Length == 1 || vs.Any(Str.IsNullOrWhiteSpace)) return false;
                    var pathLows = vs[0].Split('.');
                    return pathLows[pathLows.Length-1].In("X", "Y", "L", "S", "R", "V", "A", "P", "F", "Z", "T");
                }
                public string[] Pars;
                public string FullName { get; private set; }
                public string Name
                {
                    // Name is only the last character of FullName, so "sub.X" gives Name "X" and
                    // SubSpriteName "sub".
                    get { return this.FullName.Last().ToString(); }
                }
                public string SubSpriteName
                {
                    get { var k = this.FullName.LastIndexOf('.'); return k < 0 ? null : this.FullName.Substring(0, k); }
                }

                public string From
                {
                    get
                    {
                        var ss = Pars[0].Split('~');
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
                public float DurF { get { return Parser.ToInt(this.Dur, 0) / 10f; } }

                public bool IsLoop { get { return this.Pars.Contains("Loop"); } }
                public bool IsAnimation { get { Single _; return this.Pars.Length > 1 && Single.TryParse(this.Pars[1], out _); } }

                public Prop(string sgfText)
                {
                    var vs = sgfText.Split(':');
                    FullName = vs[0];
                    // Text without ':' makes vs[1] fail, and only the piece between the first and
                    // second ':' becomes Pars.
                    this.Pars = vs[1].Split('/');
                }

                public string SgfText
                {
                    get { return this.FullName + ":" + this.Pars.Join(null, "/"); }
                }
                public override string ToString()
                {
                    return SgfText;
                }
            }
            public string FullName { get; private set; }
            public string Name
            {
                get
                {
                    // For "Jxxxxxxx.arm*2", Name is "2" (after the last '.' or '*'), SubSpriteName
                    // is "arm" (between the first '.' and the first '*'), and Rid is "Jxxxxxxx".
                    var i = this.FullName.LastIndexOfAny(new[] { '.', '*' });
                    return i < 0 ? this.FullName : this.FullName.Substring(i + 1);
                }
            }
            public string SubSpriteName
            {
                get
                {
                    var i = this.FullName.IndexOf('.');
                    if (i < 0) return null;
                    var j = this.FullName.IndexOf("*");
                    if (j > 0)
                    {
                        return this.FullName.Substring(i + 1, j - i - 1);
                    }
                    return this.FullName.Substring(i + 1);
                }
            }
            public string Rid
            {
                get
                {
                    // A name of exactly 8 characters is the id itself. Longer names need '.' or
                    // '*' at index 8, and anything else throws.
                    if (this.FullName.Length == 8) return this.FullName;
                    if (this.FullName.Length < 9 ||
                        (this.FullName[8] != '*' && this.FullName[8] != '.')) throw new SgfException("无法解释Sgf文本！");
                    return this.FullName.Substring(0, 8);
                }
            }
            public bool IsDispose { get; private set; }
            public string SgfVal { get; private set; }

            public Sprite(string sgfVal)
            {
                this.SgfVal = sgfVal;
                var vs = sgfVal.Split('$');
                this.FullName = vs[0];
                // A bare name or an empty second part gives a sprite with no props and IsDispose
                // false.
                if (vs.Length == 1) return;
                string s = vs[1];
                if (string.IsNullOrEmpty(s)) return;
                if (s == "Dispose")
                {
                    IsDispose = true;
                    return;
                }
                // Blank parts are skipped, and non-blank ones go to the Prop constructor without
                // an IsValid check.
                for (int i = 1; i < vs.Length; i++)
                    if (!Str.IsNullOrWhiteSpace(vs[i])) this.Add(new Prop(vs[i]));
            }
        }
    }
}
