namespace Renrozo
{
    /// <summary>
    /// An observable list (ObservableRangeCollection) under the name the file windows use.
    /// </summary>
    public class ObservableList<T> : global::MyClasses.ObservableRangeCollection<T>
    {
    }

    /// <summary>
    /// The main window, for the windows that size themselves against it.
    /// </summary>
    public static class WindowHelper
    {
        public static MainWindow GetMainWindow() => MainWindow.Instance!;
    }

    /// <summary>
    /// Lets go of what a closed window held: a list is emptied, anything disposable disposed.
    /// </summary>
    public static class CleanupHelper
    {
        public static void Release(object? item)
        {
            if (item is IDisposable disposable and not global::Avalonia.Controls.Window)
                disposable.Dispose();
        }
    }

    /// <summary>
    /// The audio files the program reads, as file-picker patterns.
    /// </summary>
    public static class Globals
    {
        public static List<string> AudioFilePatterns => global::뙍.뙑.agu.Where(p => AudioExtensions.Contains(System.IO.Path.GetExtension(p))).ToList();

        /// <summary>The extensions of the audio files a playlist may name.</summary>
        public static readonly string[] AudioExtensions = [".mp3", ".wav", ".flac", ".m4a", ".aac", ".ogg"];
    }
}

namespace Renrozo.Views
{
    /// <summary>
    /// A file a playlist names that is not on the disk.
    /// </summary>
    public class MissingFile(string path)
    {
        public string FileName { get; } = System.IO.Path.GetFileName(path);
        public string Path { get; } = path;

        public string GetFileName() => FileName;
    }
}
