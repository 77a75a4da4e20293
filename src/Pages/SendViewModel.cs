/*
 * Page model for the send screen, with navigation to settings, the hub or final review. Each
 * navigation first awaits LeaveForAsync with the target page type, then NavigateAndReset clears
 * the navigation stack and shows a new page built on the same host screen.
 */
using Avalonia;
using Avalonia.Controls;
using ReactiveUI;
using ReactiveUI.Avalonia;
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Views;

namespace Pages;

public partial class SendViewModel : Views.PageViewModel
{
	public SendViewModel(IScreen screen)
	{
		HostScreen = screen;
	}

	/// <summary>
	/// Set only by the two-argument constructor; the one-argument constructor leaves it at the
	/// enum's default value.
	/// </summary>
	public FinalReviewMode NavigationParameter { get; }
	public SendViewModel(IScreen screen, FinalReviewMode parameter)
	{
		HostScreen = screen;
		NavigationParameter = parameter;
	}

	public async void GoToSettings()
	{
		await LeaveForAsync(typeof(SettingsViewModel));
		await HostScreen.Router.NavigateAndReset.Execute(new SettingsViewModel(HostScreen));
	}
	public async void GoToHub()
	{
		await LeaveForAsync(typeof(HubViewModel));
		await HostScreen.Router.NavigateAndReset.Execute(new HubViewModel(HostScreen));
	}
	public async void GoToFinalReview()
	{
		// Opens FinalReviewViewModel in mode FinalReviewMode.뙝 without an item, unlike the mapping screen.
		await LeaveForAsync(typeof(FinalReviewViewModel));
		await HostScreen.Router.NavigateAndReset.Execute(new FinalReviewViewModel(HostScreen, global::Views.FinalReviewMode.뙝));
	}
}
