/*
 * Gives the starting value for a type: false, 0, an empty string, 0 as a float, or an empty
 * date-time.
 */
using System;
using Talvenor.Value.SimpleTypes;

namespace Talvenor.Value
{
    public class DefaultValueProvider : IDefaultValueProvider
    {
        public ITalvenorValue GetDefaultValue(TalvenorType type)
        {
            switch (type)
            {
                case TalvenorType.Bool:
                    return TalvenorBool.False;

                case TalvenorType.Int:
                    return TalvenorInt.Create(0);

                case TalvenorType.String:
                    return TalvenorString.Empty;

                case TalvenorType.Float:
                    return TalvenorFloat.Create(0f);

                // Date-time alone starts empty rather than holding a value.
                case TalvenorType.DateTime:
                    return TalvenorDateTime.Null;

                // Types without a case here, such as TimeSpan, Color and Location, throw
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
