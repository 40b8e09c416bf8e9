/*
 * Turns a boolean into its opposite for bindings, in both directions.
 */
using System;
using Xamarin.Forms;

namespace BridaVo.Converters
{
    public class OppositeBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Negates a boolean; any other value gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool b && !b;
        }

        /// <summary>
        /// The same negation undoes Convert, so a two-way binding writes the original value back; a
        /// non-boolean still gives false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool b && !b;
        }
    }
}
