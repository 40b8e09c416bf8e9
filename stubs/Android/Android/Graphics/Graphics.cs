// Stands in for android.graphics Bitmap, BitmapFactory, Canvas, Paint, Typeface, Rect and PorterDuff. No rasteriser exists here: a bitmap has a size only, and text is measured with fixed proportions of a sans-serif font.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public enum Config
        {
            Argb8888,
        }

        public int Width { get; }

        public int Height { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("width and height must be > 0");
            return new Bitmap(width, height);
        }

        /// <summary>
        /// A bitmap of the size a PNG file's header gives, or null for a file that isn't a PNG.
        /// </summary>
        internal static Bitmap FromPng(string path)
        {
            var header = new byte[24];
            using (var stream = File.OpenRead(path))
            {
                if (stream.Read(header, 0, header.Length) != header.Length)
                    return null;
            }
            if (header[0] != 0x89 || header[1] != 'P' || header[2] != 'N' || header[3] != 'G' || header[12] != 'I' || header[13] != 'H')
                return null;
            int width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
            int height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
            return width > 0 && height > 0 ? new Bitmap(width, height) : null;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Decodes an image resource; null when the id names no decodable image.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            var file = res.FindFile(id);
            return file == null ? null : DecodeFile(file);
        }

        internal static Bitmap DecodeFile(string pathName)
        {
            // Only PNG headers are read, so JPEG, WebP or GIF images give null, though Android's
            // BitmapFactory decodes them.
            return File.Exists(pathName) ? Bitmap.FromPng(pathName) : null;
        }
    }

    public class Canvas : Java.Lang.Object
    {
        /// <summary>
        /// The bitmap is ignored and DrawText draws nothing, unlike Android's Canvas, which renders
        /// into the bitmap.
        /// </summary>
        public Canvas(Bitmap bitmap)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        // Proportions of a sans-serif font (Roboto) per unit of text size.
        private const float AscentRatio = -0.928f;
        private const float DescentRatio = 0.244f;
        private const float AdvanceRatio = 0.55f;

        public enum Align
        {
            Left,
        }

        public float TextSize { get; set; } = 12f;
        public Color Color { get; set; }
        public Align TextAlign { get; set; }
        public bool AntiAlias { get; set; }

        public Typeface SetTypeface(Typeface typeface)
        {
            // Returns the typeface without keeping it, so measurement ignores it, unlike Android's
            // Paint.
            return typeface;
        }

        public float MeasureText(string text)
        {
            // Every character gets the same advance, e.g. 10 characters at size 12 give 66, where
            // Android measures each glyph.
            return string.IsNullOrEmpty(text) ? 0f : text.Length * TextSize * AdvanceRatio;
        }

        public float Ascent()
        {
            return TextSize * AscentRatio;
        }

        public float Descent()
        {
            return TextSize * DescentRatio;
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public sealed class Typeface : Java.Lang.Object
    {
        private Typeface(string familyName, TypefaceStyle style)
        {
            FamilyName = familyName;
            Style = style;
        }

        internal static Typeface Create(string familyName, TypefaceStyle style)
        {
            return new Typeface(string.IsNullOrEmpty(familyName) ? "sans-serif" : familyName, style);
        }

        internal string FamilyName { get; }

        internal TypefaceStyle Style { get; }
    }

    public sealed class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    public sealed class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcIn,
        }
    }
}
