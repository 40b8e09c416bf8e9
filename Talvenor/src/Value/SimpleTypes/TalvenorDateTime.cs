/*
 * Date-time value that drops the kind of every input.
 */
using System;

namespace Talvenor.Value.SimpleTypes
{
    public class TalvenorDateTime : TalvenorValue<DateTime, TalvenorDateTime>
    {
        public static TalvenorDateTime Create(DateTime value)
        {
            return new TalvenorDateTime(value);
        }

        /// <summary>
        /// Returns a new empty instance on each access, holding the default date.
        /// </summary>
        public static TalvenorDateTime Null => new TalvenorDateTime(new DateTime(), false);

        /// <summary>
        /// SpecifyKind only relabels: 12:00 UTC is stored as 12:00 Unspecified, with no time-zone
        /// conversion.
        /// </summary>
        public TalvenorDateTime(DateTime value, bool hasValue = true)
            : base(DateTime.SpecifyKind(value, DateTimeKind.Unspecified), hasValue)
        {
        }

    }
}
