/*
 * Uploads a playlist in the background, then shows a dialog chosen by the result and either
 * navigates to the hub or re-enables the buttons. It also enables the bordero button only while
 * the playlist list has a new selection, and resizes the grid and list when the view's size
 * changes.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Renrozo.Resources;
using Renrozo.Services;
using ReactiveUI.Avalonia;

namespace Views;

public partial class SendView : ReactiveUserControl<global::Pages.SendViewModel> {

    /// <summary>
    /// BeginWork and EndWork bracket the upload, and the returned string is compared
    /// case-insensitively with the two known outcomes.
    /// </summary>
    private async Task UploadPlaylistAsync(string playlistName, bool createPlaylist) {
        _uploadPlaylistController?.BeginWork(new ReviewNotice(Renrozo.Resources.Resources.SiaePlaylistUploadInProgress, false));

        // Task.Run keeps the upload off the UI thread while it is awaited.
        var risultatoCaricamento = await Task.Run(async ()
            => await _uploadPlaylistController!.UploadPlaylistOnlyAsync(playlistName, createPlaylist));

        _uploadPlaylistController?.EndWork();

        PageMessageWindow dialogo;

        if (string.Equals(risultatoCaricamento, Stringhe.playlist_ok, StringComparison.InvariantCultureIgnoreCase)) {
            // On success the bordero name is filled in before the dialog opens.
            NomeBorderoText.Text = _uploadPlaylistController!.GeraNomeDoBordero();
            dialogo = new PageMessageWindow(Renrozo.Resources.Resources.PlaylistUploadSuccess, Renrozo.Resources.Resources.GoBackToHome);
        } else if (string.Equals(risultatoCaricamento, Stringhe.playlist_esiste,
            StringComparison.InvariantCultureIgnoreCase)) {
            dialogo = new PageMessageWindow(Renrozo.Resources.Resources.PlaylistAlreadyExists, Renrozo.Resources.Resources.OnExistingPlaylist, Renrozo.Resources.Resources.OnNewPlaylist);
            // For an existing playlist, closing the dialog goes to the new-playlist handler and
            // the primary button goes to the existing-playlist handler.
            dialogo.OnClose(OnNewPlaylist_OnClick);
            dialogo.OnPrimary(OnExistingPlaylist_OnClick);
        } else {
            dialogo = new PageMessageWindow(Renrozo.Resources.Resources.PlaylistUploadError);
        }

        DialogOpener.Open(dialogo, false, null, false);
        await dialogo.ShowAndWaitAsync();

        // This runs only after the dialog is dismissed. Only success navigates, the
        // existing-playlist case leaves the buttons alone, and any other result re-enables both
        // buttons so the upload can be retried.
        if (string.Equals(risultatoCaricamento, Stringhe.playlist_ok, StringComparison.InvariantCultureIgnoreCase)) {
            await Dispatcher.UIThread.InvokeAsync(()
                => _dataContext.GoToHub());
        }
        else if (!string.Equals(risultatoCaricamento, Stringhe.playlist_esiste,
                     StringComparison.InvariantCultureIgnoreCase)) {
            CaricaPlaylistButton.IsEnabled = true;
            IndietroButton.IsEnabled = true;
        }
    }

    /// <summary>
    ///     Selezione cambiata nella lista playlist
    /// </summary>
    private void ListaPM_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
        Dispatcher.UIThread.Post(() => {
            if (e.AddedItems is not null && e.AddedItems.Count > 0)
                CompilaBorderoButton.IsEnabled = true;
            else
                CompilaBorderoButton.IsEnabled = false;
        });
    }

    private async void MainAndroid_OnSizeChanged(object? sender, SizeChangedEventArgs? e) {
        // Falls back to an empty Size when the view has no top level.
        var size = await Dispatcher.UIThread.InvokeAsync(() => TopLevel.GetTopLevel(this)?.ClientSize) ??
                   new Size();

        Dispatcher.UIThread.Post(() => {
            // Imposta dimensione DataGrid principale: altezza
            MainGrid.Height = size.Height - 20;
            MainGrid.Width = size.Width - 150;

            // For example, a client height of 500 gives MainGrid 480 and ListaPM 292. Below 188
            // the list keeps its previous height.
            if (MainGrid.Height - 188 > 0) {
                ListaPM.Height = MainGrid.Height - 188;
            }

            if (MainGrid.Width - 40 > 0) {
                ListaPM.Width = MainGrid.Width - 40;
            }

            DataBorderoStackPanel.MaxWidth = ListaPM.Width;
        });

        await Task.Delay(1000);
        // Uses the list size after a one-second delay, clamped at zero.
        TrovaPlaylistTextBox.뙝 = Math.Max(ListaPM.Width - 88, 0);
        TrovaPlaylistTextBox.뙜 = Math.Max(ListaPM.Height - 72, 0);
    }
}
