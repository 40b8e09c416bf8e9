/*
 * Formats a bound TimeSpan as a short string through the ToCanonicString helper, and shows a dash
 * for null or non-TimeSpan values.
 */
using System;
using BridaVo.Helpers;
using Xamarin.Forms;

namespace BridaVo.Converters
{
    public class TimeSpanToShortStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is TimeSpan ts))
                return "-";

            // The same argument 5 is used by ElapsedLogger and UserNavigationExecutor when they
            // log elapsed times.
            return ts.ToCanonicString(5);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
