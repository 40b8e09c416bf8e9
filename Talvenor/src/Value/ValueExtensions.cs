/*
 * Conversion helpers on ITalvenorValue. The typed getters accept only their exact value class and
 * throw a plain Exception for any other; reading an empty value throws from its Value getter.
 * AsNumeric and AsDecimal turn int, float and bool into numbers, with true as 1 and false as 0.
 * They reject empty values and other types with InvalidOperationException. RangeNode relies on
 * AsDecimal for its bounds.
 */
using System;
using Talvenor.Value.SimpleTypes;

namespace Talvenor.Value
{
    public static class ValueExtensions
    {
        public static T As<T>(this ITalvenorValue value) where T : ITalvenorValue
        {
            // A plain cast: a mismatched class throws InvalidCastException, and null passes
            // through for reference types.
            return (T) value;
        }

        public static double AsDouble(this ITalvenorValue value)
        {
            // Goes through Convert.ChangeType, so an int 7 becomes 7.0.
            return AsNumeric<double>(value);
        }

        public static bool AsBool(this ITalvenorValue value)
        {
            if (value is TalvenorBool val)
            {
                return val.Value;
            }

            throw new Exception("Value is not boolean");
        }

        public static string AsString(this ITalvenorValue value)
        {
            if (value is TalvenorString val)
            {
                return val.Value;
            }

            throw new Exception("Value is not string");
        }

        public static int AsInt(this ITalvenorValue value)
        {
            if (value is TalvenorInt val)
            {
                return val.Value;
            }

            throw new Exception("Value is not int");
        }

        public static TimeSpan AsTimeSpan(this ITalvenorValue value)
        {
            if (value is TalvenorTimeSpan val)
            {
                return val.Value;
            }

            throw new Exception("Value is not TimeSpan");
        }

        public static TalvenorColor AsColor(this ITalvenorValue value)
        {
            if (value is TalvenorColor val)
            {
                return val;
            }

            throw new Exception("Value is not color");
        }

        public static TNumeric AsNumeric<TNumeric>(this ITalvenorValue value) where TNumeric : struct
        {
            if (!value.HasValue)
            {
                throw new InvalidOperationException("Attempted to get numeric value from null value");
            }

            if (value.Type == TalvenorType.Int)
            {
                var valueAsType = value.As<TalvenorInt>().Value;
                // TNumeric must be a type Convert supports, such as int, long, float, double or
                // decimal; other structs throw InvalidCastException.
                return (TNumeric) Convert.ChangeType(valueAsType, typeof(TNumeric));
            }

            if (value.Type == TalvenorType.Float)
            {
                var valueAsType = value.As<TalvenorFloat>().Value;
                // Narrowing rounds to nearest even, so a float 2.5 requested as int gives 2 and
                // 3.5 gives 4; values outside the target's range throw OverflowException.
                return (TNumeric) Convert.ChangeType(valueAsType, typeof(TNumeric));
            }

            if (value.Type == TalvenorType.Bool)
            {
                var valueAsType = value.As<TalvenorBool>().Value;
                // A bool is first mapped to 1 or 0 and then converted.
                return (TNumeric) Convert.ChangeType(valueAsType ? 1 : 0, typeof(TNumeric));
            }
            
            throw new InvalidOperationException($"Cannot convert {value.Type} to numeric value");
        }

        public static Decimal AsDecimal(this ITalvenorValue value)
        {
            if (!value.HasValue)
            {
                throw new InvalidOperationException("Attempted to get decimal value from null value");
            }

            if (value.Type == TalvenorType.Int)
            {
                // Every int converts to decimal exactly.
                return value.As<TalvenorInt>().Value;
            }

            if (value.Type == TalvenorType.Float)
            {
                var valueAsType = value.As<TalvenorFloat>().Value;
                // The cast keeps at most seven significant digits, so 0.1f becomes 0.1; NaN,
                // infinity or magnitudes beyond the decimal range throw OverflowException.
                return (decimal) valueAsType;
            }

            if (value.Type == TalvenorType.Bool)
            {
                var booleanValue = value.As<TalvenorBool>();
                if (booleanValue.Value)
                {
                    // A bool node's bounds are therefore compared as 0 and 1.
                    return 1.0M;
                }
                else
                {
                    return 0.0M;
                }
            }

            throw new InvalidOperationException($"Cannot convert {value.Type} to numeric value");
        }
    }
}
