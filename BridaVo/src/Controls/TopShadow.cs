using Xamarin.Forms;

namespace BridaVo.Controls
{
    /// <summary>
    /// A thin strip that fades from a soft shadow at its top edge to transparent at the bottom,
    /// drawn above a block to lift it off the content above.
    /// </summary>
    public class TopShadow : BoxView
    {
        public TopShadow()
        {
            Color = Color.Transparent;
            InputTransparent = true;
            Background = new LinearGradientBrush(
                new GradientStopCollection
                {
                    new GradientStop(Color.FromRgba(0, 0, 0, 0x30), 0f),
                    new GradientStop(Color.Transparent, 1f)
                },
                new Point(0, 0),
                new Point(0, 1));
        }
    }
}
