/*
 * TimeSpan value; the nullable Create turns an empty input into an empty value, and Null is a new
 * empty instance on each access.
 */
using System;

namespace Talvenor.Value.SimpleTypes
{
    public class TalvenorTimeSpan : TalvenorValue<TimeSpan, TalvenorTimeSpan>
    {
        public static TalvenorTimeSpan Create(TimeSpan value)
        {
            return new TalvenorTimeSpan(value, true);
        }

        public static TalvenorTimeSpan Create(TimeSpan? value)
        {
            if (value.HasValue)
            {
                return Create(value.Value);
            }

            return Null;
        }

        /// <summary>
        /// Holds a zero duration as its payload but reports no value.
        /// </summary>
        public static TalvenorTimeSpan Null => new TalvenorTimeSpan(new TimeSpan(), false);

        public TalvenorTimeSpan(TimeSpan value, bool hasValue = true)
            : base(value, hasValue)
        {
        }

    }
}
