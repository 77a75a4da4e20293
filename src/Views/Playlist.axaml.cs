using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using Navigation;
using Models;
using Pages;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ReactiveUI;
using ReactiveUI.Avalonia;
using System.Reactive.Disposables;

namespace Views
{
    /// <summary>
    /// A ReactiveUI UserControl for managing and displaying a playlist UI, including playlist selection, export functionality, and navigation events.
    /// Handles subscription and disposal of events and updates UI headers based on selection.
    /// </summary>
    public partial class Playlist : ReactiveUserControl<PlaylistViewModel>
    {
        /// <summary>
        /// Starts the flow for creating the upload playlist for the SIAE bordero.
        /// </summary>
        private async Task StartUploadPlaylistFlowForSiaeBordero(string borderoType, string pmPlaylistId = null)
        {
            // The name is read once here, before the UI-thread hop; the flow then receives both
            // this earlier value and a fresh read taken inside the dispatched call.
            bool delivered = false;
            string borderoName = _uploadPlaylistController.UploadName();

            // Update bordero info in the UI element of the upload playlist controller before showing the dialog
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                // The bordero info is pushed to the controller's UI element before the update flow
                // starts, so the dialog opens with the current name and dashboard id.
                _uploadPlaylistController.Select(new PlaylistSelection(_uploadPlaylistController.UploadName(), _dataContext.Id));

                // Start playlist update flow
                await _uploadPlaylistController.UploadSetlistAsync(_uploadPlaylistController.UploadName(), borderoName, borderoType, pmPlaylistId);
            });
        }

        /// <summary>
        /// Handles the delivery result of a playlist on the UI thread.
        /// </summary>
        private async void OnPlaylistDelivered(bool delivered, string pmId)
        {
            // The delivery state is always updated on the UI thread, whichever thread raised the
            // callback.
            await Dispatcher.UIThread.InvokeAsync(() => UpdatePlaylistDeliveryState(delivered, pmId));
        }

        /// <summary>
        /// Handles the PointerPressed event for the save button.
        /// </summary>
        private async void 
        OnClickSaveBtn(object? sender, PointerPressedEventArgs e)
        {
            // The press is marked handled before the save, while it still routes, which stops it
            // from reaching parent controls.
            e.Handled = true;
            await Dispatcher.UIThread.InvokeAsync(SaveCurrentPlaylist);
        }

        /// <summary>
        /// Handles the PointerPressed event for the "Save as" button, initiating the export of the playlist.
        /// </summary>
        private async void 
        OnClickSaveAsBtn(object? sender, PointerPressedEventArgs e)
        {
            string destinationPath = null;
            var borderoItem = _uploadPlaylistController.GetSessionBordero();

            // Show directory-only picker when exporting data
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                // The folder picker is reached through the storage provider of the window that
                // hosts this control.
                Window microSoftWindow = TopLevel.GetTopLevel(this) as Window;

                IReadOnlyList<IStorageFolder> folders = null;
                // Any picker failure is swallowed, so folders stays null and the export is skipped
                // as if the user had cancelled.
                try
                {
                    folders = await microSoftWindow.StorageProvider
                        .OpenFolderPickerAsync(new()
                        {
                            AllowMultiple = false,
                        });
                }
                catch { }

                // Export PLS data
                if (folders is { Count: > 0 })
                {
                    // Only the first folder is used, since AllowMultiple is false. The export file
                    // name from PlaylistUploadManager is appended to that folder's local path.
                    destinationPath = Path.Combine(folders[0].Path.LocalPath, PlaylistUploadManager.똴똳());
                }
            });

            // On cancel or picker failure the handler returns without exporting, showing progress
            // or opening the success dialog.
            if (string.IsNullOrEmpty(destinationPath))
            {
                return;
            }

            // Start export PLS data flow
            _uploadPlaylistController?.BeginWork(new ReviewNotice(Renrozo.Resources.Resources.DataExportInProgress, false));
            // The progress message stays up for half a second before the export call is made.
            await Task.Delay(500);
            _uploadPlaylistController?.StartExport(borderoItem, destinationPath);
            _uploadPlaylistController?.EndWork();
            if (_uploadPlaylistController != null)
            {
                await _uploadPlaylistController.WaitForExportAsync();
            }
            _uploadPlaylistController?.EndWork();

            // Show success dialog
            PageMessageWindow successDialog = new(Renrozo.Resources.Resources.PlaylistExportSuccess, Renrozo.Resources.Resources.GoBackToHome);
            // The success dialog is shown and then awaited, so navigation to the dashboard happens
            // only after it is dismissed.
            DialogOpener.Open(successDialog, false, null, false);
            await successDialog.ShowAndWaitAsync();

            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // This returns to the dashboard with the current view model's Id.
                ViewNavigation.GoBackToHub(this, new(Navigation.BackTarget.뚬, DashboardId: _dataContext.Id));
            });
        }

        #region Event Handlers

        /// <summary>
        /// Subscribes to playlist events, loads playlist content, and sets up event handlers for navigation.
        /// </summary>
        protected override async void OnLoaded([NotNull] RoutedEventArgs e)
        {
            _pointerControllerPMSelector.Attach();
            // A new controller is created on every load. It must exist before the content
            // subscription on the next lines.
            _uploadPlaylistController = new();
            ControllerBase.AddPageModeHandler(OnAppModeChanged);

            // Subscribe to upload playlist events
            _uploadPlaylistController.FollowProgrammesLoaded(OnUploadPlaylistLoadContent);

            // All bordero items are loaded on the UI thread before the back handler is attached.
            await Dispatcher.UIThread.InvokeAsync(LoadAllBorderoIdItems);
            // Back navigation is hooked only after loading completes, so a navigation event raised
            // earlier is not handled here.
            _dataContext.NavigatedFrom += OnClickBack;
        }

        /// <summary>
        /// Event handler for the application mode changed event.
        /// </summary>
        private async void OnAppModeChanged(object sender, global::Models.PageModeEventArgs appMode)
        {
            // The app mode is converted before it is passed to the async handler.
            await HandleAppModeChanged(appMode.Mode());
        }

        /// <summary>
        /// Asynchronously handles the upload playlist event and updates the playlist header text accordingly.
        /// </summary>
        private async void OnUploadPlaylistLoadContent(object? sender, EventArgs e)
        {
            // Hide confirmation dialog
            await Dispatcher.UIThread.InvokeAsync(() => _confirmDialog?.Dismiss());

            // The progress message covers the await for the current bordero name and is hidden
            // afterwards.
            _uploadPlaylistController?.BeginWork(new ReviewNotice(Renrozo.Resources.Resources.SiaePlaylistUploadInProgress, false));

            string currentborderoName = null;
            if (_uploadPlaylistController != null)
            {
                // The name stays null when the controller has been cleared, and then neither
                // header branch runs.
                currentborderoName = await _uploadPlaylistController.GetUploadNameAsync();
            }

            // Hide progress
            _uploadPlaylistController?.EndWork();

            // Check and update header text visibility for the selected bordero
            if (!string.IsNullOrEmpty(currentborderoName) && string.Equals(currentborderoName, Constants.SiaePlaylistName, StringComparison.InvariantCultureIgnoreCase))
            {
                // Update SIAE header text and visibility
                await BringSiaeNameAndVisibility();
            }
            else if (!string.IsNullOrEmpty(currentborderoName))
            {
                // Update PM header text and visibility
                await BringPMNameAndVisibility(_uploadPlaylistController?.UploadName(), true);
            }
        }

        /// <summary>
        /// Builds a numbered name from the current playlist name and updates the header with it.
        /// </summary>
        private async void CreateNumberedPlaylist()
        {
            // The counter is incremented even when the controller is null, so that number is
            // consumed without building a name.
            _nameCounter = _nameCounter + 1;
            if (_uploadPlaylistController == null)
            {
                return;
            }

            // The name is built as the current name + prefix + counter + suffix. For example,
            // "Mix", counter 3 and the constants produce "Mix" + prefix + "3" + suffix.
            string name = _uploadPlaylistController.UploadName() + Constants.PlaylistNameCounterPrefix + _nameCounter.ToString() + Constants.PlaylistNameCounterSuffix;
            await BringPMNameAndVisibility(name, true);
        }

        /// <summary>
        /// Updates the header with the current playlist name.
        /// </summary>
        private async void RefreshCurrentPlaylistName()
        {
            if (_uploadPlaylistController == null)
            {
                return;
            }

            // Unlike the numbered name path, this passes false as the second argument.
            await BringPMNameAndVisibility(_uploadPlaylistController.UploadName(), false);
        }

        /// <summary>
        /// Asynchronously performs all necessary cleanup operations when a navigation event occurs (such as leaving the playlist page).
        /// Unsubscribes from events, releases resources and resets playlist-related properties.
        /// </summary>
        /// <param name="sender">The source of the navigation event.</param>
        /// <param name="e">Event arguments containing details about the navigation action.</param>
        private async void OnNavigatedFrom(object? sender, EventArgs e)
        {
            // Unsubscribe from app mode layout events
            ControllerBase.RemovePageModeHandler(OnAppModeChanged);

            // Unsubscribe from upload playlist events
            _uploadPlaylistController.UnfollowProgrammesLoaded(OnUploadPlaylistLoadContent);
            // This detaches the send-upload handler using the controller before the controller is
            // released below.
            _uploadPlaylistController.UnfollowUploads(OnSendUploadPlaylist);

            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Apply background color
                ApplyBackgroundColor();

                // Dispose resources
                _pointerControllerPMSelector.Detach();
            });

            // ------ Unsubscribe from playlist events
            _sizeChangedDisposable.Dispose();
            // The controller is released and nulled after all of its handlers are detached. The
            // null-conditional uses elsewhere rely on this null.
            _uploadPlaylistController.Release();
            _uploadPlaylistController = null;
            // Detaching the back handler stops a later NavigatedFrom from navigating to the
            // dashboard again.
            _dataContext.NavigatedFrom -= OnClickBack;
        }

        /// <summary>
        /// Asynchronously handles a request to refresh playlist content, processing playlist data and uploading changes as necessary.
        /// </summary>
        /// <param name="sender">The source of the refresh request.</param>
        /// <param name="e">Event arguments associated with the refresh request.</param>
        private async void OnSendUploadPlaylist(object? sender, EventArgs e)
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                // This runs first on the UI thread, before the upload starts.
                _pointerControllerDynamicFeatures.Detach();

                // Start upload current playlist flow
                if (_uploadPlaylistController != null)
                {
                    // The upload runs only while the controller exists. The header refresh below
                    // runs either way.
                    await SendCurrentPlaylist(_uploadPlaylistController.UploadName());
                }

                // Start bring PM name and visibility
                await BringPMNameAndVisibility();
            });
        }

        /// <summary>
        /// Updates the visibility of the playlist header and region based on the selected item and its type.
        /// </summary>
        private async void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Both values are null when nothing is selected or the item is not a BorderoIdItem,
            // and they are passed on as null.
            string name = (ListaPM.SelectedItem as BorderoIdItem)?.NameAndType();
            string borderoType = (ListaPM.SelectedItem as BorderoIdItem)?.GetKind();

            // Update PM name and visibility
            await BringPMNameAndVisibility(name, borderoType);
        }

        /// <summary>
        /// Handles the back navigation, stopping the player and navigating back to the dashboard.
        /// </summary>
        private async void OnClickBack(object? sender, EventArgs e)
        {
            // Update view state
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // The player may be absent. Stopping it and navigating both happen in the same
                // UI-thread call.
                _controllerPlayer?.HasDeviceHistory();

                // Navigate to dashboard view
                ViewNavigation.GoBackToHub(this, new(Navigation.BackTarget.뚬, DashboardId: _dataContext.Id));
            });
        }

        #endregion
    }
}
