using Xamarin.Forms;

namespace BridaVo.Controls
{
    /// <summary>
    /// A thin strip that fades from a soft shadow at its top edge to transparent at the bottom,
    /// drawn above a block to lift it off the content above.
    /// </summary>
    public class TopShadow : BoxView
    {
        public static readonly BindableProperty ShadowColorProperty = BindableProperty.Create(
            nameof(ShadowColor),
            typeof(Color),
            typeof(TopShadow),
            Color.FromRgba(0, 0, 0, 0x30),
            propertyChanged: (bindable, oldValue, newValue) => ((TopShadow)bindable).UpdateBackground());

        public TopShadow()
        {
            Color = Color.Transparent;
            InputTransparent = true;
            UpdateBackground();
        }

        public Color ShadowColor
        {
            get => (Color)GetValue(ShadowColorProperty);
            set => SetValue(ShadowColorProperty, value);
        }

        private void UpdateBackground()
        {
            Background = new LinearGradientBrush(
                new GradientStopCollection
                {
                    new GradientStop(ShadowColor, 0f),
                    new GradientStop(Color.Transparent, 1f)
                },
                new Point(0, 0),
                new Point(0, 1));
        }
    }
}
