/*
 * Page model whose only behavior is keeping its routing host screen.
 */
using ReactiveUI;
using ReactiveUI.Avalonia;

namespace Pages;

public class InfoViewModel : Views.PageViewModel
{
	public InfoViewModel(IScreen screen)
	{
		HostScreen = screen;
	}
}
