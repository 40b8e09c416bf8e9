// Helper for the stand-ins in this folder (no library of its own): the data folder and the JSON files they keep there, and the main-thread hop.
// The data folder is the environment variable BRIDAVO_DATA_DIR, else ~/.bridavo; it is read on every access, so a test can point it elsewhere.
using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using Xamarin.Forms;

namespace PluginStandIns
{
    internal static class StandInData
    {
        private static readonly object FileLock = new object();

        public static string DataDir
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("BRIDAVO_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".bridavo");
                }
                return dir;
            }
        }

        /// <summary>
        /// Reads the JSON file, changes what it holds and writes it back, all under one lock, so two
        /// callers never lose each other's change. A missing or unreadable file starts from a new T.
        /// </summary>
        public static TResult Update<T, TResult>(string fileName, Func<T, (bool changed, TResult result)> change) where T : new()
        {
            lock (FileLock)
            {
                var path = Path.Combine(DataDir, fileName);
                var data = Read<T>(path);
                var (changed, result) = change(data);
                if (changed)
                {
                    Write(path, data);
                }
                return result;
            }
        }

        public static TResult Read<T, TResult>(string fileName, Func<T, TResult> read) where T : new()
        {
            lock (FileLock)
            {
                return read(Read<T>(Path.Combine(DataDir, fileName)));
            }
        }

        private static T Read<T>(string path) where T : new()
        {
            try
            {
                if (File.Exists(path))
                {
                    return JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? new T();
                }
            }
            catch (JsonException)
            {
                // A damaged file is started afresh, as a cleared store would be.
            }
            return new T();
        }

        /// <summary>
        /// Writes to a temporary file first and moves it over the old one, so a crash never leaves
        /// half a file. The files are readable by the user only, as the app's private storage is.
        /// </summary>
        private static void Write<T>(string path, T data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(temp, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
            File.Move(temp, path, true);
        }
    }

    internal static class UiThread
    {
        /// <summary>Forms' platform services are set (Forms.Init has run); the getter throws until then.</summary>
        private static bool FormsReady
        {
            get
            {
                try
                {
                    return Device.PlatformServices != null;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs the action on the Forms main thread, as the libraries do with their callbacks; before
        /// Forms is initialised (no platform services) it runs at once on the caller's thread.
        /// </summary>
        public static void Post(Action action)
        {
            if (!FormsReady)
            {
                action();
                return;
            }
            Device.BeginInvokeOnMainThread(action);
        }

        /// <summary>
        /// Like Post, but runs at once when already on the main thread, so the change is made
        /// before the caller goes on.
        /// </summary>
        public static void Run(Action action)
        {
            if (!FormsReady || !Device.IsInvokeRequired)
            {
                action();
                return;
            }
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
