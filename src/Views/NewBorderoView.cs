using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Renrozo;
using Renrozo.Views;
using ReactiveUI.Avalonia;

namespace Views;

/// <summary>
/// The song acquisition page: the listen button starts and stops listening, the recognised songs
/// show as they come, and when listening stops the page goes on to the final review with them;
/// files can be chosen or dropped, and a bordero can be begun by hand.
/// </summary>
public partial class NewBorderoView : ReactiveUserControl<global::Pages.NewBorderoViewModel>
{
    private VolumeWarningWindow? _volumeWarning;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        _newBorderoController = new global::Pages.NewBorderoController();
        _newBorderoController.NewBordero();
        _newBorderoController.AddSongRecognisedHandler(new EventHandler<global::Models.AcquiredSong>(OnSongRecognized));
        _newBorderoController.ListeningFailed += OnCaptureFailed;
        ControllerBase.AddPageModeHandler(new EventHandler<global::Models.PageModeEventArgs>(OnPageModeChanged));
        ControllerBase.AddProfileChangedHandler(new EventHandler(OnProfileChanged));
        DataContextChanged += (_, _) =>
        {
            if (_dataContext != null)
                _dataContext.NavigatedFrom += OnPageLeft;
        };
        EnableDragDrop();
        // The buttons' handlers are attached there, once.
        _ = OnAppModeChangedAsync(global::Models.AcquisitionMode.뙠);
    }

    // Click handlers of the page's buttons.
    private async void RenrozoButton_Click(object? sender, RoutedEventArgs e) => await ToggleListeningAsync();

    private async void ScegliFileButton_Click(object? sender, RoutedEventArgs e) => await ChooseFilesAsync();

    private async void InserisciManualeButton_Click(object? sender, RoutedEventArgs e) => await ChangeAppModeAsync();

    private async void DownloadButton_Click(object? sender, RoutedEventArgs e) => await OpenBorderoDialogAsync();

    /// <summary>The page is left: its handlers go and the controller is released.</summary>
    private void OnPageLeft(object? sender, EventArgs e) => OnClosed(e);

    // The volume warning and the unrecognised files are shown only by a page on the screen.
    protected override void OnAttachedToVisualTree(global::Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        ControllerBase.VolumeWarning += OnVolumeWarning;
        ControllerBase.FilesRecognised += OnFilesRecognised;
    }

    protected override void OnDetachedFromVisualTree(global::Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        ControllerBase.VolumeWarning -= OnVolumeWarning;
        ControllerBase.FilesRecognised -= OnFilesRecognised;
    }

    /// <summary>The signed-in user's profile changed: the controls follow the plan.</summary>
    private async void OnProfileChanged(object? sender, EventArgs e) => await OnAppModeChangedAsync(global::Models.AcquisitionMode.뙠);

    /// <summary>The capture device failed: listening stops.</summary>
    private async void OnCaptureFailed(object? sender, EventArgs e) => await Dispatcher.UIThread.InvokeAsync(StopAndResetAsync);

    /// <summary>The device-history window was closed.</summary>
    private void OnDeviceHistoryClosed(object? sender, EventArgs e) => EnableDragDrop();

    /// <summary>
    /// A device and a period were chosen in the device-history window: the songs it recognised
    /// then go on to the final review, or the page tells that there were none.
    /// </summary>
    private async void OnDeviceHistoryChosen(object? sender, global::Models.DeviceHistoryRequest period)
    {
        var songs = await _newBorderoController!.DownloadAsync(period);
        if (songs.Count == 0)
            DialogOpener.Open(new PageMessageWindow(Renrozo.Resources.Resources.NoTracksForPeriod, Renrozo.Resources.Resources.Ok));
        else
            _dataContext?.GoToFinalReview(songs);
    }

    private void OnListeningTick(object? sender, global::Models.ListeningTickEventArgs tick) => OnUpdateBillingTime(sender, tick);

    private async void OnPageModeChanged(object? sender, global::Models.PageModeEventArgs mode) => await OnAppModeChangedAsync(mode.Mode());

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        e.DragEffects = e.DataTransfer.TryGetFiles() is { Length: > 0 } ? DragDropEffects.Copy : DragDropEffects.None;
    }

    /// <summary>A song was recognised: the page tells the last one and how many there are.</summary>
    private async void OnSongRecognized(object? sender, global::Models.AcquiredSong? song)
    {
        if (song == null)
            return;
        await SetRecognitionTextVisibleAsync(true);
        await Dispatcher.UIThread.InvokeAsync(() =>
            _recognitionText.Text = $"{Renrozo.Resources.Resources.RecognitionInProgress} {_newBorderoController?.GetAcquiredSongs().Count}: {song.TrackTitle} - {song.TrackArtist}");
    }

    private void OnVolumeWarning(object? sender, double average) => Dispatcher.UIThread.Post(() =>
    {
        if (_volumeWarning != null || _newBorderoController?.IsCapturing() != true)
            return;
        _volumeWarning = new VolumeWarningWindow(average);
        _volumeWarning.Closed += (_, _) => _volumeWarning = null;
        DialogOpener.Open(_volumeWarning);
    });

    /// <summary>
    /// The chosen files have been recognised: those nothing was recognised in open the
    /// unrecognised-songs window, where their songs are completed (the composer looked up in the
    /// backend) and added to the bordero, or discarded; then the page goes on to the final review.
    /// </summary>
    private void OnFilesRecognised(object? sender, List<string> unrecognised) => Dispatcher.UIThread.Post(() =>
    {
        if (unrecognised.Count == 0)
        {
            GoOnToFinalReview();
            return;
        }
        var window = new NotRecognizedSongsWindow(unrecognised);
        window.ClosedEvent += (_, songs) =>
        {
            foreach (var song in songs)
                ControllerBase.AddSong(song);
            Dispatcher.UIThread.Post(GoOnToFinalReview);
        };
        DialogOpener.Open(window);
    });

    /// <summary>Songs taken from files go on to the final review, unless listening goes on.</summary>
    private void GoOnToFinalReview()
    {
        if (_newBorderoController is { } controller && !controller.IsCapturing() && controller.GetAcquiredSongs().Count > 0)
            _dataContext?.GoToFinalReview(FinalReviewMode.똜);
    }

    /// <summary>Starts listening; the button and its ring show it.</summary>
    private async Task StartListeningAsync()
    {
        if (_newBorderoController == null || !await _newBorderoController.StartNewListeningAsync())
            return;
        StartRenrozoListeningAnimation();
        CliccaPerAnalizzareText.Text = Renrozo.Resources.Resources.StopListening;
        _ = FollowListeningTimeAsync();
    }

    /// <summary>Stops listening and goes on to the final review with the songs recognised.</summary>
    private async Task StopListeningAsync()
    {
        if (_newBorderoController == null)
            return;
        _newBorderoController.EndListening(true);
        await Dispatcher.UIThread.InvokeAsync(ShowStartListening);
        if (_newBorderoController.GetAcquiredSongs().Count > 0)
            _dataContext?.GoToFinalReview(FinalReviewMode.똜);
    }

    private async Task FollowListeningTimeAsync()
    {
        if (_newBorderoController?.IsListeningLive() != true)
            return;
        ControllerBase.AddListeningTickHandler(new EventHandler<global::Models.ListeningTickEventArgs>(OnListeningTick));
        await Task.Run(CountListeningTimeAsync);
        ControllerBase.RemoveListeningTickHandler(new EventHandler<global::Models.ListeningTickEventArgs>(OnListeningTick));
    }

    /// <summary>Reads the chosen or dropped files and sends them for recognition.</summary>
    private Task RecognizeFilesAsync(IEnumerable<string> files) => ImportFilesAsync(files.ToList());

    /// <summary>
    /// Playlists (.m3u, .m3u8, .iss, .xspf) become the audio files they name, and a CSV playlist's
    /// rows join the bordero once its columns are mapped; files that are not on
    /// the disk are shown in the missing-files window, where they can be found or left out, and a
    /// cancel there stops the whole choice. The rest goes to recognition.
    /// </summary>
    private async Task ExpandPlaylistsAsync(bool recognise, List<string> files, List<string> notFound)
    {
        files = Renrozo.Desktop.M3uPlaylistReader.ResolvePlaylistFiles(files, Globals.AudioExtensions, out var notInM3u);
        files = Renrozo.Desktop.XmlPlaylistReader.ResolvePlaylistFiles(files, Globals.AudioExtensions, out var notInXml);
        var missing = notFound.Concat(notInM3u).Concat(notInXml).Distinct().ToList();
        if (missing.Count > 0)
        {
            var cancelled = false;
            var window = new MissingFilesWindow(missing);
            window.CancelButtonClickEvent += (_, _) => cancelled = true;
            window.ClosedEvent += (_, found) => files.AddRange(found);
            var closed = window.WaitForCloseAsync();
            DialogOpener.Open(window);
            await closed;
            if (cancelled)
                return;
        }
        // CSV playlists go through the field-mapping window, one after another.
        foreach (var playlist in files.Where(f => f.EndsWith(StaticValues.csvFileExtension, StringComparison.InvariantCultureIgnoreCase)).ToList())
        {
            files.Remove(playlist);
            var mapping = new Renrozo.Windows.LanguageConfigWindow(playlist);
            global::Models.PlaylistImportEventArgs? fields = null;
            mapping.PrimaryButtonClick += (_, chosen) => fields = chosen;
            var closed = new TaskCompletionSource();
            mapping.Closed += (_, _) => closed.TrySetResult();
            DialogOpener.Open(mapping);
            await closed.Task;
            if (fields != null && _newBorderoController != null)
                await _newBorderoController.ImportPlaylistAsync(fields);
        }
        if (files.Count == 0)
            GoOnToFinalReview();
        if (recognise && files.Count > 0 && _newBorderoController != null)
        {
            await SetRecognitionTextVisibleAsync(true);
            _recognitionText.Text = Renrozo.Resources.Resources.RecognitionInProgress;
            await _newBorderoController.RecognizeFileListAsync(files);
        }
    }

    /// <summary>Shows the prompt that fits the plan and the listening state.</summary>
    private async Task ShowPromptAsync(bool reset)
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            var listening = _newBorderoController?.IsCapturing() == true;
            CliccaPerAnalizzareText.Text = listening ? Renrozo.Resources.Resources.StopListening : Renrozo.Resources.Resources.StartListening;
            if (reset)
                StopHintTextAnimation();
        });
    }

    /// <summary>Attaches the buttons' handlers once.</summary>
    private void AttachHandlers() => ResetListenButtonText();

    /// <summary>Stops listening first when a dialog is to open over the page.</summary>
    private async Task StopListeningForDialogAsync()
    {
        if (_newBorderoController?.IsCapturing() == true)
            await StopListeningAsync();
    }

    private Task StartInserisciManualeAnimationAsync()
    {
        StartInserisciManualeAnimation();
        return Task.CompletedTask;
    }

    private Task HideRecognitionTextAsync() => SetRecognitionTextVisibleAsync(false);

    private void StopInserisciAndDownloadAnimations()
    {
        StopInserisciManualeAnimation();
        StopDownloadAnimation();
    }

    private void ShowStartListening()
    {
        StopRenrozoListeningAnimation();
        CliccaPerAnalizzareText.Text = Renrozo.Resources.Resources.StartListening;
    }

    private void SetStartListeningText() => CliccaPerAnalizzareText.Text = Renrozo.Resources.Resources.StartListening;

    private void ResetAnimationsAndDisableDragDrop()
    {
        ResetAnimations();
        DisableDragDrop();
    }

    private Task CountListeningTimeAsync() => _newBorderoController?.CountListeningTimeAsync() ?? Task.CompletedTask;

    private void StopListeningAndCapture() => _newBorderoController?.EndListening(true);
}
