using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ReactiveUI;
using ReactiveUI.Avalonia;
using Song = Models.TrackInfo;

namespace Views;

/// <summary>
/// The final review page: the bordero's rows, edited in place, deleted with their icon or the
/// Delete key, completed by the composer lookup; the bordero's name; saving it, and going on to
/// sending or back home.
/// </summary>
public partial class FinalReviewView : ReactiveUserControl<global::Pages.FinalReviewViewModel>
{
    private object? _playerService;
    private CancellationTokenSource? _ctsForExport = new();

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (_dataContext != null && _finalReviewController == null)
            Initialize();
    }

    /// <summary>The rows of the bordero (for the list and the tests).</summary>
    public global::Models.RowCollection<global::Models.FinalReviewRow>? Rows => _finalReviewController?.Rows;

    public global::Pages.FinalReviewController? Controller => _finalReviewController;

    // Handlers of the controller's events.
    private void OnRowChanged(object? sender, global::Models.RowChangedEventArgs e) => UpdateSongCounter();

    private async void OnSongRecognized(object? sender, global::Models.AcquiredSong song)
    {
        if (_finalReviewController != null)
            await Dispatcher.UIThread.InvokeAsync(() => _finalReviewController.AddRowAsync(new global::Models.TrackInfo(song.TrackTitle, song.TrackArtist, song.TrackCompositor)
            {
                SongInsertType = song.SongInsertType, FileName = song.FileName,
            }));
    }

    private void OnBusyChanged(object? sender, bool busy) => Dispatcher.UIThread.Post(() => IsEnabled = !busy);

    private void OnRowsChanged(object? sender, NotifyCollectionChangedEventArgs e) => UpdateSongCounter();

    private void OnSongsChanged(object? sender, EventArgs e) => Dispatcher.UIThread.Post(UpdateSongCounter);

    private void OnProfileChanged(object? sender, EventArgs e) => Dispatcher.UIThread.Post(UpdateSongCounter);

    private void OnBorderoChanged(object? sender, EventArgs e) => Dispatcher.UIThread.Post(() => NomeBorderoTextBox.Text = _finalReviewController?.Bordero.Name);

    private void OnBorderoLoaded(object? sender, EventArgs e) => Dispatcher.UIThread.Post(() => NomeBorderoTextBox.Text = _finalReviewController?.Bordero.Name);

    private void OnPageNavigatedFrom(object? sender, EventArgs e) => OnNavigatedFrom(sender!, e);

    private void OnPageNavigatingFrom(object? sender, NavigationEvent e) => OnNavigatingFrom(sender!, e);

    private void OnDragOver(object? sender, DragEventArgs e) =>
        e.DragEffects = e.DataTransfer.TryGetFiles() is { Length: > 0 } ? DragDropEffects.Copy : DragDropEffects.None;

    private void FitListHeight(Size size) => ListaCanzoni.MaxHeight = Math.Max(200, size.Height - 320);

    /// <summary>Songs chosen in another bordero join the rows.</summary>
    private async void OnSongsImported(object? sender, List<Song> songs)
    {
        foreach (var song in songs ?? new())
            await _finalReviewController!.AddRowAsync(song);
    }

    private void OnGoBackRequested(object? sender, EventArgs e) => ImportaDaBorderoButton_Click(this, new RoutedEventArgs());

    /// <summary>Whether a drop of playlists goes on; the rows are shown as songs, so it does.</summary>
    private Task<bool> AcceptsPlaylistDropAsync(IEnumerable<string> files) => Task.FromResult(false);

    /// <summary>
    /// Dropped audio files, and those the dropped playlists name, are recognised, and their songs
    /// join the rows.
    /// </summary>
    private async Task RecognizeDroppedFilesAsync(IEnumerable<string> files)
    {
        var paths = files.Select(f => Uri.TryCreate(f, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : f).ToList();
        paths = global::Renrozo.Desktop.M3uPlaylistReader.ResolvePlaylistFiles(paths, global::Renrozo.Globals.AudioExtensions, out _);
        paths = global::Renrozo.Desktop.XmlPlaylistReader.ResolvePlaylistFiles(paths, global::Renrozo.Globals.AudioExtensions, out _);
        var audio = paths.Where(p => global::Renrozo.Globals.AudioExtensions.Contains(Path.GetExtension(p).ToLowerInvariant()) && File.Exists(p)).ToList();
        if (audio.Count == 0 || _finalReviewController == null)
            return;
        // The songs recognised in them join the rows as they come.
        _finalReviewController.RemoveSongRecognisedHandler(new EventHandler<global::Models.AcquiredSong>(OnSongRecognized));
        _finalReviewController.AddSongRecognisedHandler(new EventHandler<global::Models.AcquiredSong>(OnSongRecognized));
        await new DroppedFilesRecognizer().RecognizeAsync(audio);
    }

    private async Task ApplyPageModeAsync(global::Models.AcquisitionMode mode) => await Dispatcher.UIThread.InvokeAsync(() => IsEnabled = mode != global::Models.AcquisitionMode.뙃);

    /// <summary>Saves before the page is left; an incomplete bordero is not saved.</summary>
    private async Task SaveBeforeLeavingAsync()
    {
        if (_finalReviewController != null && _finalReviewController.Rows.Count > 0 && _finalReviewController.IncompleteRows().Count == 0)
            await _finalReviewController.SaveAsync();
    }

    /// <summary>The upload was confirmed: the bordero is saved and the page goes on to sending.</summary>
    private async void OnUploadConfirmed()
    {
        // While files are still being recognised the bordero waits for their songs.
        if (_finalReviewController!.IsRecognizingFiles())
            return;
        if (await SaveWithChecksAsync())
            _dataContext.GoToSending();
    }

    private async Task<bool> SaveWithChecksAsync()
    {
        _finalReviewController!.Bordero.Name = NomeBorderoTextBox.Text ?? string.Empty;
        if (_finalReviewController.Rows.Count == 0 || _finalReviewController.IncompleteRows().Count > 0)
        {
            DialogOpener.Open(new PageMessageWindow(Renrozo.Resources.Resources.BorderoSongIncomplete, Renrozo.Resources.Resources.Ok));
            return false;
        }
        return await _finalReviewController.SaveAsync();
    }

    private void ImportaDaBorderoButton_Click(object? sender, RoutedEventArgs e)
    {
        _importFromBorderoContentDialog = new ImportBorderoWindow();
        _importFromBorderoContentDialog.MyBorderoContentDialogShowed += (dialog, args) => OnSongsDialogCreated(dialog, args.Dialog!);
        DialogOpener.Open(_importFromBorderoContentDialog);
    }

    private async void SalvaButton_Click(object? sender, RoutedEventArgs e)
    {
        if (await SaveWithChecksAsync())
            ShowNotification(Renrozo.Resources.Resources.BorderoSaved);
    }

    private void ProseguiButton_Click(object? sender, RoutedEventArgs e) => ShowUploadConfirmation();

    private void HomeButton_Click(object? sender, RoutedEventArgs e) => HomeButton_Click();

    /// <summary>A blank row, unless the last one is still blank.</summary>
    private void InserisciButton_Click(object? sender, RoutedEventArgs e) => InserisciButton_Click();

    private void EliminaButton_Click(object? sender, RoutedEventArgs e)
    {
        if ((sender as Control)?.DataContext is global::Models.FinalReviewRow row)
            _finalReviewController!.Remove(row);
    }

    private async void CompositoreButton_Click(object? sender, RoutedEventArgs e)
    {
        if ((sender as Control)?.DataContext is not global::Models.FinalReviewRow row || _finalReviewController == null)
            return;
        var composer = await _finalReviewController.FindComposerAsync(row.TrackArtist, row.TrackTitle, SongSource.Brano);
        if (!string.IsNullOrWhiteSpace(composer))
        {
            row.TrackCompositor = composer;
            ListaCanzoni.ItemsSource = null;
            ListaCanzoni.ItemsSource = _finalReviewController.Rows;
        }
    }

    /// <summary>"Report": what was really played goes to the backend as a correction.</summary>
    private void SegnalaButton_Click(object? sender, RoutedEventArgs e)
    {
        if ((sender as Control)?.DataContext is not global::Models.FinalReviewRow row || _finalReviewController == null)
            return;
        var dialog = new global::Renrozo.Dialogs.ReportDialog();
        dialog.FindControl<TextBox>("ReportTitleTextBlock")!.Text = row.TrackTitle;
        dialog.FindControl<TextBox>("ReportArtistTextBlock")!.Text = row.TrackArtist;
        dialog.FindControl<TextBox>("ReportComposersTextBlock")!.Text = row.TrackCompositor;
        dialog.PrimaryButtonClick += async (_, report) =>
        {
            if (await _finalReviewController.ReportAsync(row, report.ReportTitleData ?? string.Empty, report.ReportArtistData ?? string.Empty, report.ReportComposersData ?? string.Empty))
                ShowNotification(Renrozo.Resources.Resources.ReportTrack);
        };
        DialogOpener.Open(dialog);
    }

    private void ListaCanzoni_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Delete && e.Source is not TextBox && ListaCanzoni.SelectedItem is global::Models.FinalReviewRow row)
            _finalReviewController!.Remove(row);
    }

    private static void ShowNotification(string text) => ControllerBase.ShowNotification(new global::Renrozo.NotificationMessage(Renrozo.Resources.Resources.Info, text));

    /// <summary>The song counter, marked when the bordero holds no song.</summary>
    private void UpdateSongCounter()
    {
        var count = _finalReviewController?.Rows.Count ?? 0;
        ContatoreText.Text = count.ToString();
        ContatoreText.Classes.Set("empty", count == 0);
        ProseguiButton.IsEnabled = count > 0;
    }

    private void BindRows()
    {
        ListaCanzoni.ItemsSource = _finalReviewController!.Rows;
        _finalReviewController.Rows.CollectionChanged += OnRowsChanged;
        NomeBorderoTextBox.Text = _finalReviewController.Bordero.Name;
    }

    /// <summary>Back from the sending page: the bordero being sent opens again.</summary>
    private void ReopenSentBordero()
    {
        if (ControllerBase.CurrentBordero is { } bordero)
            _finalReviewController!.OpenBordero(bordero);
        UpdateSongCounter();
    }

    /// <summary>Listening goes on on this page.</summary>
    private void ContinueListening() => RemoveLogoHighlightClass();

    /// <summary>The songs recognised by listening become the rows.</summary>
    private async void ShowRecognizedSongs()
    {
        foreach (var song in _finalReviewController!.GetAcquiredSongs())
            await _finalReviewController.AddRowAsync(song);
    }

    /// <summary>A bordero begun by hand: one empty row to fill in.</summary>
    private void StartManualBordero() => InserisciButton_Click(this, new RoutedEventArgs());
}

/// <summary>
/// Recognises audio files dropped on a page; their songs join the bordero.
/// </summary>
public class DroppedFilesRecognizer : ControllerBase
{
    public Task RecognizeAsync(List<string> files) => RecognizeFilesAsync(files);
}

/// <summary>
/// The files of a drop that are handed on for recognition.
/// </summary>
public static class FileSiaeHelpers
{
    public static List<string> ToLocalPaths(string path) => [Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : path];
}

/// <summary>
/// Imports the rows of a CSV playlist into the final review once its header fields are mapped.
/// </summary>
public class SongsImporter(global::Pages.FinalReviewViewModel page, object playerService)
{
    public async Task ImportFromCsvAsync(string path, global::Pages.FinalReviewController controller, CancellationToken token)
    {
        var header = global::Models.CsvPlaylistReader.ReadHeaderFields(path);
        string Field(int i) => i < header.Count ? header[i] : string.Empty;
        await foreach (var track in global::Models.CsvPlaylistReader.EnumerateTracks(path, Field(0), Field(1), Field(2), Field(3)).WithCancellation(token))
            await controller.AddRowAsync(track);
    }
}
