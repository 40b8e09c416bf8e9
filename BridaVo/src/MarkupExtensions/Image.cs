/*
 * Markup extension that lets XAML give an image name as element content and resolves it through
 * ImageCache to a shared FileImageSource.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BridaVo.Helpers;

namespace BridaVo.MarkupExtensions
{
    [ContentProperty(nameof(ImageName))]
    public class Image : IMarkupExtension<FileImageSource>
    {
        public string ImageName { get; set; }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        public FileImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            // A blank or whitespace name fails with an exception when the XAML is loaded, instead
            // of producing an empty image.
            if (string.IsNullOrWhiteSpace(ImageName))
                throw new Exception("Image name cannot be null or empty");

            return ImageCache.Get(ImageName);
        }
    }
}
