/*
 * An empty value that carries only a type. It equals any empty value of that type regardless of
 * class, and RangeNode uses it as the step when none is given.
 */
using System;

namespace Talvenor.Value
{
    public class NullValue : ITalvenorValue
    {
        public NullValue(TalvenorType type)
        {
            Type = type;
        }

        public static NullValue Create(TalvenorType type)
        {
            return new NullValue(type);
        }

        public bool Equals(ITalvenorValue other)
        {
            return IsEqualTo(other);
        }

        public TalvenorType Type { get; }

        public bool HasValue => false;

        public bool IsEqualTo(ITalvenorValue value)
        {
            // A different type is unequal even when both values are empty.
            if (value.Type != this.Type)
            {
                return false;
            }

            return !value.HasValue;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ITalvenorValue item))
            {
                return false;
            }

            return this.IsEqualTo(item);
        }

        protected bool Equals(NullValue other)
        {
            return Type == other.Type;
        }

        public override int GetHashCode()
        {
            // The hash is the type's numeric value, so all NullValues of one type hash alike.
            return (int) Type;
        }
    }
}
