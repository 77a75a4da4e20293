/*
 * Task-selection page model that moves to the final review page, replacing the router stack. It
 * first runs the inherited leave step. One overload passes only a mode; the other passes a track
 * list, with the mode fixed to 뙉.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using ReactiveUI;
using Views;

namespace Pages;

/// <summary>
/// 작업 선택 화면입니다.
/// </summary>
public class NewBorderoViewModel : PageViewModel {
    public NewBorderoViewModel(IScreen screen) {
        HostScreen = screen;
    }

    /// <summary>
    /// True for a path that names a file, not a folder.
    /// </summary>
    public bool isFile(string path) => System.IO.File.Exists(path);

    public async void GoToFinalReview(Views.FinalReviewMode navigateParameter) {
        await TaskToExecute(typeof(FinalReviewViewModel));
        await HostScreen.Router.NavigateAndReset.Execute(new FinalReviewViewModel(HostScreen, navigateParameter));
    }

    /// <summary>
    /// Unlike the overload above, this one hands the track list to the review page.
    /// </summary>
    public async void GoToFinalReview(List<Models.DeviceHistoryTrack> songs) {
        await TaskToExecute(typeof(FinalReviewViewModel));
        await HostScreen.Router.NavigateAndReset.Execute(new FinalReviewViewModel(HostScreen, global::Views.FinalReviewMode.뙉, songs));
    }
}
