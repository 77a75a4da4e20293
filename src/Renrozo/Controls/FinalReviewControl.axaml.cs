/*
 * Helper logic for an Avalonia song-review control. It sizes the grid and song list to the window,
 * and it removes, edits and saves songs through a shared, nullable _finalReviewController. It also
 * refreshes the count label and the export buttons, and shows or hides the check mark depending on
 * the controller's importing, listening and exporting flags. It switches recognition controls by
 * app mode, subscription and network state. Two flags carry state between calls:
 * _isScrollViewerEnabled decides whether newly added songs are scrolled into view, and
 * _wasListeningBeforeAppModeChanged lets listening resume after a switch back from main mode.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Input;
using Avalonia.VisualTree;
using Renrozo.Core;
using Renrozo.Models;
using Renrozo.Resources;
using Renrozo.SongRecognizer;
using ReactiveUI.Avalonia;

namespace Renrozo.Controls;

public partial class FinalReviewControl : ReactiveUserControl<App.FinalReviewVM>
{
    /// <summary>
    /// Subtracts fixed margins from the given size. For an 800x600 size, MainGrid becomes 650x580
    /// and the list becomes 610x392. The list keeps its previous size on any axis where the result
    /// would not be positive, and the stack panel is capped at the list's width.
    /// </summary>
    private void ResizeLayout(Size size)
    {
        MainGrid.Height = size.Height - 20;
        MainGrid.Width = size.Width - 150;
        if (MainGrid.Height - 188 > 0)
        {
            ListaCanzoni.Height = MainGrid.Height - 188;
        }
        if (MainGrid.Width - 40 > 0)
        {
            ListaCanzoni.Width = MainGrid.Width - 40;
        }
        DataBorderoStackPanel.MaxWidth = ListaCanzoni.Width;
    }

    /// <summary>
    /// Only Cancel or Delete remove a song. A selected item that is not a SongItem is passed on as
    /// null.
    /// </summary>
    private async Task RemoveSelectedSongOnKeyAsync(KeyEventArgs e)
    {
        var isRemoveKey = e.Key == Key.Cancel || e.Key == Key.Delete;
        if (!isRemoveKey || _finalReviewController == null)
            return;
        await _finalReviewController.RemoveSongAsync(ListaCanzoni.SelectedItem as SongItem);
    }

    private async Task RemoveTappedSongAsync(TappedEventArgs e)
    {
        // Set before the null check, so a tap re-enables auto-scrolling to added songs even when
        // there is no controller.
        _isScrollViewerEnabled = true;
        if (_finalReviewController == null)
            return;
        await _finalReviewController.RemoveSongAsync((e.Source as Image)?.DataContext as SongItem);
    }

    /// <summary>
    /// Copies the three edited fields, then calls Refresh so the bound row shows the new values.
    /// </summary>
    private static void ApplySongEdit(SongItem song, SongEditedEventArgs e)
    {
        song.TrackArtist = e.Artist;
        song.TrackTitle = e.Title;
        song.TrackCompositor = e.Compositor;
        song.Refresh();
    }

    /// <summary>
    /// count is the new total supplied by the caller. Export buttons and the check mark are touched
    /// only when the controller is not exporting, listening or importing.
    /// </summary>
    private void ApplyItemsChanged(NotifyCollectionChangedEventArgs e, int count)
    {
        if (_isScrollViewerEnabled && e.NewItems != null && e.NewItems.Count > 0)
        {
            ListaCanzoni.ScrollIntoView(e.NewItems[0], null);
        }
        if (_finalReviewController != null && !_finalReviewController.IsExporting &&
            !_finalReviewController.IsListening && !_finalReviewController.IsImporting)
        {
            RefreshExportButtons();
            if (count == 0)
            {
                SetCheckMarkVisibility(false);
            }
        }
        ItemsCountText.Text = string.Concat(Renrozo.Resources.Resources.Songs, UiStrings.CountSeparator, count.ToString());
        // Clearing the classes first leaves exactly one count class: 501 songs gets the too-many
        // class, and 500 gets the normal one.
        ItemsCountText.Classes.Clear();
        if (count > 500)
        {
            ItemsCountText.Classes.Add(UiStrings.TooManySongsClass);
            return;
        }
        ItemsCountText.Classes.Add(UiStrings.SongCountClass);
    }

    /// <summary>
    /// The check mark is shown only when inProgress and all three controller flags are false. Any
    /// exception is ignored, so the mark keeps its last state.
    /// </summary>
    private void ApplyProgressState(bool inProgress)
    {
        if (_finalReviewController == null)
            return;
        try
        {
            if (inProgress || _finalReviewController.IsImporting || _finalReviewController.IsListening ||
                _finalReviewController.IsExporting)
            {
                SetCheckMarkVisibility(false);
            }
            else if (!_finalReviewController.IsImporting && !_finalReviewController.IsListening &&
                     !_finalReviewController.IsExporting)
            {
                SetCheckMarkVisibility(true);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Selecting a row stops auto-scrolling. Only the first deselected item is handled, and only if
    /// it is still in Songs.
    /// </summary>
    private async Task HandleSelectionChangedAsync(SelectionChangedEventArgs e)
    {
        try
        {
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                _isScrollViewerEnabled = false;
            }
            if (e.RemovedItems == null || e.RemovedItems.Count <= 0 || _finalReviewController == null ||
                !_finalReviewController.Songs.Contains(e.RemovedItems[0]))
                return;
            // Empty placeholder rows are dropped when the user leaves them rather than saved.
            if ((e.RemovedItems[0] as SongItem).IsEmpty)
            {
                _finalReviewController?.Songs.Remove(e.RemovedItems[0] as SongItem);
                return;
            }
            if (_finalReviewController != null)
            {
                // Non-empty rows are saved on the thread pool once the user moves to another row.
                await Task.Run(() => _finalReviewController.UpdateSongAsync(e.RemovedItems[0] as SongItem));
            }
        }
        catch
        {
        }
    }

    private void OpenEditSongsWindow(EditSongsRequestedEventArgs e)
    {
        // Shown non-modally; OnSongEditorClosed is subscribed before showing so the close is not
        // missed.
        var window = new EditSongsWindow(e.Songs);
        window.ClosedEvent += OnSongEditorClosed;
        WindowManager.Show(window, false, null, false);
    }

    private Task<bool>? UpdateSongAsync(SongItem song)
    {
        // Returns null instead of a task when there is no controller.
        return _finalReviewController?.UpdateSongAsync(song);
    }

    private static void NotifyRecognizedSong(RecognizedSong songRecognized)
    {
        // Only non-empty live-mode recognitions raise a notification, formatted as artist,
        // separator, title.
        if (!songRecognized.IsEmpty && songRecognized.Mode == RecognitionMode.Live)
        {
            AppController.ShowNotification(new AppNotification(Renrozo.Resources.Resources.LastRecognizedSong,
                songRecognized.TrackArtist + UiStrings.ArtistTitleSeparator + songRecognized.TrackTitle,
                Icons.Renrozo, NotificationType.Information, null, null, null));
        }
    }

    private static DragDropEffects SetCopyEffect(DragEventArgs e)
    {
        // The assignment expression both sets the drag effect and returns Copy.
        return e.DragEffects = DragDropEffects.Copy;
    }

    private async Task ImportDroppedFilesAsync(IEnumerable<string> dragged)
    {
        try
        {
            await ImportFilesAsync(dragged);
            // Export buttons are refreshed only when idle. Because of the empty catch, a failed
            // import leaves them untouched.
            if (_finalReviewController != null && !_finalReviewController.IsExporting &&
                !_finalReviewController.IsListening && !_finalReviewController.IsImporting)
            {
                RefreshExportButtons();
            }
        }
        catch
        {
        }
    }

    private static void UpdateRowSiaeLoadingClass(DataGridRowEventArgs e)
    {
        var row = e.Row;
        if (row?.DataContext is not SongItem song)
            return;
        // The fifth realized cell is treated as the SIAE column. Rows with fewer than five
        // realized cells are skipped.
        var cells = row.GetVisualDescendants().OfType<DataGridCell>().ToList();
        if (cells.Count < 5)
            return;
        var siaeCell = cells[4];
        if (song.IsGettingSiaeData)
        {
            // Contains checks keep adding and removing idempotent across repeated row-loading
            // events.
            if (!siaeCell.Classes.Contains(UiStrings.SiaeLoadingClass))
            {
                siaeCell.Classes.Add(UiStrings.SiaeLoadingClass);
            }
        }
        else if (siaeCell.Classes.Contains(UiStrings.SiaeLoadingClass))
        {
            siaeCell.Classes.Remove(UiStrings.SiaeLoadingClass);
        }
    }

    private void AnimateAudioLevel(AudioLevelEventArgs args)
    {
        if (AnimazioneLogoEllipse == null)
            return;
        try
        {
            // Scales the reported level by 1.3. Animation errors are ignored so audio events
            // cannot disrupt the view.
            AnimatedGridBlobHelper.Animate(AnimazioneLogoEllipse, args.Level, 1.3);
        }
        catch
        {
        }
    }

    private void ClearEditedSong()
    {
        _finalReviewController?.SetEditingContext(null);
    }

    /// <summary>
    /// Saves songs one after another with a 50 ms pause between them, and stops early if the
    /// controller becomes null.
    /// </summary>
    private async Task UpdateEditedSongsAsync(List<SongItem> songs)
    {
        foreach (var song in songs)
        {
            if (_finalReviewController == null)
                break;
            await _finalReviewController.UpdateSongAsync(song);
            await Task.Delay(50);
        }
    }

    private void RefreshSongs()
    {
        _finalReviewController.RefreshSongs();
    }

    private void ApplyListeningToolTip(string tip)
    {
        // A new ToolTip is built on each call and replaces the button's previous tip.
        var tooltip = new ToolTip();
        tooltip.Content = tip;
        ToolTip.SetTip(RenrozoButton, tooltip);
    }

    private void StopListeningCore(bool stopContinuouslyRecording)
    {
        _finalReviewController.StopListening(stopContinuouslyRecording);
    }

    /// <summary>
    /// Undoes the listening UI. Unsubscribing from SongRecognized ends further recognition
    /// notifications, and the selection is cleared before the stop notification is shown.
    /// </summary>
    private void ApplyListeningStopped()
    {
        AnimatedGridBlobHelper.Reset(AnimazioneLogoEllipse);
        ChangeState();
        SetListeningToolTip(Renrozo.Resources.Resources.StartListening);
        if (!_finalReviewController.IsExporting && !_finalReviewController.IsImporting)
        {
            RefreshExportButtons();
        }
        NomeBorderoText.IsEnabled = true;
        if (_finalReviewController != null)
        {
            _finalReviewController.SongRecognized -= OnSongRecognized;
        }
        ListaCanzoni.SelectedItem = null;
        AppController.ShowNotification(new AppNotification(Renrozo.Resources.Resources.LiveRecognition,
            Renrozo.Resources.Resources.ListeningStopped, Icons.Renrozo, NotificationType.Information, null, null, null));
    }

    private async Task ApplyAppModeAsync(AppMode appMode)
    {
        var subscription = _finalReviewController.SubscriptionType;
        if (_finalReviewController != null && !_finalReviewController.IsListening)
        {
            ResetListeningView();
        }
        // In v1 mode with the service available and any subscription, imports are enabled. The
        // live button is enabled only for AbbonamentoLive, and listening restarts if it was
        // interrupted by main mode. v1 without service or subscription changes nothing further.
        if (_finalReviewController.IsServiceAvailable && appMode == AppMode.v1 &&
            subscription != SubscriptionType.None)
        {
            if (subscription == SubscriptionType.AbbonamentoLive)
            {
                RenrozoButton.IsEnabled = true;
                if (_finalReviewController != null && !_finalReviewController.IsListening)
                {
                    ChangeState();
                }
            }
            else
                RenrozoButton.IsEnabled = false;
            AnimazioneLogoEllipse.IsVisible = true;
            ImportaFileButton.IsEnabled = true;
            ShowRecognitionControls();

            if (_wasListeningBeforeAppModeChanged)
            {
                await StartStopListeningButton();
            }
        }
        else if (appMode == AppMode.main)
        {
            RenrozoButton.IsEnabled = false;
            AnimazioneLogoEllipse.IsVisible = false;
            ImportaFileButton.IsEnabled = false;
            HideIcons();
            if (_finalReviewController != null && _finalReviewController.IsListening)
            {
                _wasListeningBeforeAppModeChanged = true;
                AppController.AudioLevelChanged -= OnAudioLevelChanged;
                _finalReviewController.StopListening(false);
            }
            else
            {
                _wasListeningBeforeAppModeChanged = false;
            }
            AppController.AudioLevelChanged -= OnAudioLevelChanged;
            if (_finalReviewController != null)
            {
                // In main mode the check mark simply mirrors service availability.
                if (!_finalReviewController.IsServiceAvailable)
                {
                    SetCheckMarkVisibility(false);
                }
                else if (_finalReviewController.IsServiceAvailable)
                {
                    SetCheckMarkVisibility(true);
                }
            }
        }
    }

    /// <summary>
    /// When the network is available the button follows enableState; when it is not, the button is
    /// forced off. The property is written only when it actually changes.
    /// </summary>
    private void ApplyNetworkState(bool isNetworkAvailable, bool enableState)
    {
        if (isNetworkAvailable)
        {
            if (ProseguiButton.IsEnabled != enableState)
            {
                ProseguiButton.IsEnabled = enableState;
            }
        }
        else if (ProseguiButton.IsEnabled)
        {
            ProseguiButton.IsEnabled = false;
        }
    }
}
