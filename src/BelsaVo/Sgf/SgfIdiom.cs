/*
 * Reads an IDIOM value made of two '$'-separated texts, one per character. It exposes each text's
 * name, its optional explanation and its optional 8-character tokens starting with R or L, plus a
 * combined answer string. Every property splits Vals again on each access, and nothing is cached.
 */
using System;
using System.Linq;

namespace BelsaVo.Sgf
{
    /// <summary>
    /// 表示IDIOM元素。
    /// </summary>
    public class SgfIdiom:SgfMulti
    {
        /// <summary>
        /// Assumes Vals holds at least two entries, one for each character.
        /// </summary>
        public string Text1 { get { return this.Vals[0]; } }
        public string Text2 { get { return this.Vals[1]; } }
        private string[] List1 { get { return this.Text1.Split('$'); } }
        private string[] List2 { get { return this.Text2.Split('$'); } }

        /// <summary>
        /// 成语第一个字的文本。
        /// </summary>
        public string Name1 { get { return this.List1[0]; } }
        public string Name2 { get { return this.List2[0]; } }

        /// <summary>
        /// 成语第一个字的解释。
        /// </summary>
        public string Expl1 { get { return this.List1.Length > 1 ? this.List1[1] : null; } }
        public string Expl2 { get { return this.List2.Length > 1 ? this.List2[1] : null; } }

        /// <summary>
        /// Only the third '$' segment onward is searched. SingleOrDefault returns null when no
        /// segment matches and throws when two do, as in "name$expl$Rxxxxxxx$Ryyyyyyy".
        /// </summary>
        public string Snd1 { get { return this.List1.Skip(2).SingleOrDefault(s => s.StartsWith("R") && s.Length == 8); } }
        public string Snd2 { get { return this.List2.Skip(2).SingleOrDefault(s => s.StartsWith("R") && s.Length == 8); } }

        public string Pic1 { get { return this.List1.Skip(2).SingleOrDefault(s => s.StartsWith("L")&& s.Length==8); } }
        public string Pic2 { get { return this.List2.Skip(2).SingleOrDefault(s => s.StartsWith("L")&& s.Length==8); } }

        public string 答案文本
        {
            get
            {
                // Passes the name, then the explanation if present, for the first text, then the
                // same pair for the second text, to JoinCR in that order; the Str result is
                // returned as a string.
                var vals1 = this.Vals[0].Split('$');
                var vals2 = this.Vals[1].Split('$');
                Str str = new Str();
                str.JoinCR(vals1[0]);
                if (vals1.Length > 1) str.JoinCR(vals1[1]);
                str.JoinCR(vals2[0]);
                if (vals2.Length > 1) str.JoinCR(vals2[1]);
                return str;
            }
        }
    }
}
