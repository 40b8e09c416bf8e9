/*
 * Int value with a culture-independent text form.
 */
using System.Globalization;

namespace Talvenor.Value.SimpleTypes
{
    public class TalvenorInt : TalvenorValue<int, TalvenorInt>
    {
        public static TalvenorInt Create(int value)
        {
            return new TalvenorInt(value);
        }

        public static TalvenorInt Null => new TalvenorInt(0, false);

        public override string ToString()
        {
            if (!HasValue)
            {
                // Empty values print "[null]", unlike the base class's "null".
                return "[null]";
            }

            // Uses the invariant culture, so -1234 prints as "-1234" whatever the current culture.
            return Value.ToString(CultureInfo.InvariantCulture);
        }
        
        public TalvenorInt(int value, bool hasValue = true) : base(value, hasValue)
        {
        }
    }
}
