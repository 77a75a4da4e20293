namespace Renrozo
{
    /// <summary>
    /// An observable list (ObservableRangeCollection) under the name the file windows use.
    /// </summary>
    public class ObservableList<T> : global::MyClasses.ObservableRangeCollection<T>
    {
    }

    /// <summary>The final review's rows (RowCollection) under the name its twin view uses.</summary>
    public class BindableCollection<T> : global::MyClasses.ObservableRangeCollection<T>
    {
    }

    /// <summary>
    /// The main window, for the windows that size themselves against it.
    /// </summary>
    public static class WindowHelper
    {
        public static MainWindow GetMainWindow() => MainWindow.Instance!;

        public static void ShowWindow(global::Avalonia.Controls.Window window, bool first, global::Avalonia.Controls.Window? owner, bool unique) => window.Enqueue(first, owner!, unique);
    }

    /// <summary>
    /// Lets go of what a closed window held: its data context. A list is left as it is, since the
    /// window still reads it afterwards.
    /// </summary>
    public static class CleanupHelper
    {
        public static void Release(object? item)
        {
            if (item is global::Avalonia.StyledElement element)
                element.DataContext = null;
        }
    }

    /// <summary>
    /// The audio files the program reads, as file-picker patterns.
    /// </summary>
    public static class Globals
    {
        public static List<string> AudioFilePatterns => global::Models.FixSettings.AudioFilePatterns.Where(p => AudioExtensions.Contains(System.IO.Path.GetExtension(p))).ToList();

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

namespace Renrozo
{
    /// <summary>
    /// The bordero list under the name the unrecognised-songs window uses.
    /// </summary>
    public class ObservableRangeCollection<T> : global::MyClasses.ObservableRangeCollection<T>
    {
    }

    /// <summary>
    /// Lets go of what a closed window held (CleanupHelper).
    /// </summary>
    public static class ObjectReleaser
    {
        public static void Release(object? item) => CleanupHelper.Release(item);
    }
}

namespace Renrozo.Models.Views
{
    /// <summary>
    /// A song of a bordero.
    /// </summary>
    public class BorderoSong : global::Models.TrackInfo
    {
    }

    /// <summary>
    /// A row of the unrecognised-songs window: a file, with what its tags or its name ("Artist -
    /// Title") tell of the song, to be completed by hand.
    /// </summary>
    public class BorderoTableRowModel : BorderoSong
    {
        public BorderoTableRowModel(string file)
        {
            FileName = System.IO.Path.GetFileName(file);
            TrackTitle = global::Models.TagNames.Title(file, true);
            TrackArtist = global::Models.TagNames.Artist(file, true) ?? string.Empty;
            TrackCompositor = global::Models.TagNames.Composer(file) ?? string.Empty;
            SongInsertType = SongInsertType.File;
        }
    }
}

namespace Renrozo.ViewModels
{
    /// <summary>
    /// The composer lookup of the unrecognised-songs window: the backend's catalogue is asked.
    /// </summary>
    public class NotRecognizedSongsContentDialogController : global::Views.ControllerBase
    {
        public async Task<string?> ShowDialog(string artist, string title)
        {
            await SignInRecognitionAsync();
            return await recognition.AddNew(artist, title, Renrozo.Api.ContentKind.Brano);
        }
    }
}
