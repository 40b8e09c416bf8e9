// Stands in for android.content.res.Resources and ColorStateList: resource ids resolved through the app's generated Resource class to the files shipped under Resources/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    public sealed class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        private readonly object _sync = new object();
        private Dictionary<int, (string Type, string Name)> _ids;

        private Resources()
        {
        }

        public DisplayMetrics DisplayMetrics => DisplayMetrics.Device;

        /// <summary>
        /// The type ("drawable", "layout", ...) and entry name of an id from the application's
        /// Resource class, or null for an id it doesn't hold.
        /// </summary>
        internal (string Type, string Name)? Find(int id)
        {
            lock (_sync)
            {
                if (_ids == null)
                    _ids = LoadIds();
                return _ids.TryGetValue(id, out var entry) ? entry : ((string, string)?)null;
            }
        }

        /// <summary>
        /// The shipped file of a file-backed resource (drawable, layout, xml), or null.
        /// </summary>
        internal string FindFile(int id)
        {
            var entry = Find(id);
            var root = HostSettings.ResourcesDirectory;
            if (entry == null || !Directory.Exists(root))
                return null;

            // Any qualified folder of the type (drawable-hdpi, drawable-v21) may supply the file,
            // and the first one listed wins, unlike Android, which picks the best match for the
            // device configuration.
            return Directory.EnumerateDirectories(root)
                .Where(d => System.IO.Path.GetFileName(d).Split('-')[0].Equals(entry.Value.Type, StringComparison.OrdinalIgnoreCase))
                .SelectMany(Directory.EnumerateFiles)
                .FirstOrDefault(f => System.IO.Path.GetFileNameWithoutExtension(f).Equals(entry.Value.Name, StringComparison.OrdinalIgnoreCase));
        }

        internal Drawable GetDrawable(int id)
        {
            var file = FindFile(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            var bitmap = BitmapFactory.DecodeFile(file);
            // A file that is not a bitmap, such as an XML shape or vector, gives an empty Drawable
            // here, unlike Android, which inflates it.
            return bitmap != null ? new BitmapDrawable(bitmap) : new Drawable();
        }

        private static Dictionary<int, (string, string)> LoadIds()
        {
            var ids = new Dictionary<int, (string, string)>();
            var appAssembly = Android.App.Application.Context?.GetType().Assembly;
            var resourceClass = appAssembly?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null);
            if (resourceClass == null)
                return ids;

            foreach (var typeClass in resourceClass.GetNestedTypes())
            {
                foreach (var field in typeClass.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    ids[(int)field.GetValue(null)] = (typeClass.Name.ToLowerInvariant(), field.Name);
            }
            return ids;
        }

        public class NotFoundException : Java.Lang.Throwable
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public sealed class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(Color color)
        {
            DefaultColor = (int)color;
        }

        public static ColorStateList ValueOf(Color color)
        {
            return new ColorStateList(color);
        }

        public int DefaultColor { get; }
    }
}
