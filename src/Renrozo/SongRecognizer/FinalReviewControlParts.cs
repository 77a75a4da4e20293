// What Renrozo/Controls/FinalReviewControl.axaml.cs (the final review as a control: a songs table
// with listening, file import and the bordero's name) names: its view model (App.FinalReviewVM, a
// final review page), its songs (SongItem = the final review's rows FinalReviewRow) and their controller
// over the final review's FinalReviewController, the recognised-song and level notices, the edit window, its texts.
global using SongItem = Models.FinalReviewRow;
global using AppController = Views.ControllerBase;
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

namespace Renrozo.SongRecognizer
{
    /// <summary>
    /// Where a recognised song came from, as RecognizedSong.Mode derives it from the song's insert
    /// type.
    /// </summary>
    public enum RecognitionMode { Live, File }

    /// <summary>A song the recognition gave: from listening (live) or from a file.</summary>
    public class RecognizedSong(global::Models.AcquiredSong song)
    {
        public string? TrackTitle => song.TrackTitle;
        public string? TrackArtist => song.TrackArtist;
        /// <summary>
        /// A song is empty only when both title and artist are null or empty. A song with just a
        /// title, or just an artist, is not empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(song.TrackTitle) && string.IsNullOrEmpty(song.TrackArtist);
        /// <summary>
        /// Only SongInsertType.File maps to File. Manual, Listening, Device, Search and Anziche all
        /// map to Live.
        /// </summary>
        public RecognitionMode Mode => song.SongInsertType == SongInsertType.File ? RecognitionMode.File : RecognitionMode.Live;
    }
}

namespace Renrozo
{
    /// <summary>
    /// Carries one level value. The control receives it through the static
    /// AppController.AudioLevelChanged and posts it to the UI thread before using it.
    /// </summary>
    public class AudioLevelEventArgs(double level) : EventArgs
    {
        public double Level { get; } = level;
    }

    /// <summary>
    /// Holds the three texts exactly as typed in EditSongsWindow when OK is clicked. Any of them
    /// may be null or empty, and nothing here trims or checks them.
    /// </summary>
    public class SongEditedEventArgs(string? title, string? artist, string? compositor) : EventArgs
    {
        public string? Title { get; } = title;
        public string? Artist { get; } = artist;
        public string? Compositor { get; } = compositor;
    }

    /// <summary>
    /// Holds a list of rows of the kind EditSongsWindow takes. That window fills its boxes from the
    /// first row only.
    /// </summary>
    public class EditSongsRequestedEventArgs(List<SongItem> songs) : EventArgs
    {
        public List<SongItem> Songs { get; } = songs;
    }

    /// <summary>The program's mode: recognising (v1), or only the main pages.</summary>
    public enum AppMode { v1, main }

    public static class Icons
    {
        /// <summary>
        /// Built from the two names, so the token key is IconsRenrozo. It is looked up on every
        /// read.
        /// </summary>
        public static string Renrozo => StringTable.Token(nameof(Icons) + nameof(Renrozo));
    }

    /// <summary>The control's texts: the separators it shows, its style classes as opaque tokens.</summary>
    public static class UiStrings
    {
        public const string CountSeparator = ": ";
        public const string ArtistTitleSeparator = " - ";
        /// <summary>
        /// Each token is keyed by the field's own name and resolved once, when the class is first
        /// used.
        /// </summary>
        public static readonly string TooManySongsClass = StringTable.Token(nameof(TooManySongsClass));
        public static readonly string SongCountClass = StringTable.Token(nameof(SongCountClass));
        public static readonly string SiaeLoadingClass = StringTable.Token(nameof(SiaeLoadingClass));
    }

    /// <summary>The listening logo follows the level: from -60 dB (still) to 0 dB (scaled by the factor).</summary>
    public static class AnimatedGridBlobHelper
    {
        /// <summary>
        /// The level is mapped linearly from -60..0 onto 1..factor and clamped at both ends. For
        /// example, level -30 with factor 1.5 gives (−30+60)/60 = 0.5, so scale = 1 + 0.5·0.5 =
        /// 1.25. Level -80 gives 1, and level +6 gives exactly the factor. A factor below 1 shrinks
        /// the ellipse instead. Each call replaces the ellipse's RenderTransform with a new
        /// ScaleTransform.
        /// </summary>
        public static void Animate(Ellipse ellipse, double level, double factor)
        {
            var scale = 1 + (factor - 1) * Math.Clamp((level + 60) / 60, 0, 1);
            ellipse.RenderTransform = new ScaleTransform(scale, scale);
        }

        /// <summary>
        /// Scale 1 is the same result Animate gives for any level at or below -60.
        /// </summary>
        public static void Reset(Ellipse ellipse) => ellipse.RenderTransform = new ScaleTransform(1, 1);
    }

    /// <summary>Edits a song's title, artist and composer; closed, it tells what was typed.</summary>
    public class EditSongsWindow : Window
    {
        /// <summary>
        /// Raised only from the OK button. Closing the window any other way raises nothing, so
        /// listeners get no edit.
        /// </summary>
        public event EventHandler<SongEditedEventArgs>? ClosedEvent;

        public EditSongsWindow(List<SongItem> songs)
        {
            // Only the first song fills the boxes. An empty list gives null, so all three boxes
            // start empty.
            var song = songs.FirstOrDefault();
            var title = new TextBox { Text = song?.TrackTitle };
            var artist = new TextBox { Text = song?.TrackArtist };
            var composer = new TextBox { Text = song?.TrackCompositor };
            var ok = new Button { Content = Renrozo.Resources.Resources.Ok };
            ok.Click += (_, _) =>
            {
                // The event fires before Close, so handlers run while the window is still open.
                // The texts are copied into the event args at click time.
                ClosedEvent?.Invoke(this, new SongEditedEventArgs(title.Text, artist.Text, composer.Text));
                Close();
            };
            // The width is fixed and the height follows the stacked boxes and button.
            Width = 420;
            SizeToContent = SizeToContent.Height;
            Content = new StackPanel { Margin = new Thickness(16), Spacing = 8, Children = { title, artist, composer, ok } };
        }
    }

    public partial class App
    {
        /// <summary>The final review page as the control shows it.</summary>
        public class FinalReviewVM(ReactiveUI.IScreen screen) : Pages.FinalReviewViewModel(screen);
    }
}

namespace Models
{
    public partial class FinalReviewRow
    {
        /// <summary>The row's SIAE data is being fetched (the final review has no such lookup).</summary>
        public bool IsGettingSiaeData => false;

        /// <summary>
        /// Refresh does nothing but delegate to NotifyInsertTypeChanged. No other value of the row
        /// is re-read here.
        /// </summary>
        public void Refresh() => NotifyInsertTypeChanged();
    }
}

namespace Renrozo.Controls
{
    /// <summary>The songs of the control: the final review's rows, their listening and import.</summary>
    public class FinalReviewSongs
    {
        /// <summary>
        /// Each FinalReviewSongs owns its own controller, so each FinalReviewControl works on a
        /// separate bordero.
        /// </summary>
        private readonly Pages.FinalReviewController review = new();
        private SongItem? editing;

        public FinalReviewSongs()
        {
            // A new bordero is started as soon as the object is built. The handler then wraps each
            // song the controller reports in a RecognizedSong and raises it again, with this
            // object as the sender.
            review.NewBordero();
            review.AddSongRecognisedHandler((_, song) => SongRecognized?.Invoke(this, new SongRecognizer.RecognizedSong(song)));
        }

        /// <summary>
        /// Raised on whatever thread the controller's handler runs on. The control posts it to the
        /// UI thread in OnSongRecognized.
        /// </summary>
        public event EventHandler<SongRecognizer.RecognizedSong>? SongRecognized;

        /// <summary>
        /// The property asks the controller for Rows on each get. The control reads it once at
        /// construction for the grid and its CollectionChanged hook.
        /// </summary>
        public ObservableCollection<SongItem> Songs => review.Rows;
        /// <summary>The bordero is being saved.</summary>
        public bool IsExporting => review.IsSaving();
        public bool IsListening => review.IsListening();
        public bool IsImporting => review.IsRecognizingFiles();
        public SubscriptionType SubscriptionType => review.CurrentPlan();
        /// <summary>
        /// Each read builds a new BaseController and asks it whether the network is available.
        /// </summary>
        public bool IsServiceAvailable => new Common.Utils.Lib.API.BaseController().NetworkIsAvailable();

        /// <summary>
        /// A null song is ignored. The returned task is already complete.
        /// </summary>
        public Task RemoveSongAsync(SongItem? song)
        {
            if (song != null)
                review.Remove(song);
            return Task.CompletedTask;
        }

        /// <summary>A saved bordero keeps the row as it is now.</summary>
        public async Task<bool> UpdateSongAsync(SongItem? song) => song != null && (review.Bordero.Id == 0 || await review.SaveAsync());

        /// <summary>
        /// Stores the song; passing null clears it.
        /// </summary>
        public void SetEditingContext(SongItem? song) => editing = song;

        public void RefreshSongs() => review.ProcessSongs();

        /// <summary>
        /// Starts ToggleListeningAsync(true) and returns without awaiting it.
        /// </summary>
        public void StopListening(bool stopContinuouslyRecording) => _ = review.ToggleListeningAsync(true);

        /// <summary>
        /// Passes false to the toggle. The control reads IsListening after awaiting this call to
        /// decide what to show.
        /// </summary>
        public Task StartStopListeningAsync() => review.ToggleListeningAsync(false);

        /// <summary>
        /// ToList enumerates the sequence once, here. An empty sequence is passed on as an empty
        /// list.
        /// </summary>
        public Task ImportAsync(IEnumerable<string> files) => review.RecognizeAsync(files.ToList());
    }

    public partial class FinalReviewControl
    {
        /// <summary>
        /// Created with the control, so the grid can bind to its Songs in the constructor.
        /// </summary>
        private readonly FinalReviewSongs _finalReviewController = new();
        private readonly Grid MainGrid = new();
        private readonly DataGrid ListaCanzoni = new() { AutoGenerateColumns = false };
        private readonly StackPanel DataBorderoStackPanel = new() { Orientation = global::Avalonia.Layout.Orientation.Horizontal, Spacing = 12 };
        private readonly TextBlock ItemsCountText = new();
        private readonly TextBox NomeBorderoText = new() { MinWidth = 240 };
        private readonly Ellipse AnimazioneLogoEllipse = new() { Width = 40, Height = 40, Fill = Brushes.SteelBlue };
        private readonly Button RenrozoButton = new() { Content = Renrozo.Resources.Resources.StartListening };
        private readonly Button ImportaFileButton = new() { Content = Renrozo.Resources.Resources.ImportFile };
        /// <summary>
        /// Starts disabled. RefreshExportButtons enables it once there is at least one song.
        /// </summary>
        private readonly Button ProseguiButton = new() { Content = Renrozo.Resources.Resources.Continue, IsEnabled = false };
        private bool _isScrollViewerEnabled = true;
        private bool _wasListeningBeforeAppModeChanged;

        /// <summary>
        /// Builds the whole layout in code. The header panel stays in grid row 0 by default, the
        /// list sits in the star row, and the buttons are in the last auto row.
        /// </summary>
        public FinalReviewControl()
        {
            // Columns bind by nameof over SongItem's properties, so a renamed property still
            // matches its binding.
            ListaCanzoni.Columns.Add(new DataGridTextColumn { Header = Renrozo.Resources.Resources.Title, Binding = new global::Avalonia.Data.Binding(nameof(SongItem.TrackTitle)) });
            ListaCanzoni.Columns.Add(new DataGridTextColumn { Header = Renrozo.Resources.Resources.Artist, Binding = new global::Avalonia.Data.Binding(nameof(SongItem.TrackArtist)) });
            ListaCanzoni.Columns.Add(new DataGridTextColumn { Header = Renrozo.Resources.Resources.Composers, Binding = new global::Avalonia.Data.Binding(nameof(SongItem.TrackCompositor)) });
            ListaCanzoni.ItemsSource = _finalReviewController.Songs;
            DataBorderoStackPanel.Children.AddRange([NomeBorderoText, ItemsCountText]);
            MainGrid.RowDefinitions = new RowDefinitions("Auto,*,Auto");
            Grid.SetRow(ListaCanzoni, 1);
            var buttons = new StackPanel { Orientation = global::Avalonia.Layout.Orientation.Horizontal, Spacing = 8, Children = { AnimazioneLogoEllipse, RenrozoButton, ImportaFileButton, ProseguiButton } };
            Grid.SetRow(buttons, 2);
            MainGrid.Children.AddRange([DataBorderoStackPanel, ListaCanzoni, buttons]);
            Content = MainGrid;
            // Drop and DragOver events reach the handlers below only while drops are allowed on
            // the control.
            DragDrop.SetAllowDrop(this, true);

            // Hands over the change together with the count after it. For example, adding to two
            // rows gives 3.
            _finalReviewController.Songs.CollectionChanged += (_, e) => ApplyItemsChanged(e, _finalReviewController.Songs.Count);
            _finalReviewController.SongRecognized += OnSongRecognized;
            ListaCanzoni.SelectionChanged += async (_, e) => await HandleSelectionChangedAsync(e);
            ListaCanzoni.KeyDown += async (_, e) => await RemoveSelectedSongOnKeyAsync(e);
            ListaCanzoni.LoadingRow += (_, e) => UpdateRowSiaeLoadingClass(e);
            RenrozoButton.Click += async (_, _) => await StartStopListeningButton();
            ImportaFileButton.Click += async (_, _) => await ChooseFilesAsync();
            ProseguiButton.Click += (_, _) => ViewModel?.GoToSending();
            // Entries with no local path become null and are filtered out by OfType. Data with no
            // files gives an empty sequence.
            AddHandler(DragDrop.DropEvent, async (_, e) => await ImportDroppedFilesAsync(e.DataTransfer.TryGetFiles()?.Select(f => f.TryGetLocalPath()).OfType<string>() ?? []));
            AddHandler(DragDrop.DragOverEvent, (_, e) => SetCopyEffect(e));
            SizeChanged += (_, e) => ResizeLayout(e.NewSize);
            AppController.AudioLevelChanged += OnAudioLevelChanged;
        }

        /// <summary>
        /// Level events may arrive off the UI thread, so the ellipse update is posted to the UI
        /// thread.
        /// </summary>
        private void OnAudioLevelChanged(object? sender, AudioLevelEventArgs e) => Dispatcher.UIThread.Post(() => AnimateAudioLevel(e));

        private void OnSongRecognized(object? sender, SongRecognizer.RecognizedSong song) => Dispatcher.UIThread.Post(() => NotifyRecognizedSong(song));

        private async void OnSongEditorClosed(object? sender, SongEditedEventArgs e)
        {
            // The edit goes to whatever row is selected when the window closes. With no selection,
            // only ClearEditedSong runs, and it runs in every case.
            if (ListaCanzoni.SelectedItem is SongItem song)
            {
                ApplySongEdit(song, e);
                await UpdateSongAsync(song)!;
            }
            ClearEditedSong();
        }

        private async Task ChooseFilesAsync()
        {
            // Needs the control to be attached to a top level. A cancelled picker yields no files,
            // so ImportAsync gets an empty list.
            var files = await TopLevel.GetTopLevel(this)!.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions { AllowMultiple = true });
            await ImportFilesAsync(files.Select(f => f.TryGetLocalPath()).OfType<string>());
        }

        private Task ImportFilesAsync(IEnumerable<string> files) => _finalReviewController.ImportAsync(files);

        private async Task StartStopListeningButton()
        {
            // The toggle is awaited first, so IsListening already shows the new state when it is
            // checked.
            await _finalReviewController.StartStopListeningAsync();
            if (_finalReviewController.IsListening)
                SetListeningToolTip(Renrozo.Resources.Resources.StopListening);
            else
                ApplyListeningStopped();
        }

        private void SetListeningToolTip(string tip) => ApplyListeningToolTip(tip);

        /// <summary>
        /// Zero songs disables the continue button, and one or more enables it.
        /// </summary>
        private void RefreshExportButtons() => ProseguiButton.IsEnabled = _finalReviewController.Songs.Count > 0;

        /// <summary>
        /// Shows or hides the continue button, not just changes whether it can be clicked.
        /// </summary>
        private void SetCheckMarkVisibility(bool visible) => ProseguiButton.IsVisible = visible;

        /// <summary>
        /// The label reflects IsListening at the moment of the call, so call this after the toggle
        /// has completed.
        /// </summary>
        private void ChangeState() => RenrozoButton.Content = _finalReviewController.IsListening ? Renrozo.Resources.Resources.StopListening : Renrozo.Resources.Resources.StartListening;

        private void ResetListeningView() => AnimatedGridBlobHelper.Reset(AnimazioneLogoEllipse);

        /// <summary>
        /// The chained assignment sets both buttons to the same value.
        /// </summary>
        private void ShowRecognitionControls() => RenrozoButton.IsVisible = ImportaFileButton.IsVisible = true;

        private void HideIcons() => RenrozoButton.IsVisible = ImportaFileButton.IsVisible = false;
    }
}

namespace Pages
{
    public partial class FinalReviewController
    {
        /// <summary>Sends files for recognition; the songs found join the bordero being acquired.</summary>
        public Task RecognizeAsync(List<string> files) => RecognizeFilesAsync(files);
    }
}
