/*
 * Reloads the account page by first awaiting LeaveForAsync with the AcquisitionMode type, then
 * having the main window show it.
 */
using ReactiveUI;
using ReactiveUI.Avalonia;
using System;

namespace Pages;

public class AccountViewModel : Views.PageViewModel
{
	public AccountViewModel(IScreen screen)
	{
		HostScreen = screen;
	}

	public async void ReloadAccountPage()
	{
		await LeaveForAsync(typeof(global::Models.AcquisitionMode));
		await global::Models.MainWindowAccess.GetMainWindow().ShowAccountPageAsync();
	}
}
