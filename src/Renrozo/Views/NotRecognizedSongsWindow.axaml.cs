/*
 * Shows a window that turns a list of source file paths into editable table rows one at a time.
 * When a row has an artist and a title but no composer, it fills in the composer through a dialog
 * controller. Opening the window posts the loading loop to the UI thread. After each added row the
 * loop waits on a semaphore that layout passes release, so rows appear one by one while the add
 * button stays disabled. Closing cancels the loop, builds the list of usable rows and hands it to
 * ClosedEvent subscribers; discarding clears the rows first, so that list is then empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Renrozo.Avalonia;
using Renrozo.Models.Views;
using Renrozo.Resources;
using Renrozo.ViewModels;

namespace Renrozo.Views;

public partial class NotRecognizedSongsWindow : Window
{
    public EventHandler? AddToBorderoButtonClickEvent;
    public EventHandler? DiscardButtonClickEvent;
    public EventHandler<List<BorderoSong>>? ClosedEvent;
    public ObservableRangeCollection<BorderoTableRowModel> NotFoundSongsCollection { get; set; } = [];

    private NotRecognizedSongsContentDialogController? _notRecognizedSongsContentDialogController;
    private List<string> MissingFilesSourceList;

    /// <summary>
    /// Starts at count zero, so a wait blocks until OnLayoutUpdated releases it; LoadSubSequence
    /// replaces it for every file.
    /// </summary>
    private SemaphoreSlim _initialLoadingSemaphore = new SemaphoreSlim(0);
    private SemaphoreSlim _waitForCloseSemaphore;
    /// <summary>
    /// Cancelled in OnClosed; LoadSubSequence checks it before each file and stops the loop.
    /// </summary>
    private CancellationTokenSource _cancellationToken = new();

    /// <summary>
    /// Loads no XAML and sets no source list; the list constructor is the one that supplies the
    /// files LoadSubSequence walks.
    /// </summary>
    public NotRecognizedSongsWindow()
    {
    }

    public NotRecognizedSongsWindow(List<string> e)
    {
        InitializeComponent();
        MissingFilesSourceList = e;
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // Fenster-Höhe (60px weniger als MainWindow Höhe)
        Height = MainWindow.Current.Height - 60;
        // Both sizes are 60 pixels under the main window, so a 1200 by 900 main window gives 1140
        // by 840 here.
        Width = MainWindow.Current.Width - 60;
    }

    private async void OnOpened(object? e, EventArgs f)
    {
        _notRecognizedSongsContentDialogController = new NotRecognizedSongsContentDialogController();
        // The awaited task ends once loading has been posted to the UI thread, not when all rows
        // are loaded.
        await Task.Run(LoadSubSequenceOnUiThread, _cancellationToken.Token);
    }

    private void OnLayoutUpdated(object? e, EventArgs f)
    {
        // Each layout pass lets the loading loop move past its wait for the current row.
        _initialLoadingSemaphore?.Release();
    }

    private async void OnTrash(object? e, TappedEventArgs f)
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // The DataContext of the tapped Image identifies the row to remove.
            NotFoundSongsCollection.Remove((f.Source as Image)?.DataContext as Models.Views.BorderoTableRowModel);
        });
    }

    private async void OnClosed(object? e, EventArgs f)
    {
        if (ListaCanzoni != null)
            ListaCanzoni.LayoutUpdated -= OnLayoutUpdated;

        // Laufenden Prozess unterbrechen
        _cancellationToken?.Cancel();

        if (NotFoundSongsCollection != null)
            ObjectReleaser.Release(NotFoundSongsCollection);
        ObjectReleaser.Release(this);

        _initialLoadingSemaphore?.Dispose();
        _cancellationToken?.Dispose();

        // WriteLog runs before the collection is cleared and set to null below, so it still reads
        // the rows; ClosedEvent is therefore raised on a thread-pool thread.
        await Task.Run(WriteLog);

        try
        {
            NotFoundSongsCollection?.Clear();
            NotFoundSongsCollection = null;
        }
        catch
        {
        }

        _notRecognizedSongsContentDialogController = null;
    }

    private void LoadSubSequenceOnUiThread()
    {
        Dispatcher.UIThread.InvokeAsync(LoadSubSequence);
    }

    // alle Lieder in die gebunden Collection hinzufügen
    private async Task LoadSubSequence()
    {
        // Stays disabled until the loop ends, whether every file was loaded or closing cancelled
        // it.
        AddToBorderoButton.IsEnabled = false;

        foreach (string sourceFile in MissingFilesSourceList)
        {
            if (_cancellationToken.IsCancellationRequested)
                break;

            // UI aktualisieren
            _initialLoadingSemaphore?.Dispose();
            // A fresh zero-count semaphore per file drops releases counted by earlier layout
            // passes.
            _initialLoadingSemaphore = new SemaphoreSlim(0);

            try
            {
                BorderoTableRowModel notRecognizedSong = new BorderoTableRowModel(sourceFile);
                async Task<string?> ComposerAutofill()
                {
                    return await _notRecognizedSongsContentDialogController.ShowDialog(notRecognizedSong.TrackArtist,
                           notRecognizedSong.TrackTitle);
                }
                // A search runs only when artist and title are both non-empty and the composer is
                // empty; a row with an artist but no title gets none.
                if (!string.IsNullOrEmpty(notRecognizedSong.TrackArtist) && !string.IsNullOrEmpty(notRecognizedSong.TrackTitle) && string.IsNullOrEmpty(notRecognizedSong.TrackCompositor))
                {
                    // Suche Komponist; a failed search leaves the song without composer
                    try
                    {
                        notRecognizedSong.TrackCompositor = await Task.Run(ComposerAutofill);
                    }
                    catch
                    {
                    }
                }

                NotFoundSongsCollection.Add(notRecognizedSong);
            }
            catch
            {
                // No row was added, so no layout pass will end the wait below.
                _initialLoadingSemaphore.Release();
            }

            try
            {
                // If closing has already disposed the semaphore, the exception is swallowed and
                // the loop reaches its cancellation check.
                await _initialLoadingSemaphore.WaitAsync();
            }
            catch
            {
            }
            // "Resource temporarily unavailable" verhindern
            await Task.Delay(30);
        }

        AddToBorderoButton.IsEnabled = true;
    }

    private void AddToBorderoButtonDataGridRow(object? e, RoutedEventArgs f)
    {
        AddToBorderoButtonClickEvent?.Invoke(e, f);

        Close();
    }

    private async void DiscardButtonClick(object? e, RoutedEventArgs _)
    {
        try
        {
            await Dispatcher.UIThread.InvokeAsync(NotFoundSongsCollection.Clear);
        }
        catch
        {
        }

        DiscardButtonClickEvent?.Invoke(e, _);

        await Dispatcher.UIThread.InvokeAsync(Close);
    }

    public async Task WaitSemaphoreAsync()
    {
        _waitForCloseSemaphore = new SemaphoreSlim(0);
        // Completes only once _waitForCloseSemaphore is released; each call replaces the previous
        // semaphore.
        await _waitForCloseSemaphore.WaitAsync();
    }

    private void WriteLog()
    {
        List<BorderoSong> openedSongsCollection = [];
        try
        {
            // Keeps rows with a title plus an artist or a composer: title "A" with only a composer
            // passes, while a row without a title is dropped.
            foreach (BorderoTableRowModel notFoundMediaFilesCollection in NotFoundSongsCollection.Where(e => !string.IsNullOrEmpty(e.TrackTitle) && (!string.IsNullOrEmpty(e.TrackArtist) || !string.IsNullOrEmpty(e.TrackCompositor))))
            {
                openedSongsCollection.Add(notFoundMediaFilesCollection);
            }
        }
        catch
        {
        }

        ClosedEvent?.Invoke(this, openedSongsCollection);
    }

    private void ListaCanzoni_LoadingRow(object? e, Microsoft.AspNetCore.Components.Web.FocusEventArgs f)
    {
        var ee = (e as Control).DataContext as BorderoSong;
        // A DataContext that is not a BorderoSong sets the selection to null.
        ListaCanzoni.SelectedItem = ee;
    }
}
