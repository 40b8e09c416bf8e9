// Stands in for android.preference.PreferenceManager: the default shared preferences, kept as Android keeps them, in shared_prefs/<package>_preferences.xml in the app's data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            var dir = Path.Combine(HostSettings.DataDirectory, "shared_prefs");
            return new SharedPreferencesFile(Path.Combine(dir, context.PackageName + "_preferences.xml"));
        }

        private sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
        {
            private static readonly object FileLock = new object();
            private readonly string _path;

            public SharedPreferencesFile(string path)
            {
                _path = path;
            }

            public bool GetBoolean(string key, bool defValue)
            {
                lock (FileLock)
                {
                    // A key stored under another type is passed over and gives defValue, whereas
                    // Android's getBoolean throws ClassCastException for it.
                    var entry = Load().FirstOrDefault(e => e.Name == "boolean" && (string)e.Attribute("name") == key);
                    return entry != null ? (bool)entry.Attribute("value") : defValue;
                }
            }

            public ISharedPreferencesEditor Edit()
            {
                return new Editor(this);
            }

            private IEnumerable<XElement> Load()
            {
                // The file is read again on every call, so changes written by another instance
                // show at once, while Android loads it once into memory.
                return File.Exists(_path) ? XDocument.Load(_path).Root.Elements().ToList() : new List<XElement>();
            }

            private void Apply(Dictionary<string, bool> booleans)
            {
                lock (FileLock)
                {
                    var entries = Load().Where(e => !booleans.ContainsKey((string)e.Attribute("name"))).ToList();
                    entries.AddRange(booleans.Select(b => new XElement("boolean", new XAttribute("name", b.Key), new XAttribute("value", b.Value ? "true" : "false"))));
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    var temp = _path + ".tmp";
                    new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("map", entries)).Save(temp);
                    File.Move(temp, _path, true);
                }
            }

            private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
            {
                private readonly SharedPreferencesFile _file;
                private readonly Dictionary<string, bool> _booleans = new Dictionary<string, bool>();

                public Editor(SharedPreferencesFile file)
                {
                    _file = file;
                }

                public ISharedPreferencesEditor PutBoolean(string key, bool value)
                {
                    _booleans[key] = value;
                    return this;
                }

                /// <summary>
                /// Writes the changes to the file before returning.
                /// </summary>
                public bool Commit()
                {
                    try
                    {
                        _file.Apply(_booleans);
                        return true;
                    }
                    catch (IOException)
                    {
                        return false;
                    }
                }
            }
        }
    }
}
