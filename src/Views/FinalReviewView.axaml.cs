/*
 * Code-behind for a review page that accepts dropped files and manages the page's event
 * subscriptions. A drop is sorted into one of three paths: playlist files (matched by extension)
 * go to recognition, after a prompt when the detailed view is on. A music-folder or folder drop
 * opens the bordero import, and otherwise an existing file goes to the main window's recognizer.
 * When the page is being left, OnNavigatingFrom drops the controller handlers and hands back a
 * save task. OnNavigatedFrom then removes the remaining handlers, disposes the size subscription
 * and releases the controller before clearing it.
 */
using Pages;
using Models;
using Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.Input;
using ReactiveUI.Avalonia;
using Renrozo.Resources;
using Window = Avalonia.Controls.Window;
using Task = System.Threading.Tasks.Task;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.VisualTree;
using Avalonia.Styling;
using MainWindow = Renrozo.MainWindow;

namespace Views;

/// <summary>
/// Interactive UI componente corresponding to the Main Page
/// </summary>
public partial class FinalReviewView : ReactiveUserControl<global::Pages.FinalReviewViewModel>
{

    #region Declarations

    /// <summary>
    /// OnNavigatedFrom disposes this without a null check, so it must be assigned before that
    /// handler runs.
    /// </summary>
    IDisposable _sizeChangedDisposable;

    ImportBorderoWindow _importFromBorderoContentDialog;

    global::Pages.FinalReviewController _finalReviewController;

    bool _wasListeningBeforeAppModeChanged = false;

    #endregion Declarations

    #region Properties

    /// <summary>
    /// Yields null when DataContext is not a FinalReviewViewModel, because `as` does not throw on a
    /// type mismatch.
    /// </summary>
    global::Pages.FinalReviewViewModel _dataContext => DataContext as global::Pages.FinalReviewViewModel;

    /// <summary>
    /// Evaluated on every read, so it throws once OnNavigatedFrom has set _finalReviewController to
    /// null.
    /// </summary>
    public bool IsDetailedViewInFinalReviewEnabled { get => _finalReviewController.DetailedViewOff(); }

    #endregion Properties

    #region Constructors

    public FinalReviewView()
    {
        InitializeComponent(true);
    }

    #endregion Constructors

    #region Methods

    private void ShowUploadConfirmation()
    {
        PageMessageWindow confirmMessageBox = new(Renrozo.Resources.Resources.ConfirmSongListBeforeUploadToSiae, Renrozo.Resources.Resources.Continue, Renrozo.Resources.Resources.Cancel);
        // OnUploadConfirmed is bound to the primary (Continue) button only; Cancel has no handler
        // here.
        confirmMessageBox.OnPrimary(OnUploadConfirmed);
        global::Views.DialogOpener.Open(confirmMessageBox, false, null, false);
    }

    private void OnScrollViewerDisabled(object? sender, RoutedEventArgs e)
    {
        // The flag is cleared first so that UpdateSongCounter, queued on the UI thread, runs after
        // the disabled state is recorded.
        _isScrollViewerEnabled = false;
        Dispatcher.UIThread.InvokeAsync(UpdateSongCounter);
    }

    protected override async void OnInitialized()
    {
        base.OnInitialized();

        // With no main window yet, the legacy-file check is awaited first, so the window is shown
        // only after it completes.
        if (MainWindow.Instance == null)
        {
            await Initializing.CheckingForElaborateLegacyFilesOfSiaeSocietiesAsync();
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(new MainWindow().Show);
        }
    }

    private void OnNavigatingFrom(object sender, global::Views.NavigationEvent e)
    {
        // Unsubscribing itself makes this handler run at most once per subscription.
        _dataContext.NavigatingFrom -= OnNavigatingFrom;

        if (_finalReviewController != null)
        {
            _finalReviewController.RemoveRowChangedHandler(new EventHandler<global::Models.RowChangedEventArgs>(OnRowChanged));
            _finalReviewController.RemoveSongRecognisedHandler(new EventHandler<global::Models.AcquiredSong>(OnSongRecognized));
            _finalReviewController.RemoveBusyChangedHandler(new EventHandler<bool>(OnBusyChanged));
        }

        // The save task goes back through the event args rather than being awaited here, so the
        // raiser of the event decides when to await it.
        e.TaskToExecute = SaveBeforeLeavingAsync();
    }

    private void OnNavigatedFrom(object sender, EventArgs e)
    {
        _dataContext.NavigatedFrom -= OnNavigatedFrom;

        global::Views.ControllerBase.RemoveProfileChangedHandler(new EventHandler(OnProfileChanged));

        // The swallowed exception covers an ItemsSource that is not a RowCollection, where the
        // cast gives null; the rest of the cleanup still runs.
        try { (ListaCanzoni.ItemsSource as global::Models.RowCollection<global::Models.FinalReviewRow>).CollectionChanged -= OnRowsChanged; } catch { }

        _finalReviewController.SongsChanged -= OnSongsChanged;

        global::Views.ControllerBase.RemovePageModeHandler(new EventHandler<global::Models.PageModeEventArgs>(OnPageModeChanged));
        global::Views.ControllerBase.RemoveListeningTickHandler(new EventHandler<global::Models.ListeningTickEventArgs>(OnPageNavigatedFrom));

        _sizeChangedDisposable.Dispose();
        // Release and StopListeningWithPage run before the field is nulled, because they need the
        // live controller.
        _finalReviewController.Release();
        _finalReviewController.StopListeningWithPage();
        _finalReviewController = null;
    }

    void OnFilesDropped(object? sender, DragEventArgs e)
    {
        e.Handled = true;
        // TryGetFiles can return null, which becomes an empty list. The Select is lazy and is
        // re-enumerated on each later use.
        var dragged = (e.DataTransfer.TryGetFiles() ?? []).Select(f => f.Path.ToString());

        // The background task immediately hops back to the UI thread and is discarded, so its
        // exceptions are not observed here.
        _ = Task.Run(async () =>
        {
            // The comparer ignores case, so ".CSV" matches ".csv".
            var validExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                ".m3u8", ".plf", ".csv", ".xml", ".xls", ".xlsx"
            };

            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                // With no files in the drop, dragged is empty and nothing is imported.
                var playlistFiles = dragged.Where(file => validExtensions.Contains(Path.GetExtension(file))).ToList();
                // For example, dropping "a.mp3" and "b.csv" yields one playlist file, so the
                // folder and single-file branches below are skipped.
                var hasPendingWork = playlistFiles.Any();

                if (!hasPendingWork)
                {
                    if (dragged.Contains(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic))
                        || FolderDrop.IsFolder(dragged))
                    {
                        ImportaDaBorderoButton_Click(this, default);
                        return;
                    }
                    else if (dragged.Any(File.Exists))
                    {
                        // Only the first dragged path is passed on, even when a later path is the
                        // one that exists.
                        await MainWindow.Instance.DroppedFilesRecognizer.RecognizeAsync(FileSiaeHelpers.ToLocalPaths(dragged.First()));
                        return;
                    }
                }

                if (hasPendingWork && IsDetailedViewInFinalReviewEnabled)
                {
                    // A true result means the user canceled, and no recognition follows.
                    var importFilesCanceled = await AcceptsPlaylistDropAsync(dragged);

                    if (importFilesCanceled) return;
                }

                // Reached for playlist drops and for drops matching no earlier branch; all dragged
                // paths are passed, not only the playlist files.
                await RecognizeDroppedFilesAsync(dragged);
            });
        });
    }

    void EnableFilesDrop()
    {
        Avalonia.Input.DragDrop.SetAllowDrop(this, true);
        AddHandler(Avalonia.Input.DragDrop.DropEvent, OnFilesDropped);
        AddHandler(Avalonia.Input.DragDrop.DragOverEvent, OnDragOver);
    }

    void DisableFilesDrop()
    {
        Avalonia.Input.DragDrop.SetAllowDrop(this, false);
        RemoveHandler(Avalonia.Input.DragDrop.DropEvent, OnFilesDropped);
        RemoveHandler(Avalonia.Input.DragDrop.DragOverEvent, OnDragOver);
    }

    private bool _isScrollViewerEnabled = true;

    private void OnSongsDialogCreated(object? sender, BorderoSongsDialog dialog)
    {
        dialog.ExportSongsRequested += OnSongsImported;
        dialog.GoBackRequested += OnGoBackRequested;
    }

    private void AddLogoAnimationClass()
    {
        // Adds the same class that RemoveLogoAnimationClass removes, so the two toggle one style
        // class.
        AnimazioneLogoEllipse.Classes.Add(a.xt.뙇똜());
    }

    private void RemoveLogoAnimationClass()
    {
        AnimazioneLogoEllipse.Classes.Remove(a.xt.뙇똜());
    }

    private void RemoveLogoHighlightClass()
    {
        AnimazioneLogoEllipse.Classes.Remove(a.xt.뙇뙍());
    }

    private void UpdateStepIndicators()
    {
        // Each Clear comes before its Add, so every element ends with exactly one class and loses
        // any earlier state class.
        Freccia1Polygon.Classes.Clear();
        Freccia1Polygon.Classes.Add(a.xt.뙇뙥());
        AcquisizioneBraniText.Classes.Clear();
        AcquisizioneBraniText.Classes.Add(a.xt.뙇똢());
        Freccia2Polygon.Classes.Clear();
        Freccia2Polygon.Classes.Add(a.xt.뙇똨());
        RevisioneFinaleText.Classes.Clear();
        RevisioneFinaleText.Classes.Add(a.xt.뙇똘());
    }

    #endregion Methods
}
