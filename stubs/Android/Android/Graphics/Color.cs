// Stands in for Android.Graphics.Color of Xamarin.Android: a 32-bit ARGB colour.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        private Color(int argb)
        {
            _argb = argb;
        }

        internal Color(byte r, byte g, byte b, byte a)
        {
            _argb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public static Color Transparent => new Color(0);
        public static Color LightGreen => new Color(unchecked((int)0xFF90EE90));
        public static Color LightBlue => new Color(unchecked((int)0xFFADD8E6));

        /// <summary>
        /// "#RRGGBB" or "#AARRGGBB"; anything else throws, as on Android.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            // Colour names such as "red" throw here, though Android's parseColor also accepts a
            // set of names.
            if (colorString != null && colorString.StartsWith("#")
                && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                if (colorString.Length == 7)
                    value |= 0xFF000000;
                return new Color(unchecked((int)value));
            }
            throw new ArgumentException("Unknown color");
        }

        public static explicit operator int(Color color)
        {
            return color._argb;
        }

        public override string ToString()
        {
            return "#" + _argb.ToString("X8");
        }
    }
}
