/*
 * Tests sign-in against the test backend at three levels. First, the API client's returned
 * messages and its Unauthorized and Banned events. Second, the LoginController's token refresh,
 * logout, unverified-account and new-version events. Third, the sign-in page and the view models
 * in real windows, including the remembered sign-in at the next start. Login state lives in the
 * static BaseController.CurrentLoginRequest, which all tests share, so tests clear its token or
 * password before relying on it. One test also checks that Scheduler stops a timer whatever the
 * case of its key.
 */
using Microsoft.EntityFrameworkCore;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ReactiveUI;
using Renrozo.Api;
using Renrozo.AuthenticationViews;
using Renrozo.Common.Utils.Lib.API;
using Xunit;

namespace Renrozo.Tests;

public class SignInTests
{
    /// <summary>
    /// The password the test backend's accounts accept. The refusals below come from the account or
    /// from a wrong password.
    /// </summary>
    private const string Password = "Password1!";

    /// <summary>
    /// Each helper starts the backend before the object that talks to it is made. The controller
    /// also needs the app's services.
    /// </summary>
    private static async Task<RenrozoClient> ClientAsync()
    {
        await TestApp.BackendAsync();
        return new RenrozoClient();
    }

    private static async Task<LoginController> ControllerAsync()
    {
        await TestApp.BackendAsync();
        await TestApp.ServicesAsync();
        return new LoginController();
    }

    [Fact]
    public async Task RefusedSignInsReturnTheServersMessageAndBansTheirEnd()
    {
        var client = await ClientAsync();
        // A refused sign-in returns the server's own message text.
        Assert.Equal("Credenziali non valide", await client.LoginAsync("dj@renrozo.test", "sbagliata"));

        var unauthorized = false;
        client.Unauthorized += (_, _) => unauthorized = true;
        // A refresh with no session returns an empty string and raises Unauthorized.
        Assert.Equal(string.Empty, await client.RefreshSessionAsync());
        Assert.True(unauthorized);

        var bans = new List<BanEventArgs>();
        client.Banned += (_, e) => bans.Add(e);
        // A suspended account gets the UserBannedUntil text followed by the end of the ban as
        // day/month/year hour:minute.
        Assert.Equal(RenrozoClient.Messages.UserBannedUntil + "31/01/2030 00:00", await client.LoginAsync("sospeso@renrozo.test", Password));
        Assert.Equal(RenrozoClient.Messages.UserBannedPermanently, await client.LoginAsync("escluso@renrozo.test", Password));
        // Each ban raises Banned once. A permanent ban reports DateTime.MaxValue as its end.
        Assert.Equal([new DateTime(2030, 1, 31), DateTime.MaxValue], bans.Select(b => b.Until));
    }

    [AvaloniaFact]
    public async Task SignInKeepsTheTokenFreshAndLogoutEndsIt()
    {
        var controller = await ControllerAsync();
        // TrySetResult completes the task on the first refresh and ignores any later ones.
        var refreshed = new TaskCompletionSource();
        LoginController.TokenRefreshed += (_, _) => refreshed.TrySetResult();

        Assert.True(await controller.LoginUserAsync("dj@renrozo.test", Password));
        var first = BaseController.CurrentLoginRequest.Token;
        // The signed-in user's id is written into the shared login request.
        Assert.Equal("u1", BaseController.CurrentLoginRequest.UserId);

        // Tokens of the test server live six seconds: the refresh comes before they expire.
        await refreshed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // WaitAsync throws if no refresh arrives within ten seconds. A new token value proves the
        // refresh replaced the old one.
        Assert.NotEqual(first, BaseController.CurrentLoginRequest.Token);
        Assert.True(TokenUtility.IsValid(BaseController.CurrentLoginRequest.Token!, out _));

        await LoginController.LogoutAsync();
        // Logout clears the token from the shared request.
        Assert.Null(BaseController.CurrentLoginRequest.Token);
        // The logged-out message is returned once. The next call returns null.
        Assert.Equal(Renrozo.Resources.Resources.JustLoggedOut, controller.GetJustLogOut());
        Assert.Null(controller.GetJustLogOut());

        // A timer is stopped, and stays stopped, whatever the case of the key it is named by.
        await Scheduler.Start(3600, 3600, () => { }, "RinnovoProva");
        await Scheduler.Stop("rinnovoprova");
        var ticks = 0;
        await Scheduler.Start(0.05, 0.05, () => ticks++, "rinnovoprova");
        await Scheduler.Stop("RinnovoProva");
        var stopped = ticks;
        await Task.Delay(200);
        // The timer ticks every 50 ms, so a few ticks would land in 200 ms if it were still
        // running. An unchanged count shows it stopped.
        Assert.Equal(stopped, ticks);
    }

    [AvaloniaFact]
    public async Task UnverifiedAccountsAreToldAndANewerVersionIsAnnounced()
    {
        var controller = await ControllerAsync();
        var notVerified = false;
        controller.AccountNotVerifiedEvent += (_, _) => notVerified = true;
        // An unverified account makes sign-in return false and raises AccountNotVerifiedEvent.
        Assert.False(await controller.LoginUserAsync("nuovo@renrozo.test", Password));
        Assert.True(notVerified);

        var announced = new List<string>();
        controller.NewVersionAvailableEvent += v => { announced.Add(v.Version); return Task.CompletedTask; };
        // Only the call made while the environment variable is set produces an announcement, as
        // the single-entry list checks.
        await controller.GetAppVersion();
        Environment.SetEnvironmentVariable("RENROZO_STUB_VERSION", "9.1.0");
        try
        {
            await controller.GetAppVersion();
        }
        finally
        {
            // The variable is cleared in finally, so later tests see the default again.
            Environment.SetEnvironmentVariable("RENROZO_STUB_VERSION", null);
        }
        Assert.Equal(["9.1.0"], announced);
    }

    [AvaloniaFact]
    public async Task TheSignInPageSignsInAndRemembersTheUserForTheNextStart()
    {
        await TestApp.BackendAsync();
        await TestApp.ServicesAsync();
        // Clearing the token keeps the window from starting signed in.
        BaseController.CurrentLoginRequest.Token = null;
        // A password another test left in memory would sign this page in by itself.
        BaseController.CurrentLoginRequest.Password = null;
        // The borderos kept under the email go to the user's id once signed in; another address
        // that contains it keeps its own.
        var own = await DatabaseTests.AddBordero("Della mail");
        var other = await DatabaseTests.AddBordero("Di un'altra mail");
        // Sets the owner to the email with different letter case. The other row gets a longer
        // address that contains the email; it must keep its owner after sign-in.
        await DatabaseTests.WithContext(c => c.Borderos.Where(b => b.Id == own).ExecuteUpdateAsync(u => u.SetProperty(b => b.BorderoUser, "DJ@renrozo.test")));
        await DatabaseTests.WithContext(c => c.Borderos.Where(b => b.Id == other).ExecuteUpdateAsync(u => u.SetProperty(b => b.BorderoUser, "altro.dj@renrozo.test")));

        var window = new MainWindow();
        window.Show();
        // Runs the queued UI jobs so the sign-in view is in the visual tree before it is looked
        // up.
        Dispatcher.UIThread.RunJobs();
        var view = window.GetVisualDescendants().OfType<LoginView>().Single();
        var router = ((global::Views.RouterViewModel)window.FindControl<global::Views.MainView>("MainView")!.DataContext!).Router;
        var email = view.FindControl<TextBox>("EmailField")!;
        var password = view.FindControl<TextBox>("PasswordField")!;
        var signIn = view.FindControl<Button>("AccediButton")!;

        // An empty email never reaches the server.
        password.Text = Password;
        signIn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        // With no email, the page stays on the sign-in view model and the button is enabled again.
        Assert.IsType<Renrozo.Common.Utils.Lib.ViewModels.LoginViewModel>(router.GetCurrentViewModel());
        Assert.True(signIn.IsEnabled);

        email.Text = "dj@renrozo.test";
        password.Text = "sbagliata";
        // Removing the class first means the wait below sees the shake added by this refusal.
        password.Classes.Remove("shake");
        signIn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await TestApp.UntilAsync(() => signIn.IsEnabled && password.Classes.Contains("shake"));
        Assert.IsType<Renrozo.Common.Utils.Lib.ViewModels.LoginViewModel>(router.GetCurrentViewModel());
        await TestApp.UntilAsync(() => window.OwnedWindows.OfType<MessageWindow>().Any());
        var refusal = window.OwnedWindows.OfType<MessageWindow>().Single();
        Assert.Equal("Credenziali non valide", refusal.MainText.Text);
        refusal.FindControl<Button>("CloseButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        password.Text = Password;
        // Remember-me makes the email stored for the next start.
        view.FindControl<CheckBox>("RicordamiCheck")!.IsChecked = true;
        signIn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await TestApp.UntilAsync(() => router.GetCurrentViewModel() is Pages.MyBorderosViewModel);
        // Blocks on the query with Result, so it can be used inside the wait's condition.
        string? Owner(int id) => DatabaseTests.WithContext(c => c.Borderos.Where(b => b.Id == id).Select(b => b.BorderoUser).SingleAsync()).Result;
        // The row stored under the email in another letter case moves to the user's id.
        await TestApp.UntilAsync(() => Owner(own) == "u1");
        Assert.Equal("altro.dj@renrozo.test", Owner(other));
        Assert.True(window.FindControl<StackPanel>("NavigationPanel")!.IsVisible);
        var stored = await SettingsStore.LoadAsync();
        // The email is kept in the settings store under LoginEmail.
        Assert.Equal("dj@renrozo.test", stored["LoginEmail"]);
        window.Close();

        // The next start finds the remembered user and signs in by itself.
        BaseController.CurrentLoginRequest.Token = null;
        var next = new MainWindow();
        next.Show();
        var nextRouter = ((global::Views.RouterViewModel)next.FindControl<global::Views.MainView>("MainView")!.DataContext!).Router;
        await TestApp.UntilAsync(() => nextRouter.GetCurrentViewModel() is Pages.MyBorderosViewModel);

        // Logout returns to the sign-in page.
        await LoginController.LogoutAsync();
        // After logout the router goes back to the sign-in view model and the navigation panel is
        // hidden.
        await TestApp.UntilAsync(() => nextRouter.GetCurrentViewModel() is Renrozo.Common.Utils.Lib.ViewModels.LoginViewModel);
        Assert.False(next.FindControl<StackPanel>("NavigationPanel")!.IsVisible);
        await TestApp.UntilAsync(() => next.OwnedWindows.OfType<MessageWindow>().Any(m => m.MainText.Text == Renrozo.Resources.Resources.JustLoggedOut));
        next.Close();
    }

    [AvaloniaFact]
    public async Task TheRememberedUserSignsInThroughTheViewModelsWhileTheLicenceIsRefused()
    {
        await ControllerAsync();
        BaseController.CurrentLoginRequest.Email = "dj@renrozo.test";
        // The view model signs in with what is in the shared login request, so a wrong password
        // makes Login return false.
        BaseController.CurrentLoginRequest.Password = "sbagliata";
        var login = new Renrozo.ViewModels.LoginViewModel();
        Assert.False(login.Login());
        // Runs the UI jobs queued by the refused sign-in before trying again.
        Dispatcher.UIThread.RunJobs();

        BaseController.CurrentLoginRequest.Password = Password;
        Assert.True(login.Login());
        Assert.Equal("u1", BaseController.CurrentLoginRequest.UserId);
        // The sign-in succeeds, but the licence check returns false.
        Assert.False(await login.CheckLicenseAsync());
        await TestApp.SignOutAsync();
    }
}
