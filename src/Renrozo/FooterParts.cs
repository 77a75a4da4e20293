// The rest of Renrozo.Controls.FooterControl (Controls/FooterControl.axaml.cs): the final review's
// footer. Its controller is the final review's (BorderoReviewController = FinalReviewController), its dialog the
// program's message window (BorderWindow = MessageWindow).
global using BorderoReviewController = Pages.FinalReviewController;
global using BorderWindow = Renrozo.MessageWindow;
using Avalonia.Controls;
using ReactiveUI;

namespace Renrozo
{
    /// <summary>A countdown shown while the final review works: its text and whether it ends it.</summary>
    public class CountdownEventArgs(string text, bool finished) : EventArgs
    {
        public string Text { get; } = text;
        public bool Finished { get; } = finished;
    }

    public enum FinishValidationResult { Success, FoundCorrectableError, Empty }

    /// <summary>The artist suggestions of the footer; a reset asks for them again.</summary>
    public static class CopilotManager
    {
        public static event EventHandler? CopilotReset;

        public static void ResetCopilot() => CopilotReset?.Invoke(null, EventArgs.Empty);
    }

    public partial class MessageWindow
    {
        /// <summary>Raised with the number (1, 2) of the button that closed the window.</summary>
        public event EventHandler<int>? ClosedWithCommand;

        public static void ShowOverAllWindows(MessageWindow window)
        {
            window.PrimaryButtonClickEvent += (_, _) => window.ClosedWithCommand?.Invoke(window, 1);
            window.SecondaryButtonClickEvent += (_, _) => window.ClosedWithCommand?.Invoke(window, 2);
            window.Enqueue(true);
        }
    }
}

namespace Renrozo.ViewModels
{
    public class FooterViewModel : ReactiveObject
    {
        public bool PlayingPlaylist { get; set; }
        public string? Artist { get; set; }
        public bool FoundAlbums { get; set; }
        public string UniqueArtistsSingular { get; set; } = string.Empty;
        /// <summary>The artist's first song in the SIAE catalogue, as the album search found it.</summary>
        public Renrozo.Models.RecognizedTrack? FoundSong { get; set; }
    }
}

namespace Pages
{
    public partial class FinalReviewController
    {
        private static event EventHandler<bool>? statusChanged;

        /// <summary>Follows every final review's busy state (saving).</summary>
        public static void RegisterStatusHandler(EventHandler<bool> handler) => statusChanged += handler;

        /// <summary>The countdown's text shows as a notice.</summary>
        public void CountDownValidation(Renrozo.CountdownEventArgs e) =>
            ShowNotification(new Renrozo.NotificationMessage(Renrozo.Resources.Resources.Info, e.Text));

        /// <summary>Empty: nothing to save; a row lacking its title or authors: correctable.</summary>
        public Task<Renrozo.FinishValidationResult> FinishAndValidateBorderoAsync() => Task.FromResult(
            Rows.Count == 0 ? Renrozo.FinishValidationResult.Empty
            : IncompleteRows().Count > 0 ? Renrozo.FinishValidationResult.FoundCorrectableError
            : Renrozo.FinishValidationResult.Success);

        /// <summary>Saves what can be saved and stops listening.</summary>
        public async void SaveExit()
        {
            await SaveAsync();
            StopListening(true);
        }

        private bool listening;

        public bool IsListening() => listening;

        /// <summary>Starts listening, or stops it.</summary>
        public async Task ToggleListeningAsync(bool stop)
        {
            if (listening || stop)
                StopListening(true);
            listening = !listening && !stop && await StartListeningAsync();
        }
    }
}

namespace Renrozo.Controls
{
    public partial class FooterControl
    {
        private readonly BorderoReviewController? _finalReviewController;
        private readonly Button recordButton = new() { Name = "RecordButton", Content = Renrozo.Resources.Resources.StartListening };
        private readonly Button finishButton = new() { Name = "FinishButton", Content = Renrozo.Resources.Resources.Save };

        public FooterControl() : this(null) { }

        public FooterControl(BorderoReviewController? controller)
        {
            _finalReviewController = controller;
            ViewModel = new();
            recordButton.Click += async (_, _) => await StartStopRecording(false);
            finishButton.Click += (_, _) => FinishBordero();
            Content = new StackPanel { Orientation = global::Avalonia.Layout.Orientation.Horizontal, Spacing = 8, Children = { recordButton, finishButton } };
        }

        /// <summary>The removal was asked for: incomplete rows go; otherwise the review stays open to correct them.</summary>
        private void OnClosedWithCommand(object? sender, int button)
        {
            if (button == 2 && _finalReviewController != null)
                _finalReviewController.IncompleteRows().ForEach(_finalReviewController.Remove);
        }

        private void OnBorderoSaved() => finishButton.IsEnabled = false;

        private void OnReviewStatusChanged(object? sender, bool busy) => global::Avalonia.Threading.Dispatcher.UIThread.Post(() => finishButton.IsEnabled = !busy);

        private Task ToggleRecording(bool stopContinuouslyRecording) => _finalReviewController!.ToggleListeningAsync(stopContinuouslyRecording);

        private void UpdateRecordingButtons(bool stopContinuouslyRecording) =>
            recordButton.Content = _finalReviewController?.IsListening() == true ? Renrozo.Resources.Resources.StopListening : Renrozo.Resources.Resources.StartListening;

        /// <summary>The artist's songs in the SIAE catalogue (searched by name, titles left open).</summary>
        private async Task SearchAlbumsAsync() =>
            ViewModel!.FoundSong = await (Renrozo.UI.ViewModels.MainWindowViewModel.Soldaro ??= new()).LoadSongData(string.Empty, ViewModel.Artist!);
    }
}
