using Avalonia;
using Avalonia.Controls;
using ReactiveUI;
using ReactiveUI.Avalonia;

namespace 뙉;

/// <summary>
/// Options screen; it stores only its host screen.
/// </summary>
public class 똙 : 똜.똬
{
	public 똙(IScreen screen)
	{
		HostScreen = screen;
	}
}
