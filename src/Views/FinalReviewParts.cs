using System.Runtime.CompilerServices;
using Avalonia.Input;

namespace Views
{
    /// <summary>
    /// The "import from bordero" window (MyBorderoContentDialogWindow) as the final review opens it.
    /// </summary>
    public partial class ImportBorderoWindow : global::Renrozo.MyBorderoContentDialogWindow
    {
        protected override Type StyleKeyOverride => typeof(global::Avalonia.Controls.Window);
    }

    /// <summary>
    /// A bordero's songs dialog (BorderoContentDialog) opened from the import window.
    /// </summary>
    public class BorderoSongsDialog : global::RenrozoDesktop.Views.BorderoContentDialog
    {
        public BorderoSongsDialog(global::RenrozoDesktop.Models.Bordero bordero, string source, global::RenrozoDesktop.MyClasses.ContentDialogAction action)
            : base(bordero, source, action)
        {
        }

        protected override Type StyleKeyOverride => typeof(global::Avalonia.Controls.Window);
    }

    /// <summary>
    /// The message window (MessageWindow) under the name the pages use; 뙍 runs an action on its
    /// primary button.
    /// </summary>
    public partial class PageMessageWindow : global::Renrozo.MessageWindow
    {
        public PageMessageWindow(string text) : base(text) { }

        public PageMessageWindow(string text, string ok) : base(text, ok) { }

        public PageMessageWindow(string text, string primary, string close) : base(text, primary, close) { }

        public PageMessageWindow(string text, string primary, string secondary, string close) : base(text, primary, secondary, close) { }

        protected override Type StyleKeyOverride => typeof(global::Avalonia.Controls.Window);

        public void OnPrimary(Action action) => PrimaryButtonClickEvent += (_, _) => action();

        public void OnClose(Action action) => CloseButtonClickEvent += (_, _) => action();

        public void OnPrimary(EventHandler handler) => PrimaryButtonClickEvent += handler;

        public void OnSecondary(EventHandler handler) => SecondaryButtonClickEvent += handler;

        public Task ShowAndWaitAsync() => ShowUntilClosedAsync();
    }

    /// <summary>
    /// A notice of the final review: its text, and whether it is an error.
    /// </summary>
    public class ReviewNotice(string text, bool isError)
    {
        public string Text { get; } = text;
        public bool IsError { get; } = isError;
    }

    /// <summary>
    /// How songs are added to the final review.
    /// </summary>
    public enum SongSource
    {
        Brano,
        DownloadedFromDevice,
    }

    /// <summary>
    /// Whether a drop onto the final review is a folder, which opens the import from a bordero.
    /// </summary>
    public static class FolderDrop
    {
        public static bool IsFolder(IEnumerable<string> paths) => paths.Any(Directory.Exists);
    }

    /// <summary>
    /// A playlist file being imported, whose listener the final review detaches once its fields
    /// are mapped.
    /// </summary>
    public class PlaylistImport
    {
        private EventHandler<global::Models.PlaylistImportEventArgs>? mapped;

        public void RemoveMappedHandler(EventHandler<global::Models.PlaylistImportEventArgs> handler) => mapped -= handler;
    }

    /// <summary>
    /// A tap on a row of the final review: the row becomes the selected one.
    /// </summary>
    internal class RowTap
    {
        public FinalReviewView view;
        public TappedEventArgs e;

        public void Select()
        {
            if ((e.Source as global::Avalonia.StyledElement)?.DataContext is global::Models.FinalReviewRow row)
                view.ListaCanzoni.SelectedItem = row;
        }
    }

    /// <summary>
    /// The program's legacy files: nothing of an earlier version is kept beside the database.
    /// </summary>
    internal static class Initializing
    {
        public static Task CheckingForElaborateLegacyFilesOfSiaeSocietiesAsync()
        {
            Directory.CreateDirectory(global::Renrozo.PathUtils.DataFolder);
            return Task.CompletedTask;
        }
    }
}

namespace Models
{
    /// <summary>
    /// A row of the final review.
    /// </summary>
    public partial class FinalReviewRow : RecognizedTrack
    {
        public FinalReviewRow(global::Models.TrackInfo track)
            : base(track.TrackTitle, track.TrackArtist, track.TrackCompositor ?? string.Empty, track.FileName, track.SongInsertType)
        {
            SiaeTrackString = track.SiaeTrackString;
            CoverImage = track.CoverImage;
            AppleMusicUrl = track.AppleMusicUrl;
        }

        public FinalReviewRow(string title, string artist, string compositor) : base(title, artist, compositor) { }
    }
}

namespace Models
{
    /// <summary>
    /// The fuzzy match of two names (StringExtensions.IsSimilarTo).
    /// </summary>
    public static class NameMatcher
    {
        public static bool IsMatch(string source, string target, int threshold) => global::Renrozo.StringExtensions.IsSimilarTo(source, target, threshold);
    }

    /// <summary>
    /// The rows of the final review (ObservableRangeCollection).
    /// </summary>
    public class RowCollection<T> : global::Renrozo.BindableCollection<T>
    {
    }

    /// <summary>
    /// Something of a row changed: the row.
    /// </summary>
    public class RowChangedEventArgs(TrackInfo row) : EventArgs
    {
        public TrackInfo Row { get; } = row;
    }

    /// <summary>
    /// A playlist file to import, with the fields of its header that hold the title, the artist,
    /// the composers and the file (the field-mapping window's choice).
    /// </summary>
    public class PlaylistImportEventArgs : EventArgs
    {
        public string Title { get; set; } = string.Empty;
        public string FilePath { get; set; } = string.Empty;
        public string? TrackTitleField { get; set; }
        public string? TrackArtistField { get; set; }
        public string? TrackCompositorField { get; set; }
        public string? TrackFileField { get; set; }

        public string GetTitle() => Title;
        public string GetFilePath() => FilePath;
        public string? GetTitleField() => TrackTitleField;
        public string? GetArtistField() => TrackArtistField;
        public string? GetComposerField() => TrackCompositorField;
        public string? GetFileField() => TrackFileField;
    }

    /// <summary>
    /// The CSV playlist reader (Renrozo.Desktop.CsvFileReader) under the names the pages call.
    /// </summary>
    public static class CsvPlaylistReader
    {
        public static List<string> ReadHeaderFields(string path) => Renrozo.Desktop.CsvFileReader.ReadHeaderFields(path) ?? [];

        public static IAsyncEnumerable<Renrozo.Desktop.TrackData> EnumerateTracks(string path, string? title, string? artist, string? composers, string? file) =>
            Renrozo.Desktop.CsvFileReader.EnumerateCsvFile(path, title, artist, composers, file);
    }
}

namespace Renrozo.Base.Element { }

namespace Renrozo.Base.Layout
{
    /// <summary>
    /// The window the bordero dialogs size themselves against: the main window.
    /// </summary>
    public static class MyBorderoContentDialogManager
    {
        public static global::Avalonia.Controls.Window Window => global::Renrozo.MainWindow.Instance!;
    }
}

namespace Renrozo.Backend.Functions
{
    public static class WindowPlacerService
    {
        /// <summary>
        /// Takes a closed dialog off the screen at once, leaving the dialog queued after it on top.
        /// </summary>
        public static void MinimizeWindows(global::Avalonia.Controls.Window closed) => closed.WindowState = global::Avalonia.Controls.WindowState.Minimized;
    }
}

namespace Renrozo.Base.ViewModels
{
    /// <summary>
    /// A bordero's songs dialog opened, or closed, from the bordero list.
    /// </summary>
    public class MyBorderoContentDialogEventArgs(global::Views.BorderoSongsDialog? dialog) : EventArgs
    {
        public global::Views.BorderoSongsDialog? Dialog { get; } = dialog;
    }
}

namespace Renrozo.Extensions { }

namespace Renrozo.Controls { }

namespace Renrozo.Enums { }

namespace Renrozo.Dialogs
{
    /// <summary>
    /// What the user says was really played: title, artist and composers.
    /// </summary>
    public class ClickArgs : EventArgs
    {
        public string? ReportTitleData { get; set; }
        public string? ReportArtistData { get; set; }
        public string? ReportComposersData { get; set; }
    }
}
