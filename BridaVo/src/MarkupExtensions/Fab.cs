/*
 * Markup extension that returns the Fabric MDL2 font family string. On UWP this is an Assets path,
 * on Android the file name with the family name, and on any other platform an empty string.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.MarkupExtensions
{
    internal class Fab : IMarkupExtension<string>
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
                    return "/Assets/FabMDL2.ttf#Fabric MDL2 Assets";
                case Device.Android:
                    return "FabMDL2.ttf#Fabric MDL2 Assets";
                default:
                    return string.Empty;
            }
        }
    }
}
