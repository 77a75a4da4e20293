/*
 * Code-behind for the borderò page. It shows upload state by adding and removing style classes on
 * the logo ellipse and the reload button, imports a playlist file through the platform file
 * picker, and opens popups for login problems and completed sends. Upload start and finish are
 * linked: OnUploadStarted registers OnUploadFinished with the upload controller, and
 * OnUploadFinished unregisters itself. Both marshal their UI changes onto the UI thread. The view
 * model comes from DataContext, and the upload controller may be null.
 */
namespace Views;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using global::Pages;
using Models;
using Models;
using a.똝;
using a.뗺;
using a.똨;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI.Avalonia;

/// <summary>
/// Pagina di compilazione del borderò
/// </summary>
public partial class SendView
{

    private IDisposable _sizeChangedDisposable;

    /// <summary>
    /// Every use checks this for null, so the page also works without a controller.
    /// </summary>
    private UploadPlaylistController _uploadPlaylistController;

    private int _nameCounter;

    public SendView()
    {
        this.InitializeComponent();
    }

    private UnchaineMainModel _dataContext => base.DataContext as UnchaineMainModel;

    private async void OnLoaded(object e, RoutedEventArgs f)
    {
        await MusicMetadata.InitializeGenreDictionaryAsync();
    }

    private void RemoveLogoInitialClass()
    {
        AnimazioneLogoEllipse.Classes.Remove(a.xt.뙇뙍());
    }

    private void AddLogoCompletedClass()
    {
        AnimazioneLogoEllipse.Classes.Add(a.xt.뙇똜());
    }

    private void RemoveLogoCompletedClass()
    {
        AnimazioneLogoEllipse.Classes.Remove(a.xt.뙇똜());
    }

    private void AddLogoLoadingClass()
    {
        AnimazioneLogoEllipse.Classes.Add(a.xt.뙇뙠());
    }

    private void RemoveLogoLoadingClass()
    {
        AnimazioneLogoEllipse.Classes.Remove(a.xt.뙇뙠());
    }

    private void AddReloadButtonLoadingClass()
    {
        RicaricaButton.Classes.Add(a.xt.뙇뙇());
    }

    private void RemoveReloadButtonLoadingClass()
    {
        RicaricaButton.Classes.Remove(a.xt.뙇뙇());
    }

    /// <summary>
    /// Escludi un brano dalla playlist
    /// </summary>
    private void ExcludeSelectedSong()
    {
        ListaPM.SelectedItem = null;
        // The selection is cleared before the model changes step.
        _dataContext.GoToFinalReview();
    }

    /// <summary>
    /// Deseleziona il brano
    /// </summary>
    private void ClearSelection()
    {
        ListaPM.SelectedItem = null;
    }


    /// <summary>
    /// Mostra i messaggi di errore legati alla validazione dell'utente
    /// </summary>
    private void ShowLoginProblemPopup()
    {

        // The message comes first, then the primary button text (go to settings), then the
        // secondary text (Ok).
        Popup popup = new Popup(Renrozo.Resources.Resources.SiaeLoginProblemBackToSettings, Renrozo.Resources.Resources.GoToSettings, Renrozo.Resources.Resources.Ok);

        popup.OnPrimary(OnGoToSettingsClick); // Aggiunge la callback dello yes
        // The controller's work is ended before the dialog opens. This does nothing when there is
        // no controller.
        _uploadPlaylistController?.EndWork();

        DialogOpener.Open(popup, false, null, false);
    }

    /// <summary>
    /// Carica la playlist dentro il software
    /// </summary>
    /// <param name="o">mittente</param>
    /// <param name="e">argomenti</param>
    private async void OnImportPlaylistClick(object o, EventArgs e)
    {

        // The manager is fetched from the app's service container rather than injected.
        PlaylistManager playlistManager = global::AvaloniaApp.AppHost.Services.GetService<PlaylistManager>();
        TopLevel top = TopLevel.GetTopLevel(this);

        // impostazioni dell'importer avanzato
        FilePickerOpenOptions filters = new FilePickerOpenOptions()
        {
            AllowMultiple = false,

            FileTypeFilter = new[]
            {
                new FilePickerFileType("Borderò (csv)")
                {
                    // The csv type is listed first. The "All files" type still lets the user pick
                    // any file.
                    Patterns = new[] { "*.csv" }
                },

                new FilePickerFileType("All files")
                {
                    Patterns = new[] { "*" }
                }
            }
        };

        // Mostra il dialog in cui le playlist possono essere caricate
        var files = await top.StorageProvider.OpenFilePickerAsync(filters);

        // A cancelled picker gives an empty or null list, so the method returns without calling
        // the manager.
        if (files == null || files.Count == 0)
            return;

        // Prova caricare la playlist grazie al manager
        await playlistManager.뙍(files.First().TryGetLocalPath(), false);

    }

    private void OnUploadStarted(object sender, EventArgs e)
    {
        if (_uploadPlaylistController != null)
        {
            // OnUploadFinished unsubscribes itself, so each start pairs with exactly one finish
            // callback.
            _uploadPlaylistController.FollowUploads(OnUploadFinished);
        }
        // The event may arrive off the UI thread, and style classes and handlers must change on
        // it.
        global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(ShowUploadInProgress);
    }

    private void OnUploadFinished(object sender, EventArgs e)
    {
        if (_uploadPlaylistController != null)
        {
            _uploadPlaylistController.UnfollowUploads(OnUploadFinished);
        }
        global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(ShowUploadIdle);
    }

    private async void OnArrowsLayoutUpdated(object sender, EventArgs e)
    {
        try
        {
            // The current grid bounds are read on every layout pass, so the arrows follow resizes.
            Size canvasSize = new(ArrowsGrid.Bounds.Width, ArrowsGrid.Bounds.Height);

            UpdateArrowsLayout(canvasSize);

        }
        catch { }
    }

    private void RefreshDataContext()
    {
        _dataContext.GoToSettings();
    }

    private async Task ShowSentPopupAsync()
    {
        try
        {
            Window currentWindow = TopLevel.GetTopLevel(this) as Window;

            List<Bitmap?> bitmaps =
            [ 이니셜라이즈콤포넌트네임.siadaLogoBitmap, 이니셜라이즈콤포넌트네임.siaeLogoBitmap, 이니셜라이즈콤포넌트네임.aimiLogoBitmap, 이니셜라이즈콤포넌트네임.v2LogoBitmap ];

            Popup popup = new Popup(Renrozo.Resources.Resources.SentToBind, -1, "", logosBitmaps: bitmaps);

            popup.뙍(async () =>
            {

                // The action passed to the popup only waits two seconds.
                await System.Threading.Tasks.Task.Delay(2000);

            },
            currentWindow,
            () => { });
        }
        catch { }
    }

    private async Task ResetSelectionAsync()
    {
        try
        {
            ArrowsGrid.Focus();

            ListaPM.Focus();
            // Focus moves to the grid and then to the list, and the selection is cleared only
            // after a 500 ms wait.
            await System.Threading.Tasks.Task.Delay(500);

            ListaPM.SelectedItem = null;
            Global.뗻(null);
        }
        catch { }
    }

    private void ShowUploadInProgress()
    {
        AddReloadButtonLoadingClass();
        AddLogoLoadingClass();
        // Removing the handler makes reload clicks do nothing while uploading. ShowUploadIdle adds
        // it back, so each idle call must follow one in-progress call or the handler is attached
        // twice.
        RicaricaButton.Click -= OnReloadClick;
    }

    private void ShowUploadIdle()
    {
        RemoveReloadButtonLoadingClass();
        RemoveLogoLoadingClass();
        // The loading class is swapped for the completed one. ResetLogoAnimation removes both
        // again.
        AddLogoCompletedClass();
        RicaricaButton.Click += OnReloadClick;
    }

    private void ResetLogoAnimation()
    {
        try
        {
            RemoveReloadButtonLoadingClass();
            RemoveLogoLoadingClass();
            RemoveLogoCompletedClass();
        }
        catch { }
    }

    private void DisableCompileButton()
    {
        ListaPM.SelectedItem = null;
        CompilaBorderoButton.IsEnabled = false;
    }

}
