using ReactiveUI;
using ReactiveUI.Avalonia;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using 똜;

namespace 뙉;

/// <summary>
/// Sheet setup screen; it stores only its host screen.
/// </summary>
public class 똾 : 똜.똬
{
	public 똾(IScreen screen)
	{
		HostScreen = screen;
	}
}
