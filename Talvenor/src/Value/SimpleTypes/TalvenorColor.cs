/*
 * RGBA colour value built directly on ITalvenorValue, with four byte channels; the parameterless
 * constructor gives an empty colour. Equality needs a non-null argument of Color type. Two empties
 * are equal, an empty against a set colour is unequal, and otherwise all four channels must match.
 */
using System;

namespace Talvenor.Value.SimpleTypes
{
    public class TalvenorColor : ITalvenorValue
    {
        private bool _hasValue;

        public TalvenorColor(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;

            _hasValue = true;
        }

        /// <summary>
        /// The channels stay 0 but HasValue is false.
        /// </summary>
        public TalvenorColor()
        {
            _hasValue = false;
        }

        /// <summary>
        /// Returns a new empty instance on each access.
        /// </summary>
        public static TalvenorColor Null => new TalvenorColor();

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public TalvenorType Type => TalvenorType.Color;

        public bool HasValue => _hasValue;

        public bool Equals(ITalvenorValue other)
        {
            return IsEqualTo(other);
        }


        public bool IsEqualTo(ITalvenorValue value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }


            if (value.Type != this.Type)
            {
                return false;
            }


            if (!HasValue && !value.HasValue)
            {
                return true;
            }

            if (!HasValue || !value.HasValue)
            {
                return false;
            }

            // Reached only with Color-typed values that both have a value.
            var colorValue = value.As<TalvenorColor>();
            return R == colorValue.R && G == colorValue.G && B == colorValue.B && A == colorValue.A;
        }
    }
}
