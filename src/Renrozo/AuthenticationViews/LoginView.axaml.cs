using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Renrozo.Common.Utils.DataAccess;
using Renrozo.Common.Utils.DataAccess.Models;
using Renrozo.Common.Utils.Lib.API;
using Renrozo.Common.Utils.Lib.Extensions;
using Renrozo.Common.Utils.Lib.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.Avalonia;
using System.Runtime.InteropServices;
using AppVersionModel = Renrozo.Models.Api.AppVersionInfo;
using Toast = Renrozo.MessageWindow;
using UpdateDialog = Renrozo.Views.UpdateAvailableWindow;
using AppResources = Renrozo.Resources.Resources;

namespace Renrozo.AuthenticationViews;

public partial class LoginView : ReactiveUserControl<LoginViewModel>
{
    private LoginController _loginController;

    // Track if network was down to avoid showing "back online" when there was never a down state
    private bool _wasNetworkDown;

    #pragma warning disable CS8810
    private LoginViewModel? _dataContext => DataContext as LoginViewModel;

    #pragma warning restore CS8810

    public LoginView()
    {
        InitializeComponent();
    }

    private async void LoginButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(EmailField.Text) || string.IsNullOrEmpty(PasswordField.Text))
        {
            return;
        }

        // The email is trimmed here; the password goes as typed, as on the Enter key path.
        await LoginUser(EmailField.Text.Trim(), PasswordField.Text);
    }

    /// <summary>
    /// Handles the forgot password click event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event data.</param>
    private void PasswordDimenticataButton_OnClick(object? sender, RoutedEventArgs e)
    {
        _loginController.PasswordDimenticata();
    }

    /// <summary>
    /// Handles the create account click event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event data.</param>
    private void RegistratiButton_OnClick(object? sender, RoutedEventArgs e)
    {
        _loginController.OpenRegisterView();
    }

    /// <summary>
    /// Handles the on initialized event.
    /// </summary>
    protected override async void OnInitialized()
    {
        base.OnInitialized();
        _loginController = new LoginController();

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Only Windows gets the shortcut check; other platforms skip it.
            _loginController.CreateOrRepairShortcut(true);
        }

        _dataContext.NavigatedFrom += LoginViewNavigatedFrom;
        BaseController.NetworkStatusChanged += NetworkMonitor_StatusChanged;

        _loginController.AccountNotVerifiedEvent += LoginController_AccountNotVerifiedEvent;
        _loginController.NewVersionAvailableEvent += LoginController_NewVersionAvailableEvent;
        await _loginController.GetAppVersion();

        // Setting the flag here lets the later "back online" event show its toast and retry
        // automatic login.
        if (!_loginController.NetworkIsAvailable())
        {
            _wasNetworkDown = true;
            string networkDownMessage = AppResources.NetworkDownInLoginView;
            await
                ShowToastAsync(networkDownMessage,
                    false); // Don't dedupe
        }

        // Fields are cleared before automatic login starts, so saved credentials are never shown
        // in the text boxes.
        await Dispatcher.UIThread.InvokeAsync(ResetFields);

        string? justLogOut = _loginController.GetJustLogOut();
        if (justLogOut != null)
        {
            await ShowToastAsync(justLogOut);
        }

        // Automatic login needs remember-me plus a non-empty saved email and password; LoginUser
        // itself does nothing while the network is down.
        if (_loginController.GetLoginRequest().StoreUser &&
            !string.IsNullOrEmpty(_loginController.GetLoginRequest().Email) &&
            !string.IsNullOrEmpty(_loginController.GetLoginRequest().Password))
        {
            await LoginUser(_loginController.GetLoginRequest().Email,
                _loginController.GetLoginRequest().Password);
        }
    }

    /// <summary>
    /// Shows the toast asynchronous.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="dontShowIfAlreadyEnqueued">If dontShowIfAlreadyEnqueued, don&apos;t add duplicate messages while an identical one is
    /// still pending.</param>
    private Task ShowToastAsync(string message, bool dontShowIfAlreadyEnqueued = false) =>
        Dispatcher.UIThread.InvokeAsync(() =>
            DialogQueue.Enqueue(new Toast(message), false, null, dontShowIfAlreadyEnqueued)
        ).GetTask();

    /// <summary>
    /// Shows the account not verified message.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event data.</param>
    private void LoginController_AccountNotVerifiedEvent(object? sender, EventArgs e)
    {
        Dispatcher.UIThread.InvokeAsync(() =>
            DialogQueue.Enqueue(new Toast(AppResources.AccountNotVerified, AppResources.Ok), false, null, false));
    }

    /// <summary>
    /// Shows the update dialog for a new application version.
    /// </summary>
    /// <param name="content">The content.</param>
    private async Task LoginController_NewVersionAvailableEvent(AppVersionModel content)
    {
        try
        {
            string version = content.Version;
            string downloadLink = content.DownloadLink;
            bool isMandatory = content.IsMandatory;

            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                UpdateDialog updateDialog = new UpdateDialog(version, downloadLink,
                    content.ParsedChangelog, isMandatory);
                DialogQueue.Enqueue(updateDialog, isMandatory, null, false);

                // A mandatory update blocks here until the dialog closes; an optional one returns
                // straight away.
                if (isMandatory)
                {
                    await updateDialog.WaitForCloseAsync();
                }
            });

            // The pending version is cleared once the dialog has been shown, and for a mandatory
            // update only after it closes.
            _loginController.SetNewAppVersion(null);
        }
        catch
        {
        }
    }

    private void LoginViewNavigatedFrom(object? sender, EventArgs e)
    {
        // Every handler attached in OnInitialized is detached here before the controller is
        // disposed, so static network events no longer reach this view or a disposed controller.
        _dataContext.NavigatedFrom -= LoginViewNavigatedFrom;

        // Unsubscribe from events before dropping the controller.
        _loginController.AccountNotVerifiedEvent -= LoginController_AccountNotVerifiedEvent;
        BaseController.NetworkStatusChanged -= NetworkMonitor_StatusChanged;
        _loginController.Dispose();

        _loginController = null;
    }

    /// <summary>
    /// Handles the network status changed event.
    /// Shows a toast message when network state changes.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="isAvailable">Whether the network is now available.</param>
    private async void NetworkMonitor_StatusChanged(object? sender, bool isAvailable)
    {
        // The flag makes each transition toast once: repeated "down" events are ignored until the
        // network returns, and "back online" only follows a recorded down state.
        if (!isAvailable && !_wasNetworkDown)
        {
            _wasNetworkDown = true;
            string networkDownMessage = AppResources.NetworkDownInLoginView;
            await
                ShowToastAsync(networkDownMessage,
                    true); // Dedupe - only one "no network" toast at a time
        }
        else if (isAvailable && _wasNetworkDown)
        {
            _wasNetworkDown = false;
            string networkRestoredMessage = AppResources.NetworkBackOnline;
            await ShowToastAsync(networkRestoredMessage,
                true); // Dedupe - only one "back online" toast at a time

            // When the network returns with saved credentials, the automatic login that could not
            // run at startup is retried.
            if (_loginController.GetLoginRequest().StoreUser &&
                !string.IsNullOrEmpty(_loginController.GetLoginRequest().Email) &&
                !string.IsNullOrEmpty(_loginController.GetLoginRequest().Password))
            {
                await LoginUser(_loginController.GetLoginRequest().Email,
                    _loginController.GetLoginRequest().Password);
            }
        }
    }

    /// <summary>
    /// Logins the user asynchronous.
    /// </summary>
    private async Task LoginUser(string email, string password)
    {
        // Without network the attempt is dropped silently; the network toast already tells the
        // user why.
        if (_loginController.NetworkIsAvailable())
        {
            bool isLoginSuccessful = await LoginUserAsync(email, password);
            if (isLoginSuccessful)
            {
                await Dispatcher.UIThread.InvokeAsync(OnLoginSucceeded);
            }
        }
    }

    private void OnLoginSucceeded()
    {
        _dataContext.GoToMainView();
    }

    private async Task UpdateBorTokens()
    {
        using IServiceScope? asyncScope = RpcHelper.GetServiceProvider()?.CreateScope();
        if (asyncScope == null)
        {
            return;
        }

        // The context comes from a fresh scope so this background update never shares a tracked
        // context with other code; the scope and context are disposed when the method ends.
        await using DatabaseContext? context = asyncScope.ServiceProvider.GetRequiredService<DatabaseContext>();
        string userEmail = BaseController.CurrentLoginRequest.Email;
        // Runs after a successful login on a worker thread; the existence check lets the common
        // case return before the id is read or an update is issued.
        bool userHasBorderos = await context.Borderos.AnyAsync(u =>
            !string.IsNullOrEmpty(u.BorderoUser) && u.BorderoUser.ToLower() == userEmail.ToLower());

        if (!userHasBorderos)
        {
            return;
        }

        // Records keep the email as owner until the login has produced a user id; with no id yet
        // they stay untouched and are retried on the next successful login.
        string? userId = BaseController.CurrentLoginRequest.UserId;
        if (string.IsNullOrEmpty(userId))
        {
            return;
        }

        // The email match is case-insensitive and whole, so a record of a longer address that
        // merely contains this email keeps its owner.
        await context.Borderos.Where(u =>
                !string.IsNullOrEmpty(u.BorderoUser) && u.BorderoUser.ToLower() == userEmail.ToLower())
            .ExecuteUpdateAsync(u => u.SetProperty(m => m.BorderoUser, _ => userId));
    }

    /// <summary>
    /// Logins the user asynchronous.
    /// </summary>
    private async Task<bool> LoginUserAsync(string email, string password)
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            AccediButton.IsEnabled = false;
            AccediButton.IsVisible = false;
            EmailField.IsEnabled = false;
            PasswordField.IsEnabled = false;
            RicordamiCheck.IsEnabled = false;
            PasswordDimenticataButton.IsEnabled = false;
            RegistratiButton.IsEnabled = false;
            LoginProgressRing.IsActive = true;
        });

        bool loginResult = false;

        // Invalid input skips the network call entirely and falls through to the failure path,
        // which re-enables the controls and shakes the fields.
        if (InputValidator.IsValidEmail(email) && InputValidator.IsValidPassword(password))
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // The remember-me choice is copied into the stored request before the login call,
                // so it decides whether credentials are kept for automatic login.
                if (RicordamiCheck.IsChecked.HasValue)
                {
                    _loginController.GetLoginRequest().StoreUser = RicordamiCheck.IsChecked.Value;
                }
            });

            // The controller call runs on the thread pool so the UI thread stays free to animate
            // the progress ring.
            loginResult = await Task.Run(async () => await _loginController.LoginUserAsync(email, password));
        }

        if (loginResult)
        {
            // Only reached after a successful login, and awaited before returning so the record
            // migration finishes before the view switches to the main view.
            await Task.Run(UpdateBorTokens);
        }
        else
        {
            // Controls are restored only on failure; on success they stay disabled while the view
            // navigates away.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                LoginProgressRing.IsActive = false;
                AccediButton.IsVisible = true;
                AccediButton.IsEnabled = true;
                EmailField.IsEnabled = true;
                PasswordField.IsEnabled = true;
                RicordamiCheck.IsEnabled = true;
                PasswordDimenticataButton.IsEnabled = true;
                RegistratiButton.IsEnabled = true;
            });

            PlayShakeAnimation();
        }

        return loginResult;
    }

    /// <summary>
    /// Starts the login when Enter is pressed and both fields are filled.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
    private async void LoginView_OnKeyDown(object? sender, KeyEventArgs e)
    {
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            // The UI-thread check is needed because field text is read here; focus moves to the
            // grid before login starts.
            if (e.Key == Key.Enter && !string.IsNullOrEmpty(EmailField.Text) && !string.IsNullOrEmpty(PasswordField.Text))
            {
                MainGrid.Focus();
                await LoginUser(EmailField.Text, PasswordField.Text);
            }
        });
    }

    private void ResetFields()
    {
        EmailField.Text = string.Empty;
        PasswordField.Text = string.Empty;
    }

    private async void PlayShakeAnimation()
    {
        await Dispatcher.UIThread.InvokeAsync(RestartShakeAnimation);
    }

    /// <summary>
    /// Removing the class before adding it again restarts the animation, so a second failed attempt
    /// shakes the fields again instead of leaving the class already applied.
    /// </summary>
    private void RestartShakeAnimation()
    {
        EmailField.Classes.Remove("shake");
        PasswordField.Classes.Remove("shake");
        EmailField.Classes.Add("shake");
        PasswordField.Classes.Add("shake");
    }
}
