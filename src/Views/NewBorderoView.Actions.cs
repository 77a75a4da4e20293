/*
 * Handles the view's user actions: opening the device history dialog, starting or stopping
 * capture, choosing or dropping audio files for recognition, and reacting to acquisition mode
 * changes. Most paths finish by stopping animations and starting ResetListeningAsync without
 * awaiting it. That method hides the recognition text and then calls ShowPromptAsync(true), while
 * RefreshAsync calls ShowPromptAsync(false). The controller in _newBorderoController supplies the
 * plan, the capture state and the files. _wasListeningBeforeAppModeChanged is set when leaving for
 * mode 뙃 and read when returning to 뙠, so capture can resume.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ReactiveUI.Avalonia;

namespace Views {
    /// <summary>
    /// Represents the main application view handling compilation features and file operations upon user interactions.
    /// </summary>
    public partial class NewBorderoView : ReactiveUserControl<global::Pages.NewBorderoViewModel>
    {
        /// <summary>
        /// Opens the bordero dialog and wires its button and close handlers.
        /// </summary>
        async Task OpenBorderoDialogAsync() {
            this.ClearDownloadHighlight();

            // Awaited first, so the dialog window is created only after the dialog listening has
            // stopped.
            await this.StopListeningForDialogAsync();

            var borderoDialog = new global::Views.DeviceHistoryWindow(this._newBorderoController.RecordingDevices());
            DialogOpener.Open(borderoDialog, false, null, false);
            // Handlers are subscribed after DialogOpener.Open returns; a chosen request arrives
            // through OnDeviceHistoryChosen and closing through OnDeviceHistoryClosed.
            borderoDialog.PrimaryButtonClickEvent += new EventHandler<global::Models.DeviceHistoryRequest>(this.OnDeviceHistoryChosen);
            borderoDialog.Closed += new EventHandler(this.OnDeviceHistoryClosed);
        }

        /// <summary>
        /// Responds to RenrozoButton clicks, branching between stopping and starting listening.
        /// </summary>
        async Task ToggleListeningAsync() {
            this.RenrozoButton.Click -= new EventHandler<RoutedEventArgs>(this.RenrozoButton_Click);

            // Swapping the handler out first means a second click during the awaited start or stop
            // is ignored rather than re-entering this method. It is re-attached only after the
            // await, so if StopListeningAsync or StartListeningAsync throws, the button stays without its handler.
            if (this._newBorderoController.IsCapturing()) {
                // The branch is chosen from the controller's capture state at the moment of the
                // click.
                await this.StopListeningAsync();
            } else {
                await this.StartListeningAsync();
            }

            this.RenrozoButton.Click += new EventHandler<RoutedEventArgs>(this.RenrozoButton_Click);
        }

        /// <summary>
        /// Prepares the view and switches the application mode.
        /// </summary>
        async Task ChangeAppModeAsync() {
            // Drag and drop is enabled before the animation is awaited, so drops are accepted
            // while it plays; the mode switch waits for the animation.
            this.EnableDragDrop();
            await this.StartInserisciManualeAnimationAsync();
            this._dataContext.GoToFinalReview(FinalReviewMode.뙇);
        }

        /// <summary>
        /// Runs the reload step without resetting.
        /// </summary>
        async Task RefreshAsync() {
            // Passes false, whereas ResetListeningAsync passes true after hiding the recognition
            // text.
            await this.ShowPromptAsync(false);
        }

        /// <summary>
        /// Starts the listening reset without waiting for it.
        /// </summary>
        async Task StartResetListeningAsync() {
            // The returned task is discarded, so callers see this method finish at once and never
            // observe exceptions from the reset.
            _ = this.ResetListeningAsync();
        }

        /// <summary>
        /// Loads the files known to the bordero controller.
        /// </summary>
        async Task ReloadControllerFilesAsync() {
            // Recognition is enabled only after the last sent files finish recognizing; if
            // recognition throws, the flag stays unchanged and the highlight remains.
            await this.RecognizeFilesAsync(this._newBorderoController.LastSentFiles());
            this._newBorderoController.SetRecognitionEnabled(true);
            this.ClearInserisciManualeHighlight();
        }

        /// <summary>
        /// Displays the main file opening dialog, filtering for supported audio file formats allowing multiple file queueing.
        /// </summary>
        async Task ChooseFilesAsync() {
            // Swaps the hint animation for the file choice animation while the picker is open.
            this.StopHintTextAnimation();
            this.StartScegliFileAnimation();

            try {
                // The null-forgiving operator assumes the view is attached to a top level; if it
                // is not, the exception lands in the empty catch below and only the cleanup runs.
                var files = await TopLevel.GetTopLevel(this)!.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions {
                    AllowMultiple = true,
                    Title = Renrozo.Resources.Resources.SelectFile,
                    FileTypeFilter = new FilePickerFileType[]
                    {
                        new(Renrozo.Resources.Resources.AudioFile) {
                            // Only files matching the configured audio patterns are offered, and
                            // AllowMultiple lets several be queued in one pick.
                            Patterns = global::Models.FixSettings.AudioFilePatterns
                        }
                    }
                });

                // LocalPath turns each picked file URI into a file system path for the recognizer.
                var pathes = files?.Select(e => e.Path.LocalPath).ToList();

                // Cancelling yields no files, so Any is false and recognition is skipped; picker
                // or recognition errors are swallowed, so the cleanup after the try always runs.
                if (pathes!.Any()) {
                    await this.RecognizeFilesAsync(pathes);
                }
            }
            catch {
            }

            // With a null controller the comparison is false and this block is skipped; only the
            // AbbonamentoLive plan stops the listening animation and restarts the hint text.
            if (this._newBorderoController?.CurrentPlan() == global::Renrozo.SubscriptionType.AbbonamentoLive) {
                this.StopRenrozoListeningAnimation();
                this.ClearRenrozoSecondaryState();
                this.StopScegliFileAnimation();
                this.StartHintTextAnimation();
            }

            this.ClearScegliFileHighlight();
            this.StopInserisciAndDownloadAnimations();
            this.EnableDragDrop();
            this.ClearInserisciManualeHighlight();
            this.ClearDownloadHighlight();
            // Not awaited, so this method returns before the reset's prompt is shown.
            _ = this.ResetListeningAsync();
        }

        /// <summary>
        /// Processes external drag and drop insertion onto the component UI loop.
        /// </summary>
        void OnPlaylistDrop(object? sender, DragEventArgs e) {
            // Invoke runs synchronously on the UI thread, so the copy effect is set before the
            // handler continues.
            Dispatcher.UIThread.Invoke(() => e.DragEffects = DragDropEffects.Copy);

            // A null file list becomes an empty sequence. Paths are kept when their extension
            // equals either value from a.xt, ignoring case. The query is lazy, so it is evaluated
            // only when RecognizeFilesAsync enumerates it inside the posted lambda.
            var dragged = (e.DataTransfer
                .TryGetFiles() ?? [])
                .Select(file => file.Path.LocalPath)
                .Where(p => string.Equals(System.IO.Path.GetExtension(p), a.xt.똏(), StringComparison.InvariantCultureIgnoreCase)
                         || string.Equals(System.IO.Path.GetExtension(p), a.xt.똛(), StringComparison.InvariantCultureIgnoreCase));

            // Recognition is posted to the UI thread and not awaited, so the drop handler returns
            // immediately; its exceptions are ignored.
            _ = Dispatcher.UIThread.InvokeAsync(async () => {
                try {
                    await this.RecognizeFilesAsync(dragged);
                }
                catch {
                }
            });
        }

        /// <summary>
        /// Resets listening and reloads the current state.
        /// </summary>
        async Task ResetListeningAsync() {
            // The order matters: the animation stops, the recognition text is fully hidden, and
            // only then is the prompt shown with true.
            this.StopRenrozoListeningAnimation();
            await this.HideRecognitionTextAsync();
            await this.ShowPromptAsync(true);
        }

        /// <summary>
        /// Stops the listening animation, reloads and restores the listening controls.
        /// </summary>
        async Task StopAndResetAsync() {
            // The pulse is reset before the prompt is awaited. The hint animation is stopped and
            // then started again, which restarts it from the beginning.
            ButtonPulse.Reset(this.AnimazioneRenrozoEllipse);
            await this.ShowPromptAsync(false);
            this.StopRenrozoListeningAnimation();
            this.StopScegliFileAnimation();
            this.StopHintTextAnimation();
            this.EnableDragDrop();
            this.StartHintTextAnimation();
            this.StopInserisciAndDownloadAnimations();
            this.ClearInserisciManualeHighlight();
            this.ClearRenrozoSecondaryState();
            // The reset is not awaited, so the label below can be set before the reset reaches
            // ShowPromptAsync(true).
            _ = this.ResetListeningAsync();
            this.CliccaPerAnalizzareText.Text = Renrozo.Resources.Resources.StartListening;
        }
        
        /// <summary>
        /// Updates the billing progress animation on the UI thread.
        /// </summary>
        void OnUpdateBillingTime(object? sender, global::Models.ListeningTickEventArgs args) {
            // Invoke blocks the tick's raising thread until the pulse is drawn; the null check
            // covers ticks that arrive when the ellipse is absent.
            Dispatcher.UIThread.Invoke(() => {
                if (this.AnimazioneRenrozoEllipse == null) {
                    return;
                }

                try {
                    // Exceptions from Grow are swallowed, so a failed frame never reaches the code
                    // that raised the tick.
                    ButtonPulse.Grow(this.AnimazioneRenrozoEllipse, args.Progress(), 1.15);
                }
                catch {
                }
            });
        }

        /// <summary>
        /// Updates controls and listening state when the application mode changes.
        /// </summary>
        async Task OnAppModeChangedAsync(global::Models.AcquisitionMode appMode) {
            // Plan and capture state are read once, before dispatching, and the lambda uses this
            // snapshot.
            var subscriptionType = this._newBorderoController?.CurrentPlan();
            var isRecording = this._newBorderoController?.IsCapturing() == true;
            // For example, a view that is not capturing on a plan other than AbbonamentoLive gets
            // false here, and the download button is hidden and disabled.
            var showDownloadButton = (isRecording || subscriptionType == global::Renrozo.SubscriptionType.AbbonamentoLive);

            await Dispatcher.UIThread.InvokeAsync(async () => {
                if (appMode == global::Models.AcquisitionMode.뙠) {
                    // The listening animation stops only when no capture is running, so an active
                    // capture keeps its pulse.
                    if (this._newBorderoController != null && !this._newBorderoController.IsCapturing()) {
                        this.StopRenrozoListeningAnimation();
                    }
                    
                    this.StopScegliFileAnimation();
                    this.StopHintTextAnimation();

                    if (this._newBorderoController != null) {
                        // The AbbonamentoLive plan keeps the listening button enabled; any other
                        // plan disables it and shows the drag or select text in place of the click
                        // prompt.
                        if (subscriptionType == global::Renrozo.SubscriptionType.AbbonamentoLive) {
                            this.StartHintTextAnimation();
                            this.RenrozoButton.IsEnabled = true;
                            if (isRecording) { this.ClearRenrozoSecondaryState(); }
                        } else {
                            this.CliccaPerAnalizzareText.IsVisible = false;
                            this.TrascinaOSelezionaText.IsVisible = true;
                            this.TrascinaOSelezionaText.Opacity = 1;
                            this.RenrozoButton.IsEnabled = false;
                        }

                        if (showDownloadButton) {
                            this.DownloadButtonGrid.IsVisible = true;
                            this.DownloadButton.IsEnabled = true;
                        } else {
                            this.DownloadButtonGrid.IsVisible = false;
                            this.DownloadButton.IsEnabled = false;
                        }
                    }

                    // These controls are restored even when the controller is null.
                    this.ScegliFileButton.IsEnabled = true;
                    this.AnimazioneRenrozoEllipse.IsVisible = true;
                    this.AnimazioneScegliFileEllipse.IsVisible = true;

                    this.StopInserisciAndDownloadAnimations();
                    _ = this.ResetListeningAsync();
                    this.CliccaPerAnalizzareText.Text = Renrozo.Resources.Resources.StartListening;
                    this.AttachHandlers();
                    
                    // The flag is set by the 뙃 branch; when capture was ended on leaving,
                    // listening restarts here after the handlers are attached.
                    if (this._wasListeningBeforeAppModeChanged) {
                        await this.StartListeningAsync();
                    }
                    
                    return;
                }

                // Any mode other than 뙠 or 뙃 leaves the controls untouched.
                if (appMode == global::Models.AcquisitionMode.뙃) {
                    this.RenrozoButton.IsEnabled = false;
                    this.ScegliFileButton.IsEnabled = false;
                    this.DownloadButtonGrid.IsVisible = false;
                    this.AnimazioneRenrozoEllipse.IsVisible = false;
                    this.AnimazioneScegliFileEllipse.IsVisible = false;

                    // isRecording is the snapshot taken before dispatching, not the live state.
                    if (isRecording) {
                        this._wasListeningBeforeAppModeChanged = true;
                        // The tick handler is removed before capture ends, so no further billing
                        // ticks reach this view; delegate equality matches the existing
                        // subscription.
                        ControllerBase.RemoveListeningTickHandler(new EventHandler<global::Models.ListeningTickEventArgs>(this.OnUpdateBillingTime));
                        this._newBorderoController!.EndListening(false);
                    } else {
                        this._wasListeningBeforeAppModeChanged = false;
                    }

                    this.StopRenrozoListeningAnimation();
                    this.StopScegliFileAnimation();
                    this.StopHintTextAnimation();
                    this.ClearDownloadHighlight();
                    this.CliccaPerAnalizzareText.Text = Renrozo.Resources.Resources.StartSongsInsert;
                    // Not awaited, so the dispatched lambda completes before the prompt refresh
                    // finishes.
                    _ = this.RefreshAsync();
                }
            });
        }
    }
}
