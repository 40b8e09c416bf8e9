/*
 * Returns the font family string for a Font Awesome style. On UWP it is an Assets path followed by
 * '#' and the family name. On every other platform it is just the file name followed by '#'.
 */
using BridaVo.MarkupExtensions;
using Xamarin.Forms;

namespace BridaVo.Helpers
{
    public static class FontAwesomeHelpers
    {
        public static string GetFontFromKind(FaKind kind)
        {
            switch (kind)
            {
                case FaKind.Regular:
                    if (Device.RuntimePlatform == Device.UWP)
                        return "/Assets/fa-regular-400.ttf#Font Awesome 5 Pro";
                    else
                        return "fa-regular-400.ttf#";
                case FaKind.Light:
                    if (Device.RuntimePlatform == Device.UWP) 
                        return "/Assets/fa-light-300.ttf#Font Awesome 5 Pro";
                    else
                        return "fa-light-300.ttf#";
                case FaKind.Solid:
                    if (Device.RuntimePlatform == Device.UWP) 
                        return "/Assets/fa-solid-900.ttf#Font Awesome 5 Pro";
                    else
                        return "fa-solid-900.ttf#";
                case FaKind.Brands:
                    if (Device.RuntimePlatform == Device.UWP)
                        return "/Assets/fa-brands-400.ttf#Font Awesome 5 Pro";
                    else
                        return "fa-brands-400.ttf#";
                // An unknown FaKind value gives an empty string, which FaIcon then uses as its
                // FontFamily.
                default:
                    return string.Empty;
            }
        }
    }
}
