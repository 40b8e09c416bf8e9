/*
 * Float value compared with an absolute tolerance and printed with the invariant culture.
 */
using System;
using System.Globalization;

namespace Talvenor.Value.SimpleTypes
{
    public class TalvenorFloat : TalvenorValue<float, TalvenorFloat>
    {
        public static TalvenorFloat Create(float value)
        {
            return new TalvenorFloat(value);
        }

        /// <summary>
        /// An empty nullable gives an empty value.
        /// </summary>
        public static TalvenorFloat Create(float? value)
        {
            if (value.HasValue)
            {
                return Create(value.Value);
            }

            return Null;
        }

        public static TalvenorFloat Null => new TalvenorFloat(0.0f, false);

        public override bool IsEqualTo(ITalvenorValue other)
        {
            // No type check comes first, so a non-float argument that has a value makes the cast
            // below throw InvalidCastException.
            if (!HasValue && !other.HasValue)
            {
                return true;
            }

            if (!HasValue || !other.HasValue)
            {
                return false;
            }

            // 1.00001 and 1.00002 differ by 0.00001 and count as equal; 1.0 and 1.0001 do not.
            return Math.Abs(Value - other.As<TalvenorFloat>().Value) < 0.00002;
        }

        public override string ToString()
        {
            if (!HasValue)
            {
                return base.ToString();
            }

            // 1.5 prints as "1.5" even where the culture uses a decimal comma.
            return Value.ToString(CultureInfo.InvariantCulture);
        }
        
        public TalvenorFloat(float value, bool hasValue = true)
            : base(value, hasValue)
        {
        }
    }
}
