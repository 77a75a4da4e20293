using System;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Avalonia;

namespace Pages;

/// <summary>
/// Upload screen; its only move resets the stack to 뙈.
/// </summary>
public class UploaderViewModel : Views.PageViewModel
{
	public UploaderViewModel(IScreen screen)
	{
		HostScreen = screen;
	}

	public async void GoToHub()
	{
		// Preparing first means UploadHubViewModel is ready before it is shown.
		await LeaveForAsync(typeof(UploadHubViewModel));
		await HostScreen.Router.NavigateAndReset.Execute(new UploadHubViewModel(HostScreen));
	}
}
