/*
 * String value whose equality is ordinal and case-sensitive, and which keeps an empty string
 * distinct from no value.
 */
namespace Talvenor.Value.SimpleTypes
{
    public class TalvenorString : TalvenorValue<string, TalvenorString>
    {
        public static TalvenorString Create(string value)
        {
            return new TalvenorString(value, true);
        }


        /// <summary>
        /// This has a value, the empty text, so it is unequal to Null.
        /// </summary>
        public static TalvenorString Empty => TalvenorString.Create(string.Empty);

        public static TalvenorString Null => new TalvenorString(string.Empty, false);

        /// <summary>
        /// No type check comes first, so a non-string argument that has a value makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public override bool IsEqualTo(ITalvenorValue other)
        {
            if (!HasValue && !other.HasValue)
            {
                return true;
            }

            if (!HasValue || !other.HasValue)
            {
                return false;
            }


            var valueTyped = other.As<TalvenorString>();

            return string.Equals(Value, valueTyped.Value);
        }

        public TalvenorString(string value, bool hasValue = true)
            : base(value, hasValue)
        {
        }

        
        public override string ToString()
        {
            if (!HasValue)
            {
                // An empty value prints as "null".
                return "null";
            }

            return Value ?? "";
        }
    }
}
