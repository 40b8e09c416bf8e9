/*
 * Latitude and longitude pair whose constructors are private, leaving Create and Null as the only
 * ways to build one.
 */
using System;

namespace Talvenor.Value
{
    public class TalvenorLocation : ITalvenorValue, IEquatable<ITalvenorValue>
    {
        private double _latitude;
        private double _longitude;
        private readonly bool _isNull;

        private TalvenorLocation(double latitude, double longitude)
        {
            _latitude = latitude;
            _longitude = longitude;
            _isNull = false;
        }

        private TalvenorLocation()
        {
            _isNull = true;
        }

        public static TalvenorLocation Create(double latitude, double longitude)
        {
            return new TalvenorLocation(latitude, longitude);
        }

        public static TalvenorLocation Null => new TalvenorLocation();

        public double Latitude => _latitude;

        public double Longitude => _longitude;

        public TalvenorType Type => TalvenorType.Location;

        public bool HasValue => !_isNull;

        public bool Equals(ITalvenorValue other)
        {
            // Two empty values are equal, and an empty against a set value is not, whatever the
            // other value's type.
            if (!HasValue && !other.HasValue)
            {
                return true;
            }

            if (!HasValue || !other.HasValue)
            {
                return false;
            }

            var otherLocation = other as TalvenorLocation;

            // A set value of another class is treated as unequal rather than cast.
            if (otherLocation == null)
            {
                return false;
            }

            // Resolves to the static object.Equals, which boxes each double and uses
            // double.Equals, so NaN matches NaN and 0.0 matches -0.0.
            return Equals(_latitude, otherLocation._latitude) && Equals(_longitude, otherLocation._longitude);
        }

        public bool IsEqualTo(ITalvenorValue value)
        {
            return Equals(value);
        }
    }
}
