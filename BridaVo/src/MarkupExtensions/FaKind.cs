/*
 * Four style variants that a markup extension can select between.
 */
using Xamarin.Forms.Xaml;

namespace BridaVo.MarkupExtensions
{
    public enum FaKind
    {
        Regular, Light, Solid, Brands
    }
}
