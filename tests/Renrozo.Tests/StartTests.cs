/*
 * Checks the headless main window in two starts. With the token cleared, the window opens on the
 * sign-in page with navigation and overlay hidden. After a sign-in through TestApp, it waits for
 * the borderos page, runs the settings button's command, and reads the router's current view
 * model, then signs out for the next test.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ReactiveUI;
using Renrozo.AuthenticationViews;
using Renrozo.Common.Utils.Lib.API;
using Xunit;

namespace Renrozo.Tests;

public class StartTests
{
    [AvaloniaFact]
    public async Task MainWindowOpensOnSignInAndNavigatesFromItsButtons()
    {
        await TestApp.ServicesAsync();
        // Clearing the token makes the window start signed out, which the LoginView assertion
        // below depends on.
        BaseController.CurrentLoginRequest.Token = null;
        BaseController.CurrentLoginRequest.StoreUser = false;
        var window = new MainWindow();
        window.Show();
        // Runs the queued UI work so the visual tree is built before controls are looked up.
        Dispatcher.UIThread.RunJobs();

        Assert.Same(window, MainWindow.Instance);
        Assert.Same(window, global::Models.MainWindowAccess.GetMainWindow());
        Assert.Single(window.GetVisualDescendants().OfType<LoginView>());
        Assert.False(window.FindControl<StackPanel>("NavigationPanel")!.IsVisible);
        Assert.False(window.FindControl<Border>("Overlay")!.IsVisible);

        window.Close();

        // A signed-in start opens the first page, and the buttons move between the pages.
        window = await TestApp.SignedInWindowAsync();
        await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<Renrozo.Views.MyBorderosView>().Any());
        Assert.True(window.FindControl<StackPanel>("NavigationPanel")!.IsVisible);

        window.FindControl<Renrozo.UI.Controls.NavButton>("SettingsButton")!.ViewModel!.Command.Execute(null);
        // The command's navigation is queued on the dispatcher, so the router is read only after
        // these jobs run.
        Dispatcher.UIThread.RunJobs();
        var router = ((global::Views.RouterViewModel)window.FindControl<global::Views.MainView>("MainView")!.DataContext!).Router;
        Assert.IsType<Pages.SettingsViewModel>(router.GetCurrentViewModel());
        window.Close();
        await TestApp.SignOutAsync();
    }
}
