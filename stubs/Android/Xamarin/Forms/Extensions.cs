// Stands in for ColorExtensions.ToAndroid and FontExtensions.ToTypeFace of Xamarin.Forms.Platform.Android.
using System;
using Android.Graphics;
using AColor = Android.Graphics.Color;

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Components outside 0..1 (Color.Default's -1) are clamped.
        /// </summary>
        public static AColor ToAndroid(this Color self)
        {
            return new AColor(ToByte(self.R), ToByte(self.G), ToByte(self.B), ToByte(self.A));
        }

        private static byte ToByte(double component)
        {
            return (byte)Math.Round(byte.MaxValue * Math.Max(0, Math.Min(1, component)));
        }
    }

    public static class FontExtensions
    {
        /// <summary>
        /// The typeface of a font family ("file.ttf#Family" names the family after '#'), in
        /// the bold/italic style the attributes ask for.
        /// </summary>
        public static Typeface ToTypeFace(this string fontfamily, FontAttributes attr = FontAttributes.None)
        {
            var style = TypefaceStyle.Normal;
            if (attr.HasFlag(FontAttributes.Bold) && attr.HasFlag(FontAttributes.Italic))
                style = TypefaceStyle.BoldItalic;
            else if (attr.HasFlag(FontAttributes.Bold))
                style = TypefaceStyle.Bold;
            else if (attr.HasFlag(FontAttributes.Italic))
                style = TypefaceStyle.Italic;

            var family = fontfamily;
            var hash = family?.IndexOf('#') ?? -1;
            if (hash >= 0)
                family = family.Substring(hash + 1);
            return Typeface.Create(family, style);
        }
    }
}
