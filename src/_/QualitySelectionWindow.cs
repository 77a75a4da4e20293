using ReactiveUI;
using ReactiveUI.Avalonia;

namespace 뙉;

/// <summary>
/// Quality choice screen; it stores only its host screen.
/// </summary>
public class 똣 : 똜.똬
{
	public 똣(IScreen screen)
	{
		HostScreen = screen;
	}
}
