/*
 * Builds FileImageSource objects from image names, adding a platform folder prefix. One instance
 * per name is kept in a static dictionary for the life of the process, so repeated lookups return
 * the same object.
 */
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace BridaVo.Helpers
{
    internal static class ImageCache
    {
        private static readonly Dictionary<string, FileImageSource> CachedImages = new Dictionary<string, FileImageSource>();

        private static string GetImagePath()
        {
            // The folder prefix depends on the platform, e.g. "logo.png" on UWP becomes
            // "Assets/Talvenor/logo.png".
            switch (Device.RuntimePlatform)
            {
                case Device.UWP:
                    return "Assets/Talvenor";
                case Device.Android:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        public static FileImageSource Get(string imageName)
        {
            // Dictionary.TryGetValue throws on a null key, so callers must filter out null names,
            // as ImageNameToSourceConverter does.
            if (CachedImages.TryGetValue(imageName, out var image))
                return image;

            // On platforms other than UWP the prefix is empty, so "logo.png" becomes "/logo.png".
            var filePath = GetImagePath() + "/" + imageName;
            image = new Xamarin.Forms.FileImageSource
            {
                File = filePath
            };
            CachedImages.Add(imageName, image);
            return image;
        }
    }
}
