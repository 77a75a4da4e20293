using ReactiveUI;
using ReactiveUI.Avalonia;
using System;

namespace 뙉;

/// <summary>
/// Start screen; it holds only the host screen and runs the startup routine.
/// </summary>
public class 똆 : 똜.똬
{
	public 똆(IScreen screen)
	{
		HostScreen = screen;
	}

	public async void 뙍()
	{
		// The prepare step must finish before the startup routine runs.
		await 뙍(typeof(global::뙍.똷));
		await global::뙍.뙠.뙍().뙉();
	}
}
