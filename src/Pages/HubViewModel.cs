using Avalonia;
using Avalonia.Controls;
using ReactiveUI;
using ReactiveUI.Avalonia;
using System;
using System.Reactive.Linq;
using Views;

namespace Pages;

/// <summary>
/// Mapping choice screen; every move replaces the navigation stack, so no back history remains.
/// </summary>
public class HubViewModel : Views.PageViewModel
{
	public HubViewModel(IScreen screen)
	{
		HostScreen = screen;
		// The hub has no view of its own: once shown, it opens the song acquisition page (after the
		// navigation that showed it has ended).
		screen.Router.CurrentViewModel.Where(page => page == this).Take(1).Subscribe(_ => Avalonia.Threading.Dispatcher.UIThread.Post(GoToNewBordero));
	}

	public async void GoToNewBordero()
	{
		// Each move awaits the prepare step first so the target screen is ready when shown.
		await LeaveForAsync(typeof(NewBorderoViewModel));
		await HostScreen.Router.NavigateAndReset.Execute(new NewBorderoViewModel(HostScreen));
	}
	public async void GoToSettings()
	{
		await LeaveForAsync(typeof(SettingsViewModel));
		await HostScreen.Router.NavigateAndReset.Execute(new SettingsViewModel(HostScreen));
	}

	public async void GoToAccount()
	{
		await LeaveForAsync(typeof(AccountViewModel));
		await HostScreen.Router.NavigateAndReset.Execute(new AccountViewModel(HostScreen));
	}

	/// <summary>
	/// Opens FinalReviewViewModel in mode FinalReviewMode.똲 with the chosen item.
	/// </summary>
	public async void OpenBordero(BorderoSession borderoItem)
	{
		await LeaveForAsync(typeof(FinalReviewViewModel));
		await HostScreen.Router.NavigateAndReset.Execute(new FinalReviewViewModel(HostScreen, global::Views.FinalReviewMode.똲, borderoItem));
	}
}
