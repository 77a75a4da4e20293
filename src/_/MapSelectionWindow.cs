using Avalonia;
using Avalonia.Controls;
using ReactiveUI;
using ReactiveUI.Avalonia;
using System;
using System.Reactive.Linq;
using 똜;

namespace 뙉;

/// <summary>
/// Mapping choice screen; every move replaces the navigation stack, so no back history remains.
/// </summary>
public class 뙊 : 똜.똬
{
	public 뙊(IScreen screen)
	{
		HostScreen = screen;
		// The hub has no view of its own: once shown, it opens the song acquisition page (after the
		// navigation that showed it has ended).
		screen.Router.CurrentViewModel.Where(page => page == this).Take(1).Subscribe(_ => Avalonia.Threading.Dispatcher.UIThread.Post(뙍));
	}

	public async void 뙍()
	{
		// Each move awaits the prepare step first so the target screen is ready when shown.
		await 뙍(typeof(뙌));
		await HostScreen.Router.NavigateAndReset.Execute(new 뙌(HostScreen));
	}
	public async void 똜()
	{
		await 뙍(typeof(똙));
		await HostScreen.Router.NavigateAndReset.Execute(new 똙(HostScreen));
	}

	public async void 뙠()
	{
		await 뙍(typeof(똆));
		await HostScreen.Router.NavigateAndReset.Execute(new 똆(HostScreen));
	}

	/// <summary>
	/// Opens 똀 in mode 뙁.똲 with the chosen item.
	/// </summary>
	public async void 뙍(뙂 borderoItem)
	{
		await 뙍(typeof(똀));
		await HostScreen.Router.NavigateAndReset.Execute(new 똀(HostScreen, global::똜.뙁.똲, borderoItem));
	}
}
