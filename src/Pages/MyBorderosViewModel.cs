/*
 * Page model whose only behavior is storing the routing host screen passed to its constructor.
 */
using ReactiveUI;
using ReactiveUI.Avalonia;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Views;

namespace Pages;

public class MyBorderosViewModel : Views.PageViewModel
{
	public MyBorderosViewModel(IScreen screen)
	{
		HostScreen = screen;
	}
}
