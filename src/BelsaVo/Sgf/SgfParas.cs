/*
 * Holds the "<key:value>" parameter blocks that sit outside a game's SGF text, as a dictionary.
 * FromFileText takes blocks starting with "<$" off the front of the parser text, and FromGameText
 * takes blocks off the end; both shorten the parser's text as they go. SgfText writes the entries
 * back out, one block per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Sgf
{
    /// <summary>
    /// Sgf文本中的参数列表
    /// <para>在代表局的最开始的";"之前</para>
    /// </summary>
    public class SgfParas :
        Dictionary<string, string>
    {
        #region Static Methods

        /// <summary>
        /// Parsing stops at the first text that does not start with "&lt;$"; each block ends at the
        /// first '&gt;', so a value cannot contain '&gt;'.
        /// </summary>
        public static SgfParas FromFileText(SgfParser sgf)
        {
            SgfParas paras = new SgfParas();
            while (sgf.Val.StartsWith("<$"))
            {
                int end = sgf.Val.IndexOf('>');
                if (end < 0) throw new SgfException("参数尖括号不匹配！");
                string sgfx = sgf.Val.Left(end + 1); //截断,包含">"
                paras.AddCore(sgfx);
                sgf.Val = sgf.Val.Substring(end + 1).TrimStart();
            }
            return paras;
        }


        /// <summary>
        /// Text that starts with "(" throws here. Blocks are peeled off from the end, last first,
        /// and the list is reversed so they are added in text order.
        /// </summary>
        public static SgfParas FromGameText(SgfParser sgf)
        {
            SgfParas paras = new SgfParas();
            if (sgf.Val.StartsWith("(")) throw Gbl.Exception();
            List<string> holder = new List<string>();
            while (sgf.Val.EndsWith(">"))
            {
                int i = sgf.Val.LastIndexOf("<$");
                if (i < 0) throw new SgfException("参数尖括号不匹配！");
                string sgfx = sgf.Val.Substring(i);
                holder.Add(sgfx);
                sgf.Val = sgf.Val.Left(i).TrimEnd();
            }
            holder.Reverse();
            holder.ForEach(paras.AddCore);
            return paras;
        }

        public static SgfParas FromMaker()
        {
            return new SgfParas();
        }

        #endregion  //Static Methods

        #region Properties

        public string SgfText
        {
            get
            {
                Str sb = new Str();
                if (Count > 0)
                    sb.JoinCR(Keys.JoinCR(k => "<" + k + ":" + this[k] + ">"));
                // Returns null when there are no entries; otherwise the text ends with a line
                // break.
                return sb.Val == null ? null : sb.Val + "\r\n";
            }
        }

        #endregion  //Properties

        #region Constructors

        /// <summary>
        /// Private, so instances come only from the static factories.
        /// </summary>
        private SgfParas() { }

        #endregion  //Constructors

        #region Methods

        /// <summary>
        /// Strips the first and last character and splits at the first ':': "&lt;$0:(;GM[1])&gt;"
        /// gives key "$0" and value "(;GM[1])". A key of "$" throws, and a duplicate key throws
        /// from Dictionary.Add.
        /// </summary>
        void AddCore(string sgf)
        {
            sgf = sgf.Substring(1, sgf.Length - 2); //去尖括号
            int i = sgf.IndexOf(':');
            if (i < 0) throw new SgfException("无法解释参数！");
            string key = sgf.Left(i);
            string val = sgf.Substring(i + 1);
            if (key == "$") throw Gbl.Exception();
            this.Add(key, val);
        }

        /// <summary>
        /// 添加sgf子段，返回自动分配的key
        /// </summary>
        /// <param name="val"></param>
        public string AddSgf(string val)
        {
            // Returns the first free "$n" key: if "$0" and "$1" are already taken, the value is
            // stored under "$2".
            int i = 0;
            for (; ; i++)
            {
                string key = $"${i}";
                if (this.ContainsKey(key))
                    continue;
                this.Add(key, val);
                return key;
            }
        }

        #endregion  //Methods
    }


}
