/*
 * Code-behind helpers for the final review screen of a bordero, a list of songs that can be filled
 * by listening, by manual entry or by importing. Most methods forward to either
 * _finalReviewController or _dataContext and then refresh on-screen state, such as the step
 * indicators, the song count, the Annulla button and whether Prosegui is enabled. Stopping a
 * listening session reports the last song in the list, subscribes to controller notifications and
 * then runs song processing on a background task. Saving goes through SaveBorderoAsync, with a
 * flag that comes either from the controller's change tracking or is set to true.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Interactivity;
using ReactiveUI.Avalonia;
using Renrozo;
using Renrozo.Common;
using Renrozo.Models;
using Renrozo.ViewModels;

namespace Views
{

    public partial class FinalReviewView
    {
        private void HighlightFinalReviewStep()
        {
            // Each element's class list is cleared before one class is added, so earlier step
            // styles cannot remain alongside the new one.
            Freccia1Polygon.Classes.Clear();
            Freccia1Polygon.Classes.Add(StringTable.Freccia1Class());
            AcquisizioneBraniText.Classes.Clear();
            AcquisizioneBraniText.Classes.Add(StringTable.AcquisizioneBraniClass());
            Freccia2Polygon.Classes.Clear();
            Freccia2Polygon.Classes.Add(StringTable.Freccia2Class());
            RevisioneFinaleText.Classes.Clear();
            RevisioneFinaleText.Classes.Add(StringTable.RevisioneFinaleClass());
        }

        private void OpenImportFromBorderoDialog()
        {
            _importFromBorderoContentDialog = new ImportFromBorderoContentDialog();
            // The result handler is attached before the window is shown, so
            // ImportFromBorderoDialog_Result receives the dialog's outcome.
            _importFromBorderoContentDialog.AddResultHandler(new EventHandler<DialogResultEventArgs>(ImportFromBorderoDialog_Result));
            WindowHelper.ShowWindow(_importFromBorderoContentDialog, false, null, false);
        }

        private void ClearSongSelection()
        {
            ListaCanzoni.SelectedItem = null;
            RefreshSongList();
        }

        private void FinalReviewController_Changed(object sender, EventArgs e)
        {
            UpdateState();
        }

        private bool CanExit() => _finalReviewController.ReadyToExit();

        private void ImportaFileButton_Click()
        {
            _dataContext.ImportFile();
        }

        private void ImportDroppedFile()
        {
            _dataContext.ImportFile();
        }

        private void ImportFromBorderoDialog_Closed(object dialog, EventArgs e)
        {
            ReloadBordero();
        }

        private void HomeButton_Click()
        {
            _dataContext.GoHome();
        }

        private void GoHome()
        {
            _dataContext.GoHome();
        }

        private void InserisciButton_Click()
        {
            SongFinalReview lastSong = null;
            bool isEmpty = false;
            try
            {
                // Last() throws on an empty list, and the empty catch then leaves lastSong null,
                // so an empty list still gets a new row.
                lastSong = _finalReviewController?.GetSongs().Last();
                if (lastSong != null)
                {
                    isEmpty = lastSong.IsEmpty;
                }
            }
            catch
            {
            }
            // A blank row is added only when the last song is filled in. For example, [A] gains a
            // blank row, while [A, blank] stays unchanged, so repeated clicks do not stack empty
            // rows.
            if (lastSong == null || !isEmpty)
            {
                var song = new SongFinalReview(StringTable.EmptyField(), StringTable.EmptyField(), StringTable.EmptyField());
                song.SongInsertType = SongInsertType.Manual;
                _finalReviewController?.GetSongs().Add(song);
                // The new row is selected and scrolled into view so it can be edited straight
                // away.
                ListaCanzoni.SelectedItem = song;
                ListaCanzoni.ScrollIntoView(song);
            }
        }

        private void AnnullaButton_Click()
        {
            AnnullaButton.IsVisible = false;
            // Listening restarts only when a controller exists and is not already listening, which
            // avoids a second start.
            if (_finalReviewController != null && !_finalReviewController.IsListening())
            {
                StartListening();
            }
        }

        private void InitializeView()
        {
            _finalReviewController.Initialize(true);
            LoadSongs();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // Thickness addition works per side, so on macOS only the top margins grow, by 6
                // and by 2.
                DataBorderoStackPanel.Margin = DataBorderoStackPanel.Margin + new Thickness(0, 6.0, 0, 0);
                ItemsCountText.Margin = ItemsCountText.Margin + new Thickness(0, 2.0, 0, 0);
            }
        }

        /// <summary>
        /// The controller's change state is passed as the flag here, whereas ConfirmBorderoAsync
        /// passes true.
        /// </summary>
        private Task SaveBorderoFromControllerAsync() => SaveBorderoAsync(_finalReviewController.HasChanges());

        private string UpdateNomeBordero()
        {
            return NomeBorderoText.Text = _finalReviewController.GetBorderoName();
        }

        private void CheckSongsCount()
        {
            try
            {
                // This can only enable Prosegui and never disables it. If ItemsSource is not a
                // BindableCollection, the cast yields null, and the swallowed exception leaves the
                // button as it was.
                if ((ListaCanzoni.ItemsSource as BindableCollection<SongFinalReview>).Count > 0)
                {
                    SetProseguiEnabled(true);
                }
            }
            catch
            {
            }
        }

        private void StopListening()
        {
            ResetArrows();
            if (_finalReviewController.GetSongs().Count > 0)
            {
                // The notification reports the last item in the list as the last recognised song.
                SongFinalReview lastSong = _finalReviewController.GetSongs().LastOrDefault();
                if (lastSong != null)
                {
                    ControllerBase.ShowNotification(new AppNotification(Renrozo.Resources.Resources.LastRecognizedSong, lastSong.TrackArtist + StringTable.ArtistTitleSeparator() + lastSong.TrackTitle,
                        StringTable.NotificationTag(), NotificationType.Information, null, null, null));
                }
            }
            SetStatusText(Renrozo.Resources.Resources.StopListening);
            UpdateButtons();
            // Subscribing before Task.Run lets Controller_NotificationRaised receive notifications
            // raised while processing runs.
            ControllerBase.SubscribeNotifications(new EventHandler<NotificationEventArgs>(Controller_NotificationRaised));
            // ProcessSongs runs on a thread-pool thread rather than on the UI thread.
            Task.Run(new Action(ProcessSongs));
        }

        private void ProcessSongs()
        {
            _finalReviewController.ProcessSongs();
        }

        private void EnableProsegui()
        {
            SetProseguiEnabled(true);
        }

        private void Prosegui()
        {
            // Passing null for sender and arguments reuses the click handler for calls made from
            // code.
            ProseguiButton_Click(null, null);
        }

        private void BindItemsCount()
        {
            try
            {
                // The text is the Songs label, then the separator, then the current count. The
                // CollectionChanged subscription lets ListaCanzoni_CollectionChanged update it as
                // songs change.
                ItemsCountText.Text = Renrozo.Resources.Resources.Songs + StringTable.ItemsCountSeparator() + (ListaCanzoni.ItemsSource as BindableCollection<SongFinalReview>).Count.ToString();
                (ListaCanzoni.ItemsSource as BindableCollection<SongFinalReview>).CollectionChanged += new NotifyCollectionChangedEventHandler(ListaCanzoni_CollectionChanged);
            }
            catch
            {
            }
        }

        private string ResetNomeBordero()
        {
            return NomeBorderoText.Text = _finalReviewController.GetBorderoName();
        }

        private void ResetSelection()
        {
            ListaCanzoni.SelectedItem = null;
            // Clearing the selection also turns the scroll-viewer flag back on.
            _isScrollViewerEnabled = true;
        }

        private void StopController()
        {
            _finalReviewController.Stop();
        }

        private void ShowAnnullaButton()
        {
            AnnullaButton.IsVisible = true;
            // UpdateButtons runs after the button is shown, so it sees the button as visible.
            UpdateButtons();
        }

        private Task ConfirmBorderoAsync() => SaveBorderoAsync(true);

        private void ImportaDaBorderoButton_Click()
        {
            _importFromBorderoContentDialog = new ImportFromBorderoContentDialog();
            _importFromBorderoContentDialog.AddResultHandler(new EventHandler<DialogResultEventArgs>(ImportFromBorderoDialog_Result));
            WindowHelper.ShowWindow(_importFromBorderoContentDialog, false, null, false);
        }

        private void EnterFinalReview()
        {
            AnnullaButton.IsVisible = true;
            HighlightFinalReviewStep();
            // Prosegui stays disabled while this step is active.
            SetProseguiEnabled(false);
        }

        private void ExitFinalReview()
        {
            RestoreAcquisitionStep();
            AnnullaButton.IsVisible = false;
            // Prosegui is re-enabled only when songs exist. For example, a count of 3 enables it,
            // while a count of 0 or a missing controller disables it.
            if (_finalReviewController != null && _finalReviewController.GetSongs().Count > 0)
            {
                SetProseguiEnabled(true);
                return;
            }
            SetProseguiEnabled(false);
        }

        private bool IsControllerBusy() => _finalReviewController.IsBusy;

        private void TryProcessSongs()
        {
            // Unlike ProcessSongs, this does nothing when the controller is null.
            _finalReviewController?.ProcessSongs();
        }
    }
}
