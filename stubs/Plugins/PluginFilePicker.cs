// Stands in for Plugin.FilePicker.Abstractions: 004 only imports the namespace (NodeStringReadOnly) and picks no file, so it holds just the picked-file type, with no member anyone calls.
namespace Plugin.FilePicker.Abstractions
{
    /// <summary>A file the person picked.</summary>
    public class FileData
    {
    }
}
