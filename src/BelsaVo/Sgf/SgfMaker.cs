/*
 * Writes an SgfGame or Seq as SGF text by walking its node tree and appending to Val. Each node's
 * properties are sorted by a key order chosen from the game's kind, the game root's leading
 * properties are rewritten into a fixed form, and IParaProp values are written through the shared
 * Paras. Line breaks come from width checks at 60, 80 or 100 columns. FromGame appends the
 * parameter text and then wraps the result in parentheses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaVo.Sgf
{
    public class SgfMaker
    {
        private SgfParas Paras;
        public string Val;//负责生成Val，不要直接写入Val，而要通过Add方法实现

        public static implicit operator string(SgfMaker str) { return str.Val; }
        /// <summary>
        /// A string converts to a new maker with default Paras, so maker += text replaces maker
        /// with a fresh object that keeps only the joined Val.
        /// </summary>
        public static implicit operator SgfMaker(string txt) { return new SgfMaker() { Val = txt }; }

        #region GetSgfText

        public static string FromGame(SgfGame game)
        {
            var maker = new SgfMaker();
            maker.AddSeq(game);
            if (!maker.Val.EndsWith("\r\n")) maker.Val += "\r\n";
            // Paras.SgfText follows the whole node tree, inside the parentheses, after every
            // IParaProp has been written through this same Paras.
            maker.Val += maker.Paras.SgfText;
            return "(" + maker.Val + ")\r\n";
        }
        /// <summary>
        /// FromSeq adds no parentheses, trailing line break or parameter text; a given paras is
        /// used in place of a new one from SgfParas.FromMaker.
        /// </summary>
        public static string FromSeq(Seq seq, SgfParas paras = null) { var maker = new SgfMaker(paras); maker.AddSeq(seq); return maker.Val; }

        private string GetNodeText(SgfNode node)
        {
            var props = GetOrderedProps(node);
            if (node.IsGameRoot)
            {
                string text = 最小化Root属性(ref props);
                return text + "\r\n" + GetPropertyText(ref props);
            }
            return ";" + GetPropertyText(ref props);
        }

        private List<SgfProp> GetOrderedProps(SgfNode node)
        {
            var game = node.Game;
            // The checks run in this order, so the first matching kind picks the comparer and a
            // game matching none throws; OrderBy is stable, so properties of equal rank keep their
            // node order.
            if (game.Is题目 || game.Is局面) return node.OrderBy(KeyComparer.题目).ToList();
            if (game.Is课件 || game.Is复盘) return node.OrderBy(KeyComparer.课件).ToList();
            if (game.Is棋谱) return node.OrderBy(KeyComparer.棋谱).ToList();
            if (game.Is知识题) return node.OrderBy(KeyComparer.知识).ToList();
            if (game.Is故事内容) return node.OrderBy(KeyComparer.故事).ToList();
            throw Gbl.Exception();
        }

        #endregion
        #region 获取节点属性文本

        public bool IsNullOrEmpty { get { return string.IsNullOrEmpty(Val); } }

        private SgfMaker(SgfParas paras = null) { this.Paras = paras ?? SgfParas.FromMaker(); }

        private void AddSeq(Seq seq)
        {
            AddNode(seq.Root);
            AddChildren(seq.Root);
        }

        private void AddNode(SgfNode node)
        {
            var nodeText = GetNodeText(node);
            AddNodeTxt(nodeText);
        }
        private void AddChildren(SgfNode parent)
        {
            // A single child continues the line with no parentheses, recursing one level per node.
            // Two or more children each become a parenthesised variation, built in a separate
            // maker that shares Paras.
            if (parent.Nexts.Count == 0) return;
            if (parent.Nexts.Count == 1)
            {
                AddNodeTxt(GetNodeText(parent.Next));
                AddChildren(parent.Next);
            }
            else
            {
                foreach (SgfNode next in parent.Nexts)
                {
                    SgfMaker maker = new SgfMaker(Paras) { Val = "(" + GetNodeText(next) };
                    maker.AddChildren(next);
                    maker.Val += ")";
                    AddNodeTxt(maker);
                }
            }
        }

        private void AddNodeTxt(string txt)
        {
            if (ShouldAddCR_Node(txt)) Val += "\r\n";
            if (txt != null) Val += txt;
        }

        private bool ShouldAddCR_Node(string s2)
        {
            if (Val == null || s2 == null) return false;
            int max = 60;
            int lastLineWidth = StrEx.GetWidth(StrEx.RightIndex(Val, '\n'));
            int lastSemicolon = Val.LastIndexOf(';');
            // The last ';' may lie on an earlier line, so the node width is capped at the last
            // line's width.
            int lastNodeWidth = lastSemicolon < 0 ? lastLineWidth : StrEx.GetWidth(Val.Substring(lastSemicolon));
            if (lastNodeWidth > lastLineWidth) lastNodeWidth = lastLineWidth;
            int firstLineWidth = StrEx.GetWidth(StrEx.LeftIndex(s2, '\n'));
            int diff = Math.Abs(firstLineWidth - lastNodeWidth) * 4 / 3;
            return lastLineWidth + firstLineWidth + diff > max;
        }

        private bool ShouldAddCR_Prop(string s2, int max)
        {
            if (Val == null || s2 == null) return false;
            int lastLineWidth = StrEx.GetWidth(StrEx.RightIndex(Val, '\n'));
            int firstLineWidth = StrEx.GetWidth(StrEx.LeftIndex(s2, '\n'));
            return lastLineWidth + firstLineWidth > max;
        }

        private string GetPropertyText(ref List<SgfProp> props)
        {
            var maker = new SgfMaker();
            foreach (var prop in props)
            {
                string propText = GetSgfTextForProp(prop, ref props);//处理最小化属性
                // The last property may reach 100 columns; the others break past 80.
                int max = props.IndexOf(prop) == props.Count - 1 ? 100 : 80;
                if (maker.ShouldAddCR_Prop(propText, max)) maker.Val += "\r\n";
                maker += propText;
            }
            return maker;
        }

        private string GetSgfTextForProp(SgfProp prop, ref List<SgfProp> props)
        {
            var p = prop as IParaProp;
            if (p == null) return prop.SgfText;

            return p.GetSgfText(Paras);
        }

        #endregion

        public override string ToString() { return Val; }

        private class KeyComparer : IComparer<SgfProp>
        {
            public static KeyComparer 故事 = new KeyComparer.KeyComparer故事();
            public static KeyComparer 题目 = new KeyComparer.KeyComparer题目();
            public static KeyComparer 课件 = new KeyComparer.KeyComparer课件();
            public static KeyComparer 棋谱 = new KeyComparer.KeyComparer棋谱();
            public static KeyComparer 知识 = new KeyComparer.KeyComparer知识();
            private List<string> Keys;
            /// <summary>
            /// Rank order is vital root keys, the kind's own root keys, node keys, then mark keys;
            /// Union keeps only each key's first position.
            /// </summary>
            protected KeyComparer(string[] keys) { this.Keys = SgfEx.RootKeys_Vital.Union(keys).Union(SgfEx.NodeKeys).Union(SgfEx.MarkKeys).ToList(); }
            int IComparer<SgfProp>.Compare(SgfProp p1, SgfProp p2)
            {
                string x = p1.Key;
                string y = p2.Key;
                // Listed keys sort by rank and come before unlisted ones, which sort among
                // themselves by string.CompareTo; with Keys [GM, SZ, B], SZ < B < XY.
                int dex_x = Keys.IndexOf(x);
                int dex_y = Keys.IndexOf(y);
                if (dex_x >= 0 && dex_y >= 0) return dex_x.CompareTo(dex_y);
                if (dex_x >= 0) return -1;
                if (dex_y >= 0) return 1;
                return x.CompareTo(y);
            }
            private class KeyComparer故事 : KeyComparer { public KeyComparer故事() : base(SgfEx.RootKeys_General.Union(SgfEx.RootKeys_Story).ToArray()) { } }
            private class KeyComparer题目 : KeyComparer { public KeyComparer题目() : base(SgfEx.RootKeys_General.Union(SgfEx.RootKeys题目).ToArray()) { } }
            private class KeyComparer课件 : KeyComparer { public KeyComparer课件() : base(SgfEx.RootKeys_General.Union(SgfEx.RootKeys课件).ToArray()) { } }
            private class KeyComparer棋谱 : KeyComparer { public KeyComparer棋谱() : base(SgfEx.RootKeys_General.Union(SgfEx.RootKeys棋谱).ToArray()) { } }
            private class KeyComparer知识 : KeyComparer { public KeyComparer知识() : base(SgfEx.RootKeys_General.Union(SgfEx.RootKeys_知识题).ToArray()) { } }
        }

        /// <summary>
        /// Removes GM, FF, AP, CA, SZ and TYPE from props so GetPropertyText does not write them
        /// again. GM must occur exactly once or Single throws, and the others throw if repeated. FF
        /// is dropped, AP and CA get fixed values, and SZ and TYPE keep their own. E.g.,
        /// GM[1]FF[4]CA[gb2312]SZ[19] gives ;GM[1]CA[utf-8]SZ[19].
        /// </summary>
        private string 最小化Root属性(ref List<SgfProp> props)
        {
            string text = null;
            SgfProp prop = props.Single(p => p.Key == "GM");
            text += prop.SgfText;
            props.Remove(prop);
            SgfProp ff = props.SingleOrDefault(p => p.Key == "FF");
            if (ff != null) props.Remove(ff);
            SgfProp ap = props.SingleOrDefault(p => p.Key == "AP");
            if (ap != null)
            {
                text += "AP[BelsaVo:V6]";
                props.Remove(ap);
            }
            SgfProp ca = props.SingleOrDefault(p => p.Key == "CA");
            if (ca != null)
            {
                text += "CA[utf-8]"; props.Remove(ca);
            }
            SgfProp sz = props.SingleOrDefault(p => p.Key == "SZ");
            if (sz != null)
            {
                text += sz.SgfText;
                props.Remove(sz);
            }
            SgfProp type = props.SingleOrDefault(p => p.Key == "TYPE");
            if (type != null)
            {
                text += type.SgfText;
                props.Remove(type);
            }

            return ";" + text;
        }
    }
}
