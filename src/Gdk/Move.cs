/*
 * Extends SetupMove with capture and ko data so that a board can undo the move. Prisoners holds
 * the captured points or null, Ko holds the ko point the move created, and OrgKo holds the ko
 * point from before it.
 */
using System;

namespace BelsaVo.Dortatix.Wq
{
    /// <summary>围棋的走法.包括提子和打劫.</summary>
    public class Move : SetupMove
    {
        public XY Ko = XY.Pass;
        public XY OrgKo = XY.Pass;
        public Move() { }
        /// <summary>
        /// Prisoners is cloned too, so the two moves do not share one list.
        /// </summary>
        public Move Clone()
        {
            Move move = (Move)this.MemberwiseClone();
            if (Prisoners != null) move.Prisoners = Prisoners.Clone();
            return move;
        }
        public Group Prisoners;
        public Move(XY xy) { this.Xy = xy; this.St = ST.空; }
        public Move(XY xy, ST st) { this.Xy = xy; this.St = st; }
        public bool HasPrisoner => Prisoners != null;
        public bool HasKo => !Ko.IsPass;
        public static Move Parse(string text)
        {
            // Text from the first '(' after position 0 onward is dropped. The first character
            // picks black (黑 or B), white (白 or W) or empty, and the rest is handed to XY.Parse.
            int n = text.IndexOf('(');
            if (n > 0) text = text.Substring(0, n);
            string sSt = text.Substring(0, 1);
            ST st = sSt == "黑" || sSt == "B" ? ST.黑 : (sSt == "白" || sSt == "W" ? ST.白 : ST.空);
            XY xy = XY.Parse(text.Substring(1));
            return new Move(xy, st);
        }
        public string 附加信息
        {
            get
            {
                if (HasPrisoner)
                {
                    if (!HasKo) return "(提子:" + Prisoners?.Join(null, ",") + ")";
                    return string.Format("(提子:{0},劫{1})", Prisoners?.Join(null, ","), Ko);
                }
                return HasKo ? string.Format("(劫{0})", Ko) : null;
            }
        }
        public override string ToString()
        {
            string v = base.ToString();
            if (HasPrisoner) v += "(提子:" + Prisoners.Join(null, ",") + ")";
            return v;
        }
    }
}
