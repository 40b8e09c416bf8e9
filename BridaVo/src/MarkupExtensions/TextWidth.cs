using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace BridaVo.MarkupExtensions
{
    /// <summary>
    /// The standard and UWP Label behave differently when aligning text.
    /// https://github.com/xamarin/Xamarin.Forms/issues/10441#issuecomment-911987013
    /// So by default spaces will be added to be aligned correctly on mobile.
    /// </summary>
    public class TextWidth : IMarkupExtension<string>
    {
        public string Content { get; set; }
        public int Size { get; set; }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            // A null Content stays null, and UWP gets the text unpadded.
            if (Content == null) return null;
            if (Device.RuntimePlatform == Device.UWP) return Content;
            // Centres the text in Size characters, putting the odd space on the right. For example
            // Size 10 and "abc" give pad 7, 3 spaces left and 4 right. Text at least Size long is
            // returned unchanged.
            var pad = Math.Max(0, Size - Content.Length);
            if (pad % 2 == 0)
            {
                var padLeft = pad / 2;
                var padRight = pad / 2;

                return new String(' ', padLeft) + Content + new String(' ', padRight);
            }
            else
            {
                var padLeft = pad / 2;
                var padRight = pad / 2 + 1;

                return new String(' ', padLeft) + Content + new String(' ', padRight);
            }
        }
    }
}
