/*
 * Runs the review page's startup and several of its UI events. Initialize creates the review
 * controller, attaches the view's handlers to it and to the shared ControllerBase events, then
 * branches on the navigation parameter to open a bordero, add device songs, resume recognition or
 * start a manual one. Both import paths add rows to that same controller: per CSV file through
 * SongsImporter, or track by track once playlist fields are mapped. Most paths end by refreshing
 * the song counter on the UI thread. _finalReviewController is the state that most handlers read
 * after Initialize sets it.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

namespace Views {
    public partial class FinalReviewView : ReactiveUI.Avalonia.ReactiveUserControl<global::Pages.FinalReviewViewModel> {
        private async void OnPageModeChanged(object? sender, global::Models.PageModeEventArgs appMode) {
            await ApplyPageModeAsync(appMode.Mode());
        }

        private async void Refresh() {
            await Dispatcher.UIThread.InvokeAsync(UpdateSongCounter);
        }

        /// <summary>
        /// Each file is imported in its own UI-thread call and awaited before the next one starts,
        /// so files go in list order. The counter is refreshed once, after all files, and only when
        /// the controller is not recognizing, capturing or saving.
        /// </summary>
        private async void ImportCsvFiles(List<string> csvFiles) {
            foreach (var csvFile in csvFiles) {
                await Dispatcher.UIThread.InvokeAsync(async () => {
                    var songsImporter = new SongsImporter(_dataContext, _playerService!);
                    await songsImporter.ImportFromCsvAsync(csvFile, _finalReviewController!, _ctsForExport!.Token);
                });
            }

            if (_finalReviewController is { }) {
                if (_finalReviewController.IsRecognizingFiles() is false && _finalReviewController.IsCapturing() is false && _finalReviewController.IsSaving() is false) {
                    await Dispatcher.UIThread.InvokeAsync(UpdateSongCounter);
                }
            }
        }

        private async void OnPlaylistFieldsMapped(object? sender, global::Models.PlaylistImportEventArgs args) {
            if (sender is PlaylistImport importer) {
                // Detaches from the importer so a later mapped event from the same importer does
                // not start this import again.
                importer.RemoveMappedHandler(new EventHandler<global::Models.PlaylistImportEventArgs>(OnPlaylistFieldsMapped));
            }

            // The busy notice joins the import resource text, the a.xt.똄() value and the playlist
            // title. EndWork below runs whether the loop finishes, breaks or throws.
            _finalReviewController?.BeginWork(new ReviewNotice(string.Concat(Renrozo.Resources.Resources.SongsImportFromFile, a.xt.똄(), args.GetTitle()), false));

            try {
                await foreach (var track in global::Models.CsvPlaylistReader.EnumerateTracks(args.GetFilePath(), args.GetTitleField(), args.GetArtistField(), args.GetComposerField(), args.GetFileField())) {
                    // Stops reading if the controller has been cleared while tracks are still
                    // being enumerated.
                    if (_finalReviewController is null) {
                        break;
                    }

                    // A composer is looked up only when the CSV left it blank, using the artist
                    // and title with SongSource.Brano. Composers already in the file are kept.
                    if (string.IsNullOrWhiteSpace(track.TrackCompositor)) {
                        track.TrackCompositor = await _finalReviewController.FindComposerAsync(track.TrackArtist, track.TrackTitle, global::Views.SongSource.Brano);
                    }

                    // Rows are added one at a time in CSV order, and each add is awaited.
                    await _finalReviewController.AddRowAsync(track);
                }
            } catch {
            }

            ((global::Views.ControllerBase)_finalReviewController)?.EndWork();
        }

        private async void Initialize() {
            UpdateStepIndicators();
            // The handlers are attached before NewBordero and before any mode branch loads data,
            // so that changes raised by those loads reach this view.
            _finalReviewController = new global::Pages.FinalReviewController();
            _finalReviewController.AddChangedHandler(new EventHandler(OnBorderoChanged));
            _finalReviewController.AddRowChangedHandler(new EventHandler<global::Models.RowChangedEventArgs>(OnRowChanged));
            _finalReviewController.AddBusyChangedHandler(new EventHandler<bool>(OnBusyChanged));
            _finalReviewController.SongsChanged += new EventHandler(OnSongsChanged);
            global::Views.ControllerBase.AddProfileChangedHandler(new EventHandler(OnProfileChanged));
            global::Views.ControllerBase.AddPageModeHandler(new EventHandler<global::Models.PageModeEventArgs>(OnPageModeChanged));
            _finalReviewController.NewBordero();
            await Dispatcher.UIThread.InvokeAsync(BindRows);

            var navigationParameter = _dataContext.NavigationParameter;
            var clientSize = global::Models.MainWindowAccess.GetMainWindow().GetObservable(TopLevel.ClientSizeProperty);
            // FitListHeight runs on each client-size change of the main window. The subscription
            // is kept in _sizeChangedDisposable.
            _sizeChangedDisposable = clientSize.Subscribe(new Action<Size>(FitListHeight));
            await Dispatcher.UIThread.InvokeAsync(EnableFilesDrop);
            await Dispatcher.UIThread.InvokeAsync(AddLogoAnimationClass);

            if (navigationParameter == global::Views.FinalReviewMode.뙝) {
                await Dispatcher.UIThread.InvokeAsync(ReopenSentBordero);
            } else if (navigationParameter == global::Views.FinalReviewMode.똲) {
                var borderoItem = _dataContext.BorderoItem;
                // The scroll viewer is disabled and the loaded handler is attached before
                // OpenBordero, so that the loaded event is not missed.
                _isScrollViewerEnabled = false;
                _finalReviewController.AddBorderoLoadedHandler(new EventHandler(OnBorderoLoaded));
                _finalReviewController.OpenBordero(borderoItem);
                await Dispatcher.UIThread.InvokeAsync(UpdateSongCounter);
            } else if (navigationParameter == global::Views.FinalReviewMode.뙉) {
                // Device songs are added inside a BeginWork(null)/EndWork pair, so the page shows
                // as busy during the add.
                _finalReviewController.BeginWork(null);
                var songs = _dataContext.Songs;
                await _finalReviewController.AddDeviceSongsAsync(songs, global::Views.SongSource.DownloadedFromDevice);
                await Dispatcher.UIThread.InvokeAsync(UpdateSongCounter);
                _finalReviewController.EndWork();
            } else if (navigationParameter == global::Views.FinalReviewMode.똜) {
                // This branch resumes whatever the controller is still doing. Recognized songs are
                // shown only when nothing is running and at least one song has been acquired.
                if (_finalReviewController.IsRecognizingFiles()) {
                    await Dispatcher.UIThread.InvokeAsync(OnUploadConfirmed);
                }

                if (_finalReviewController.IsCapturing()) {
                    _finalReviewController.AddSongRecognisedHandler(new EventHandler<global::Models.AcquiredSong>(OnSongRecognized));
                    await Dispatcher.UIThread.InvokeAsync(ContinueListening);
                }

                if (_finalReviewController.IsRecognizingFiles() is false && _finalReviewController.IsCapturing() is false && _finalReviewController.IsSaving() is false && _finalReviewController.GetAcquiredSongs().Count > 0) {
                    await Dispatcher.UIThread.InvokeAsync(ShowRecognizedSongs);
                }
            } else if (navigationParameter == global::Views.FinalReviewMode.뙇) {
                await Dispatcher.UIThread.InvokeAsync(StartManualBordero);
            }

            // The counter is refreshed for every mode, including when no branch matched.
            await Dispatcher.UIThread.InvokeAsync(UpdateSongCounter);
            await Dispatcher.UIThread.InvokeAsync(RemoveLogoAnimationClass);
            // Navigation handlers are attached last, after loading has finished.
            _dataContext.NavigatingFrom += OnPageNavigatingFrom;
            _dataContext.NavigatedFrom += OnPageNavigatedFrom;
        }

        private async void OnElementTapped(object? sender, TappedEventArgs e) {
            // RowTap carries the view and the event args, so that Select can run later on the UI
            // thread.
            var tapHandler = new RowTap { view = this, e = e };
            await Dispatcher.UIThread.InvokeAsync(tapHandler.Select);
        }

        private async void OnActionTapped(object? sender, TappedEventArgs e) {
            await Dispatcher.UIThread.InvokeAsync(UpdateSongCounter);
            // Marking the tap handled keeps parent handlers that skip handled events from also
            // reacting to it.
            e.Handled = true;
        }
    }
}
