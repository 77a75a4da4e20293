// The rest of FinalReviewView that Views/BorderoFinalReviewView.cs holds (the final review under another
// name): its controller is the final review's FinalReviewController, its rows FinalReviewRow (SongFinalReview), its dialogs the
// program's (ImportFromBorderoContentDialog = ImportBorderoWindow, WindowHelper = the dialog queue).
global using SongFinalReview = Models.FinalReviewRow;
global using ImportFromBorderoContentDialog = Views.ImportBorderoWindow;
global using AppNotification = Renrozo.NotificationMessage;
using System.Collections.Specialized;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Renrozo
{
    /// <summary>
    /// The final review's style classes and texts. The style classes are opaque tokens like a.xt's;
    /// the separators and the empty field are what their callers show.
    /// </summary>
    public static class StringTable
    {
        public static string Freccia1Class() => Token(nameof(Freccia1Class));
        public static string Freccia2Class() => Token(nameof(Freccia2Class));
        public static string AcquisizioneBraniClass() => Token(nameof(AcquisizioneBraniClass));
        public static string RevisioneFinaleClass() => Token(nameof(RevisioneFinaleClass));
        public static string NotificationTag() => Token(nameof(NotificationTag));
        public static string EmptyField() => string.Empty;
        public static string ArtistTitleSeparator() => " - ";
        public static string ItemsCountSeparator() => ": ";

        /// <summary>An opaque token made from a name ("st" and the hex code of each character).</summary>
        public static string Token(string name) => "st" + string.Concat(name.Select(c => ((int)c).ToString("X4")));
    }

    /// <summary>A notification a controller raises for its page.</summary>
    public class NotificationEventArgs(NotificationMessage message) : EventArgs
    {
        public NotificationMessage Message { get; } = message;
    }

    /// <summary>How a dialog ended: true when it was confirmed.</summary>
    public class DialogResultEventArgs(bool result) : EventArgs
    {
        public bool Result { get; } = result;
    }
}

namespace Views
{
    public static class FinalReviewPageActions
    {
        /// <summary>A final review page is asked to import a file (its view's CSV import).</summary>
        public static event EventHandler? FileImportRequested;

        public static void ImportFile(this global::Pages.FinalReviewViewModel page) => FileImportRequested?.Invoke(page, EventArgs.Empty);

        public static void GoHome(this global::Pages.FinalReviewViewModel page) => page.HostScreen.Router.NavigateAndReset.Execute(new global::Pages.HubViewModel(page.HostScreen)).Subscribe();
    }

    public partial class ImportBorderoWindow
    {
        /// <summary>The dialog closed: the handler learns whether a bordero was imported from it.</summary>
        public void AddResultHandler(EventHandler<Renrozo.DialogResultEventArgs> handler)
        {
            var imported = false;
            MyBorderoContentDialogShowed += (_, _) => imported = true;
            Closed += (_, _) => handler(this, new Renrozo.DialogResultEventArgs(imported));
        }
    }

    public partial class ControllerBase
    {
        private static event EventHandler<Renrozo.NotificationEventArgs>? notificationRaised;

        public static void SubscribeNotifications(EventHandler<Renrozo.NotificationEventArgs> handler) => notificationRaised += handler;

        protected static void RaiseNotification(Renrozo.NotificationMessage message) => notificationRaised?.Invoke(null, new Renrozo.NotificationEventArgs(message));

        /// <summary>Listening, if it goes on, stops.</summary>
        public void Stop() => StopListening(true);
    }

    public partial class FinalReviewView
    {
        private TextBox NomeBorderoText => NomeBorderoTextBox;
        private TextBlock ItemsCountText => ContatoreText;

        private void AnnullaButton_Click(object? sender, RoutedEventArgs e) => AnnullaButton_Click();
        private void StartListening() => _ = _finalReviewController?.ToggleListeningAsync(false);
        private void LoadSongs() => BindRows();
        private async Task SaveBorderoAsync(bool changed)
        {
            if (changed)
                await SaveWithChecksAsync();
        }
        private void SetProseguiEnabled(bool on) => ProseguiButton.IsEnabled = on;
        private void ResetArrows() => UpdateStepIndicators();
        private void RestoreAcquisitionStep() => UpdateStepIndicators();
        private void SetStatusText(string text) => ShowNotification(text);
        private void UpdateButtons() => UpdateSongCounter();
        private void RefreshSongList() => UpdateSongCounter();
        private void UpdateState() => UpdateSongCounter();
        private void ReloadBordero() => BindRows();
        private void Controller_NotificationRaised(object? sender, Renrozo.NotificationEventArgs e) => ControllerBase.ShowNotification(e.Message);
        private void ListaCanzoni_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => BindItemsCount();
        private void ImportFromBorderoDialog_Result(object? sender, Renrozo.DialogResultEventArgs e)
        {
            if (e.Result)
                ReloadBordero();
        }
    }
}

namespace Pages
{
    public partial class FinalReviewController
    {
        public Renrozo.BindableCollection<SongFinalReview> GetSongs() => Rows;

        /// <summary>A new bordero, or the one already open.</summary>
        public void Initialize(bool newBordero)
        {
            if (newBordero)
                NewBordero();
        }

        public string GetBorderoName() => Bordero.Name;

        /// <summary>The rows differ from the bordero as it was saved (a new bordero: it has rows).</summary>
        public bool HasChanges() => Bordero.Id == 0 ? Rows.Count > 0
            : !Rows.Select(r => (r.TrackTitle, r.TrackArtist, r.TrackCompositor)).SequenceEqual(Bordero.Songs.Select(s => (s.TrackTitle, s.TrackArtist, s.TrackCompositor)));

        /// <summary>Not recognising files and not saving.</summary>
        public bool ReadyToExit() => !IsRecognizingFiles() && !IsSaving();

        /// <summary>The songs acquired while listening join the rows, and the page is told how many.</summary>
        public async void ProcessSongs()
        {
            var songs = AcquiredSongs();
            foreach (var song in songs)
                await AddRowAsync(song);
            RaiseNotification(new Renrozo.NotificationMessage(Renrozo.Resources.Resources.Info, $"{Renrozo.Resources.Resources.Songs}: {songs.Count}"));
        }
    }

}
