/*
 * Extends SetupMove with a move kind and its traditional notation. ToString puts the kind in
 * parentheses before the base text unless it is 正常.
 */
using System;
namespace BelsaVo.Sgf.Xq
{
    public class Move : SetupMove
    {
        #region Property
        public MoveType Type;
        public string 经典读法;
        #endregion

        #region Constructor
        public Move() { }
        public Move(ST st, XY from, XY to) : base(st, from, to) { this.From = from; this.To = to; this.St = st; }
        /// <summary>
        /// This does not chain to the three-argument base constructor, so Prisoner is exactly the
        /// value passed in.
        /// </summary>
        public Move(ST st, XY from, XY to, ST prisoner) { this.From = from; this.To = to; this.St = st; this.Prisoner = prisoner; }
        public string StdString { get { return St.Char + From.ToString() + ":" + To.ToString(); } }
        #endregion

        #region Override
        public override string ToString()
        {
            return (Type == MoveType.正常 ? null : "(" + Type.ToString() + ")") + base.ToString();
        }
        #endregion
    }
}
