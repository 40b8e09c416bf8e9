// Stands in for android.util DisplayMetrics and TypedValue; the stand-in device is a 1080x1920 phone at density 3 (480 dpi).
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        internal static readonly DisplayMetrics Device = new DisplayMetrics
        {
            WidthPixels = 1080,
            HeightPixels = 1920,
            Density = 3f,
            ScaledDensity = 3f,
        };

        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
    }

    public enum ComplexUnitType
    {
        Sp = 2,
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                // Units other than Sp come back unscaled here; Android also converts dip, pt, in
                // and mm.
                default: return value;
            }
        }
    }
}
