/*
 * XAML markup extensions that supply Font Awesome font family strings, plus FaIcon, which turns a
 * glyph, size, color and style into a FontImageSource. The string extensions return a UWP Assets
 * path with family name, an Android file name ending in '#', and an empty string on other
 * platforms. FaIcon instead goes through FontAwesomeHelpers, which gives the file name on every
 * platform besides UWP.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BridaVo.Helpers;

namespace BridaVo.MarkupExtensions
{
    internal class Fa : IMarkupExtension<string>
    {
        /// <summary>
        /// The untyped interface member forwards to the typed ProvideValue, so the XAML loader and
        /// typed callers get the same result.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.UWP:
                    return "/Assets/fa-regular-400.ttf#Font Awesome 5 Pro";
                case Device.Android:
                    return "fa-regular-400.ttf#";
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Same platform switch as Fa, but for the brands font file.
    /// </summary>
    internal class FaBrands : IMarkupExtension<string>
    {
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.UWP:
                    return "/Assets/fa-brands-400.ttf#Font Awesome 5 Pro";
                case Device.Android:
                    return "fa-brands-400.ttf#";
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// By default it builds a 22-unit white icon in the Light style. Glyph has no default and is
    /// meant to be set in XAML.
    /// </summary>
    internal class FaIcon : IMarkupExtension<ImageSource>
    {
        public int Size { get; set; } = 22;
        public Color Color { get; set; } = Color.White;
        public FaKind Kind { get; set; } = FaKind.Light;


        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        public IconChar Glyph
        {
            get;
            set;
        }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            // The IconChar member is cast to char, so each member's numeric value is used directly
            // as the glyph character.
            var value = ((char)Glyph).ToString();
            var font = FontAwesomeHelpers.GetFontFromKind(Kind);

            // A new FontImageSource is built on every evaluation, with no caching here, unlike
            // ImageCache.
            return new Xamarin.Forms.FontImageSource()
            {
                FontFamily = font,
                Size = Size,
                Color = Color,
                Glyph = value
            };
        }
    }

    /// <summary>
    /// Same platform switch as Fa, but for the light font file.
    /// </summary>
    internal class FaLight : IMarkupExtension<string>
    {
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.UWP:
                    return "/Assets/fa-light-300.ttf#Font Awesome 5 Pro";
                case Device.Android:
                    return "fa-light-300.ttf#";
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Same platform switch as Fa, but for the solid font file.
    /// </summary>
    internal class FaSolid : IMarkupExtension<string>
    {
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.UWP:
                    return "/Assets/fa-solid-900.ttf#Font Awesome 5 Pro";
                case Device.Android:
                    return "fa-solid-900.ttf#";
                default:
                    return string.Empty;
            }
        }
    }
}
