/*
 * Holds a color parsed from a hex string, along with a radius and a drawing position, and tests
 * whether a touch point falls inside a square around that position.
 */
using SkiaSharp;
using Xamarin.Forms;

namespace BridaVo.Controls
{
    public class ColorPick
    {
        /// <summary>
        /// From hex
        /// </summary>
        /// <param name="hex">#RRGGBB</param>
        public ColorPick(string hex)
        {
            this.Color = Xamarin.Forms.Color.FromHex(hex);
        }
        public Xamarin.Forms.Color Color { get; set; }
        public int Radius { get; set; }
        public SKPoint Position { get; set; }
        public bool IsTouched(SKPoint pt, int padding)
        {
            var radius = Radius + padding;
            // The square is half-open. With Position.X 100, Radius 10 and padding 5, X 115 counts
            // as touched but X 85 does not.
            return (pt.X <= Position.X + radius && pt.X > Position.X - radius
                && pt.Y <= Position.Y + radius && pt.Y > Position.Y - radius);
        }
    }
}
