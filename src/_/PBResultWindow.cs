using Avalonia;
using Avalonia.Controls;
using ReactiveUI;
using ReactiveUI.Avalonia;
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using 똜;

namespace 뙉;

/// <summary>
/// Sheet results screen; it can be built with or without a navigation parameter.
/// </summary>
public partial class 똋 : 똜.똬
{
	public 똋(IScreen screen)
	{
		HostScreen = screen;
	}

	/// <summary>
	/// Stays at its default when the one-argument constructor is used.
	/// </summary>
	public 뙁 NavigationParameter { get; }
	public 똋(IScreen screen, 뙁 parameter)
	{
		HostScreen = screen;
		NavigationParameter = parameter;
	}

	public async void 뙍()
	{
		await 뙍(typeof(똙));
		await HostScreen.Router.NavigateAndReset.Execute(new 똙(HostScreen));
	}
	public async void 똜()
	{
		await 뙍(typeof(뙊));
		await HostScreen.Router.NavigateAndReset.Execute(new 뙊(HostScreen));
	}
	public async void 뙠()
	{
		// Opens 똀 in mode 뙁.뙝 without an item, unlike the mapping screen.
		await 뙍(typeof(똀));
		await HostScreen.Router.NavigateAndReset.Execute(new 똀(HostScreen, global::똜.뙁.뙝));
	}
}
