/*
 * Routed page model that holds a navigation mode and, depending on the constructor used, either a
 * session item or a list of tracks. It offers two ways to leave the page. Each exit first awaits
 * TaskToExecute, so the router's current page can react to the departure or delay it. It then
 * resets the router stack to a new page built on the same host screen.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using Views;

namespace Pages;

/// <summary>
///     마스킹 해제를 진행합니다.
/// </summary>
public class FinalReviewViewModel : PageViewModel {
    // 생성자
    public FinalReviewViewModel(ReactiveUI.IScreen screen) {
        HostScreen = screen;
    }

    public FinalReviewViewModel(ReactiveUI.IScreen screen, Views.FinalReviewMode navigation, BorderoSession borderoItem) {
        HostScreen = screen;
        NavigationParameter = navigation;
        BorderoItem = borderoItem;
    }

    /// <summary>
    /// The constructors differ only in which of NavigationParameter, BorderoItem and Songs they
    /// set; any that are left unset stay at their default value.
    /// </summary>
    public FinalReviewViewModel(ReactiveUI.IScreen screen, Views.FinalReviewMode navigation, List<Models.DeviceHistoryTrack> songs) {
        HostScreen = screen;
        NavigationParameter = navigation;
        Songs = songs;
    }

    public FinalReviewViewModel(ReactiveUI.IScreen screen, Views.FinalReviewMode navigation) {
        HostScreen = screen;
        NavigationParameter = navigation;
    }

    public BorderoSession BorderoItem { get; }
    public List<Models.DeviceHistoryTrack> Songs { get; }


    public Views.FinalReviewMode NavigationParameter { get; }

    public async void GoToSettings() {
        await TaskToExecute(typeof(SettingsViewModel));
        // NavigateAndReset clears the back stack before pushing, so settings becomes the only page
        // on it.
        await HostScreen.Router.NavigateAndReset.Execute(new SettingsViewModel(HostScreen));
    }

    public async void GoToSending() {
        await TaskToExecute(typeof(SendViewModel));
        await HostScreen.Router.NavigateAndReset.Execute(new SendViewModel(HostScreen));
    }
}
