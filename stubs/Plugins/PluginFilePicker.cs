// Stands in for Plugin.FilePicker: CrossFilePicker.Current.PickFile asks for a file's path on the host stand-in's screen (a prompt through PluginStandIns.HostDialogs) and reads that file; Cancel picks nothing.
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using PluginStandIns;

namespace Plugin.FilePicker.Abstractions
{
    /// <summary>A file the person picked.</summary>
    public class FileData
    {
        public FileData(string filePath, byte[] dataArray)
        {
            FileName = Path.GetFileName(filePath);
            DataArray = dataArray;
        }

        public string FileName { get; }
        public byte[] DataArray { get; }
    }
}

namespace Plugin.FilePicker
{
    public class CrossFilePicker
    {
        public static CrossFilePicker Current { get; } = new CrossFilePicker();

        /// <summary>Null when the person cancels or the path names no readable file.</summary>
        public Task<FileData> PickFile()
        {
            var picked = new TaskCompletionSource<FileData>(TaskCreationOptions.RunContinuationsAsynchronously);
            HostDialogs.Open(DialogKind.Prompt, "Pick a file", "Path of the file", "Ok", "Cancel", null, (ok, path) =>
            {
                try
                {
                    picked.TrySetResult(ok && File.Exists(path) ? new FileData(Path.GetFullPath(path), File.ReadAllBytes(path)) : null);
                }
                catch (IOException)
                {
                    picked.TrySetResult(null);
                }
            });
            return picked.Task;
        }
    }
}
