/*
 * Shows a fixed palette as a grid of round buttons laid out in an AbsoluteLayout, with one
 * ColorPick per entry holding the swatch's centre and radius. A button's click and a press or move
 * caught by the touch effect on the layout both write SelectedColor. Each change of SelectedColor
 * runs UpdateSelection, which gives the matching swatch a thick black border and the others a thin
 * grey one.
 */
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;
using BridaVo.Effects;

namespace BridaVo.Controls
{
    /// <summary>
    /// A palette of round colour swatches. Tapping a swatch, or touching within its area, sets
    /// SelectedColor, which binds two-way by default; the swatch equal to SelectedColor is ringed.
    /// </summary>
    public class ColorPicker : ContentView
    {
        private const int Columns = 6;
        private const int SwatchRadius = 18;
        private const int SwatchSpacing = 12;
        private const int TouchPadding = 4;

        private static readonly string[] PaletteHex =
        {
            "#FF0000", "#FF8000", "#FFFF00", "#80FF00", "#00FF00", "#00FF80",
            "#00FFFF", "#0080FF", "#0000FF", "#8000FF", "#FF00FF", "#FF0080",
            "#FFFFFF", "#FFC080", "#FFE0C0", "#C0E0FF", "#80C0FF", "#C0C0C0",
        };

        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create(
            nameof(SelectedColor),
            typeof(Color),
            typeof(ColorPicker),
            Color.Default,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ColorPicker)bindable).UpdateSelection());

        private readonly List<ColorPick> _picks = new List<ColorPick>();
        private readonly Dictionary<ColorPick, Button> _swatches = new Dictionary<ColorPick, Button>();

        public ColorPicker()
        {
            var layout = new AbsoluteLayout { HorizontalOptions = LayoutOptions.Center };
            // The grid pitch: 2 * 18 + 12 = 48 units per column and per row.
            var cell = 2 * SwatchRadius + SwatchSpacing;

            for (int i = 0; i < PaletteHex.Length; i++)
            {
                // For entry 7: column 7 % 6 = 1 and row 7 / 6 = 1, so the centre is 6 + 18 + 48 =
                // 72 on both axes.
                var pick = new ColorPick(PaletteHex[i])
                {
                    Radius = SwatchRadius,
                    Position = new SKPoint(
                        SwatchSpacing / 2 + SwatchRadius + (i % Columns) * cell,
                        SwatchSpacing / 2 + SwatchRadius + (i / Columns) * cell)
                };
                _picks.Add(pick);

                var swatch = new Button
                {
                    AutomationId = PaletteHex[i],
                    BackgroundColor = pick.Color,
                    CornerRadius = SwatchRadius,
                    WidthRequest = 2 * SwatchRadius,
                    HeightRequest = 2 * SwatchRadius,
                    Padding = 0,
                    BorderColor = Color.Gray,
                    BorderWidth = 1
                };
                swatch.Clicked += (sender, args) => SelectedColor = pick.Color;
                _swatches.Add(pick, swatch);

                // The button's box is centred on the pick's position; for entry 7 that is (54, 54,
                // 36, 36).
                AbsoluteLayout.SetLayoutBounds(swatch, new Rectangle(
                    pick.Position.X - SwatchRadius, pick.Position.Y - SwatchRadius, 2 * SwatchRadius, 2 * SwatchRadius));
                layout.Children.Add(swatch);
            }

            // Rounds the row count up, so a partly filled last row still gets space; with 18
            // entries that is (18 + 5) / 6 = 3 rows, giving a 288 by 144 layout.
            var rows = (PaletteHex.Length + Columns - 1) / Columns;
            layout.WidthRequest = Columns * cell;
            layout.HeightRequest = rows * cell;

            // Touches between swatches reach the layout; they pick the swatch they fall on.
            var touchEffect = new TouchEffect { Capture = true };
            touchEffect.TouchAction += OnTouchAction;
            layout.Effects.Add(touchEffect);

            Content = layout;
            // The change callback runs only when the value changes, so the borders for the
            // starting value are set here; _swatches is already filled at this point.
            UpdateSelection();
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        private void OnTouchAction(object sender, TouchActionEventArgs args)
        {
            // Releases and other touch types are ignored, while moves are handled, so dragging
            // across the palette keeps changing the selection.
            if (args.Type != TouchActionType.Pressed && args.Type != TouchActionType.Moved)
            {
                return;
            }

            var point = new SKPoint((float)args.Location.X, (float)args.Location.Y);
            // If more than one pick accepts the point, the earliest in palette order wins; a point
            // on none of them leaves the selection as it is.
            var pick = _picks.FirstOrDefault(p => p.IsTouched(point, TouchPadding));
            if (pick != null)
            {
                SelectedColor = pick.Color;
            }
        }

        private void UpdateSelection()
        {
            var selected = SelectedColor;
            foreach (var pair in _swatches)
            {
                // The swatch colours and the selected colour are compared by their 0 to 255
                // channels, so a selected colour that differs only in alpha still rings its
                // swatch.
                bool isSelected = SameRgb(pair.Key.Color, selected);
                pair.Value.BorderColor = isSelected ? Color.Black : Color.Gray;
                pair.Value.BorderWidth = isSelected ? 3 : 1;
            }
        }

        /// <summary>
        /// Compares the channels as bytes, so a colour that went through a byte round trip still
        /// matches its swatch; alpha is ignored.
        /// </summary>
        private static bool SameRgb(Color a, Color b)
        {
            // The cast truncates rather than rounds, so a channel of 0.5 becomes 127 on both
            // sides.
            return (int)(a.R * 255) == (int)(b.R * 255)
                   && (int)(a.G * 255) == (int)(b.G * 255)
                   && (int)(a.B * 255) == (int)(b.B * 255);
        }
    }
}
