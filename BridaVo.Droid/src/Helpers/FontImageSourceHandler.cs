/*
 * Turns a font glyph image source into a bitmap just large enough for its text. It builds a Paint
 * sized in scaled pixels from the source size, and paints white when the colour is Default. It
 * takes a typeface from a process-wide cache keyed by font family, measures the glyph to size the
 * bitmap, and draws it on the baseline. All work runs synchronously, so the returned task is
 * already complete, and any other image source type yields a null bitmap.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using BridaVo.Droid.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace BridaVo.Droid.Helpers
{
    public sealed class FontImageSourceHandler : IImageSourceHandler
    {
        /// <summary>
        /// Static and concurrent, so each family name's typeface is created once and then shared by
        /// calls from any thread.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Typeface> TypefaceCache = new ConcurrentDictionary<string, Typeface>();

        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            Bitmap returnValue = null;
            if (imagesource is FontImageSource glyphsource)
            {
                var paint = new Paint()
                {
                    TextSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, (float)glyphsource.Size, context.Resources.DisplayMetrics),
                    Color = (glyphsource.Color == Color.Default ? Color.White : glyphsource.Color).ToAndroid(),
                    TextAlign = Paint.Align.Left,
                    AntiAlias = true,
                };
                // No font family is cached under the empty name, which gives the default typeface.
                var typeface = TypefaceCache.GetOrAdd(glyphsource.FontFamily ?? string.Empty, fontFamily => fontFamily.ToTypeFace(FontAttributes.None));                
                paint.SetTypeface(typeface);
                // For example 23.4 px wide rounds to 23. An empty glyph measures 0, and CreateBitmap
                // takes no width below 1.
                int width = System.Math.Max(1, (int)(paint.MeasureText(glyphsource.Glyph) + 0.5f)); // round

                // Ascent is negative, so for example an ascent of -18.6 gives a baseline of 19
                // pixels from the top.
                int baseline = (int)((-paint.Ascent()) + 0.5f); // ascent() is negative
                // With that baseline of 19 and a descent of 4.9, 19 + 4.9 + 0.5 truncates to a
                // height of 24.
                int height = (int)(baseline + paint.Descent() + 0.5f);
                returnValue = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
                Canvas canvas = new Canvas(returnValue);
                // With left alignment, x 0 starts the text at the left edge, and drawing on the
                // baseline leaves the ascent room above it.
                canvas.DrawText(glyphsource.Glyph, 0, baseline, paint);
            }

            return Task.FromResult(returnValue);
        }
    }
}
