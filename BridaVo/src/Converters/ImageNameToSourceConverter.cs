/*
 * Binding converter that turns an image file name into a shared FileImageSource through
 * ImageCache. Converting back throws.
 */
using System;
using Xamarin.Forms;
using BridaVo.Helpers;

namespace BridaVo.Converters
{
    public class ImageNameToSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var imageName = value as string;

            // Non-string values, including null, produce null instead of an image.
            if (imageName == null)
                return null;

            return ImageCache.Get(imageName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
