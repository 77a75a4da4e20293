/*
 * Code-behind for a ReactiveUI user control over NewBorderoViewModel, pairing with a
 * NewBorderoController held in a field. It wires file drag-and-drop to recognition, adds and
 * removes style classes on ellipses and hint texts to start and stop their animations, and relays
 * listening calls to the controller. Drops are taken on the UI thread, then checked and passed on
 * from a background task. Teardown moves the view model to final review and detaches
 * OnSongRecognized from the controller, the handler SimulateBorderoEvent calls directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Input;
using ReactiveUI.Avalonia;
using Pages;

namespace Views
{
    public partial class NewBorderoView : ReactiveUserControl<global::Pages.NewBorderoViewModel>
    {
        private global::Pages.NewBorderoController? _newBorderoController;
        private bool _wasListeningBeforeAppModeChanged;
        private bool _csvLoadingInProgress;
        /// <summary>
        /// Read fresh on each access; null when DataContext is missing or is not a
        /// NewBorderoViewModel.
        /// </summary>
        private global::Pages.NewBorderoViewModel? _dataContext => DataContext as global::Pages.NewBorderoViewModel;
        /// <summary>
        /// An initial count of 1 lets one holder in at a time.
        /// </summary>
        private SemaphoreSlim _recognitionTextSemaphore = new(1);
        public NewBorderoView()
        {
            InitializeComponent();
        }

        private void OnDrop(object e, DragEventArgs f) 
        {
            // Marking the event handled stops it from bubbling to parent controls.
            f.Handled = true;
            // Select is lazy, so the paths are only built when the background task reads them;
            // null when the drop carries no files.
            IEnumerable<string>? dragged = f.DataTransfer.TryGetFiles()?.Select(x => x.Path.LocalPath);
            // The data context is read here: off the UI thread the control can't be asked for it.
            var dataContext = _dataContext;
            _ = Task.Run(async () => {
                if (dragged is null) return;
                // Only the first path is checked with isFile, yet the whole sequence is handed on;
                // the controller field is read from the worker thread.
                if (_newBorderoController == null || !dataContext!.isFile(dragged.First())) return;
                // The returned task is discarded, so the drop task ends without waiting for
                // recognition.
                _ = this.RecognizeFilesAsync(dragged);
            });
        }

        private void EnableDragDrop()
        {
            DragDrop.SetAllowDrop(this, true);
            AddHandler(DragDrop.DropEvent, OnDrop);
            AddHandler(DragDrop.DragOverEvent, new EventHandler<DragEventArgs>(this.OnDragOver));
        }

        private void DisableDragDrop()
        {
            DragDrop.SetAllowDrop(this, false);
            RemoveHandler(DragDrop.DropEvent, OnDrop);
            // A new delegate over the same target and method compares equal, so this removes the
            // handler added in EnableDragDrop.
            RemoveHandler(DragDrop.DragOverEvent, new EventHandler<DragEventArgs>(this.OnDragOver));
        }

        private void StartInserisciManualeAnimation()
        {
            AnimazioneInserisciManualeEllipse.Classes.Add(a.xt.뙇똜());
        }

        private void StopInserisciManualeAnimation()
        {
            AnimazioneInserisciManualeEllipse.Classes.Remove(a.xt.뙇똜());
        }

        private void ClearInserisciManualeHighlight()
        {
            AnimazioneInserisciManualeEllipse.Classes.Remove(a.xt.뙇뙍());
        }

        private void StartDownloadAnimation()
        {
            AnimazioneDownloadEllipse.Classes.Add(a.xt.뙇똜());
        }

        private void StopDownloadAnimation()
        {
            AnimazioneDownloadEllipse.Classes.Remove(a.xt.뙇똜());
        }

        private void ClearDownloadHighlight()
        {
            AnimazioneDownloadEllipse.Classes.Remove(a.xt.뙇뙍());
        }

        private void StartHintTextAnimation()
        {
            CliccaPerAnalizzareText.Classes.Add(a.xt.뙇뙛());
            TrascinaOSelezionaText.Classes.Add(a.xt.뙇뙖());
        }

        private void StopHintTextAnimation()
        {
            CliccaPerAnalizzareText.Classes.Remove(a.xt.뙇뙛());
            TrascinaOSelezionaText.Classes.Remove(a.xt.뙇뙖());
        }

        private void StopRenrozoListeningAnimation()
        {
            AnimazioneRenrozoEllipse.Classes.Remove(a.xt.뙇뙆());
        }

        private void StartRenrozoListeningAnimation()
        {
            AnimazioneRenrozoEllipse.Classes.Add(a.xt.뙇뙆());
        }

        private void ClearRenrozoSecondaryState()
        {
            AnimazioneRenrozoEllipse.Classes.Remove(a.xt.뙇똫());
        }

        private void StartScegliFileAnimation()
        {
            AnimazioneScegliFileEllipse.Classes.Add(a.xt.뙇똜());
        }

        private void ClearScegliFileHighlight()
        {
            AnimazioneScegliFileEllipse.Classes.Remove(a.xt.뙇뙍());
        }

        private void SetScegliFileHighlight()
        {
            // Clearing before adding leaves the highlight class set whatever its prior state.
            this.ClearScegliFileHighlight();
            AnimazioneScegliFileEllipse.Classes.Add(a.xt.뙇뙍());
        }

        private void StopScegliFileAnimation()
        {
            AnimazioneScegliFileEllipse.Classes.Remove(a.xt.뙇똜());
        }

        private void ResetAnimations()
        {
            try
            {
                // The renrozo ellipse is passed to ButtonPulse.Reset before its listening class is removed.
                ButtonPulse.Reset(AnimazioneRenrozoEllipse);
                // An exception in any step skips the steps after it, and the empty catch hides it.
                this.StopRenrozoListeningAnimation();
                this.StopHintTextAnimation();
                this.StopScegliFileAnimation();
                this.StopInserisciManualeAnimation();
                this.StopDownloadAnimation();
            }
            catch {}
        }

        /// <summary>
        /// The data context is told FinalReviewMode.똜 before the handler is detached from the controller, and
        /// errors are discarded.
        /// </summary>
        private void TeardownBorderoController()
        {
            try
            {
                _dataContext?.GoToFinalReview(FinalReviewMode.똜);
                // If GoToFinalReview throws, this detach is skipped and the handler stays
                // attached.
                if (_newBorderoController != null)
                {
                    _newBorderoController.RemoveSongRecognisedHandler(new EventHandler<global::Models.AcquiredSong>(this.OnSongRecognized));
                }
            }
            catch {}
        }

        private void CallBorderoControllerFlagged()
        {
            // Does nothing when no controller is set.
            _newBorderoController?.EndListening(true);
        }

        private void CallBorderoController()
        {
            // The returned task is not awaited, so this returns as soon as listening starts.
            _newBorderoController?.StartNewListeningAsync();
        }

        private void SimulateBorderoEvent()
        {
            // Runs the controller's recognition handler directly, with a null sender and a null
            // song.
            this.OnSongRecognized(null, null);
        }
    }
}
