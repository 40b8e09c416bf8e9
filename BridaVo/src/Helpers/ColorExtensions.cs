/*
 * Converts between Xamarin.Forms colors, whose channels run from 0 to 1, and TalvenorColor, whose
 * channels are bytes, and copies a TalvenorColor with a new alpha.
 */
using Talvenor.Value.SimpleTypes;
using Xamarin.Forms;

namespace BridaVo.Helpers
{
    internal static class ColorExtensions
    {
        public static TalvenorColor ToTalvenorColor(this Color color)
        {
            // The cast truncates instead of rounding, so a channel of 0.5 gives 127.5 and becomes
            // 127.
            return new TalvenorColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }

        public static TalvenorColor WithAlpha(this TalvenorColor color, byte alpha)
        {
            return new TalvenorColor(color.R, color.G, color.B, alpha);
        }

        public static Color ToXfColor(this TalvenorColor color)
        {
            return new Color(color.R/255.0, color.G/255.0, color.B/255.0, color.A/255.0);
        }
    }
}
