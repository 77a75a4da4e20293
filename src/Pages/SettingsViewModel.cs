/*
 * Page model that only keeps the host screen it is routed in.
 */
using Avalonia;
using Avalonia.Controls;
using ReactiveUI;
using ReactiveUI.Avalonia;

namespace Pages;

public class SettingsViewModel : Views.PageViewModel
{
	public SettingsViewModel(IScreen screen)
	{
		HostScreen = screen;
	}
}
