using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Renrozo.Views;
using ReactiveUI;
using Xunit;

namespace Renrozo.Tests;

public class StartTests
{
    [AvaloniaFact]
    public async Task MainWindowOpensOnMyBorderosAndNavigates()
    {
        await TestApp.ServicesAsync();
        var window = new MainWindow();
        window.Show();
        Dispatcher.UIThread.RunJobs();

        Assert.Same(window, MainWindow.Instance);
        Assert.Same(window, 뙍.뙠.뙍());
        Assert.Single(window.GetVisualDescendants().OfType<MyBorderosView>());
        Assert.False(window.FindControl<Border>("Overlay")!.IsVisible);

        window.FindControl<Renrozo.UI.Controls.NavButton>("SettingsButton")!.ViewModel!.Command.Execute(null);
        Dispatcher.UIThread.RunJobs();
        var router = ((똜.똔)window.FindControl<똜.MainView>("MainView")!.DataContext!).Router;
        Assert.IsType<뙉.똙>(router.GetCurrentViewModel());
        window.Close();
    }
}
