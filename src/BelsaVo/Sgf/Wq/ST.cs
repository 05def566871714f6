/*
 * Holds a board point's state as one int: 1 is black, 2 is white, 0 is empty and -1 is the board
 * edge. Equality, hashing and the implicit conversions use only Val, so an ST made from an int, a
 * ColorType or a static field is equal to another whenever the ints match. Char and FromChar give
 * a one-letter text form for empty and stone points, and Opp, Brush and Pen serve play and
 * drawing.
 */
using System;
using System.Drawing;

namespace BelsaVo.Sgf.Wq
{
    public struct ST
    {
        public readonly int Val;//-1表示边；0表示空

        public static bool operator ==(ST r1, ST r2)
        {
            return r1.Val == r2.Val;
        }

        public static bool operator !=(ST r1, ST r2)
        {
            return r1.Val != r2.Val;
        }

        public override bool Equals(object obj)
        {
            // The type test comes first, so null or a value of another type returns false before
            // the unboxing cast.
            return (obj is ST) && (ST)obj == this;
        }

        public override int GetHashCode()
        {
            // Val itself is the hash, which matches == comparing only Val.
            return Val;
        }

        public static implicit operator ColorType(ST st)
        {
            return (ColorType)st.Val;
        }

        public static implicit operator ST(ColorType bw)
        {
            return new ST((int)bw);
        }

        public static implicit operator ST(int bw)
        {
            // Any int is accepted without a range check, so the other members only give meaningful
            // answers for -1 to 2.
            return new ST(bw);
        }

        public char Char
        {
            get
            {
                if (IsEmpty)
                {
                    return 'E';
                }
                else if (IsBlack)
                {
                    return 'B';
                }
                else if (IsWhite)
                {
                    return 'W';
                }
                else
                {
                    // The edge value -1 reaches here because it has no letter.
                    throw Gbl.Exception();
                }
            }
        }

        public static ST FromChar(char c)
        {
            // Reverses Char. Any other character, including lowercase letters, throws.
            if (c == 'E') return No;
            if (c == 'B') return Black;
            if (c == 'W') return White;
            throw Gbl.Exception();
        }

        public bool IsBlack
        {
            get
            {
                return Val == 1;
            }
        }

        public bool IsWhite
        {
            get
            {
                return Val == 2;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return Val == 0;
            }
        }

        public bool IsStone
        {
            get
            {
                // Black and white are the only positive values, so empty and edge both give false.
                return Val > 0;
            }
        }

        public ST Opp
        {
            get
            {
                if (IsBlack)
                {
                    return White;
                }
                else if (IsWhite)
                {
                    return Black;
                }
                else
                {
                    // Only stones have an opposite, so empty and edge throw here.
                    throw Gbl.Exception();
                }
            }
        }

        public Brush Brush
        {
            get
            {
                // Anything not black, including empty and edge, gets the white brush.
                return IsBlack ? Brushes.Black : Brushes.White;
            }
        }

        public Pen Pen
        {
            get
            {
                return IsBlack ? Pens.Black : Pens.White;
            }
        }

        public ST(int val)
        {
            Val = val;
        }

        public override string ToString()
        {
            return IsStone ? (Val == 1 ? "黑" : "白") : (Val == 0 ? "空" : "边");
        }

        /// <summary>
        /// The Chinese-named fields below hold the same values as their English counterparts.
        /// </summary>
        public static ST No = new ST(0);
        public static ST 空 = No;
        public static ST Black = new ST(1);
        public static ST 黑 = Black;
        public static ST White = new ST(2);
        public static ST 白 = White;
        public static ST Wall = new ST(-1);
        public static ST 边 = Wall;
    }
}
