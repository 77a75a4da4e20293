/*
 * Drives the footer from its FooterViewModel: it starts one album search per artist, resets the
 * copilot, toggles recording and finishes a bordero. FoundAlbums links SearchAlbums and
 * ResetCopilot: the first sets it after starting a search and the second clears it so another
 * search can run. View-model reads and writes run on the Avalonia UI thread.
 */
using Avalonia.Threading;
using Renrozo.Resources;
using Renrozo.ViewModels;
using ReactiveUI.Avalonia;
using System;
using System.Threading.Tasks;

namespace Renrozo.Controls;

public partial class FooterControl : ReactiveUserControl<FooterViewModel>
{
    ///<summary>Searches for artist albums.</summary>
    public async void SearchAlbums()
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (ViewModel!.PlayingPlaylist)
                return;

            if (!string.IsNullOrWhiteSpace(ViewModel!.Artist)
            && ViewModel.Artist != global::Renrozo.Resources.Resources.AllArtistsWithNumberOfCuts && !ViewModel!.FoundAlbums)
            {
                _ = SearchAlbumsAsync();
                // The flag is set as soon as the search is launched, not when it ends, so a second
                // call made while the search is still running is turned away.
                ViewModel.FoundAlbums = true;
                return;
            }
        });
    }

    ///<summary>Resets the copilot.</summary>
    public async void ResetCopilot()
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Only a match with UniqueArtistsSingular resets anything; clearing FoundAlbums then
            // lets SearchAlbums start again.
            if (ViewModel!.Artist == ViewModel!.UniqueArtistsSingular)
            {
                CopilotManager.ResetCopilot();
                ViewModel!.FoundAlbums = false;
            }
        });
    }

    ///<summary>Starts or stops recording.</summary>
    public async Task StartStopRecording(bool stopContinuouslyRecording)
    {
        BorderoReviewController.RegisterStatusHandler(OnReviewStatusChanged);

        if (_finalReviewController is not null)
        {
            // ToggleRecording runs on a thread-pool thread and is skipped when there is no
            // controller, but the buttons below are still updated either way.
            await System.Threading.Tasks.Task.Run(() => ToggleRecording(stopContinuouslyRecording));
        }

        await Dispatcher.UIThread.InvokeAsync(() => UpdateRecordingButtons(stopContinuouslyRecording));
    }

    ///<summary>Validates the bordero and saves it when it is complete.</summary>
    public async void FinishBordero()
    {
        // The in-progress message is sent before validation is awaited.
        _finalReviewController?.CountDownValidation(new CountdownEventArgs(global::Renrozo.Resources.Resources.BorderoValidationInProgress, false));

        if (_finalReviewController is not null)
        {
            var result = await _finalReviewController.FinishAndValidateBorderoAsync();
            // Success saves and raises OnBorderoSaved. A correctable error saves and then asks the
            // user to choose. Any other result does nothing.
            if (result == FinishValidationResult.Success)
            {
                ((BorderoReviewController?)_finalReviewController)?.SaveExit();
                await Dispatcher.UIThread.InvokeAsync(OnBorderoSaved);
            }
            else if (result == FinishValidationResult.FoundCorrectableError)
            {
                BorderWindow borderWindow = new(global::Renrozo.Resources.Resources.BorderoSongIncomplete, global::Renrozo.Resources.Resources.CorrectManually, global::Renrozo.Resources.Resources.RemoveAutomatically);
                // The handler is subscribed before the window is shown, so the user's choice
                // reaches OnClosedWithCommand.
                borderWindow.ClosedWithCommand += OnClosedWithCommand;
                ((BorderoReviewController?)_finalReviewController)?.SaveExit();
                BorderWindow.ShowOverAllWindows(borderWindow);
            }
        }
    }
}
