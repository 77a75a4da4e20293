using System.Runtime.InteropServices;
using System.Text.Json;
using Avalonia.Threading;
using Renrozo.Api;
using Renrozo.Controllers;
using Renrozo.Common.Utils.RuntimeBootstrapper;
using AppVersionModel = Renrozo.Models.Api.AppVersionInfo;

namespace Renrozo.Common.Utils.Lib.API;

/// <summary>
/// Sign-in against the program's backend: remember-me through the settings store, the token kept
/// fresh before it expires, logout, the links of the sign-in page and the version check.
/// </summary>
public class LoginController : BaseController, IDisposable
{
    private const string RememberedEmailKey = "LoginEmail";
    private const string RememberedPasswordKey = "LoginPassword";
    private const string RememberLoginKey = "LoginRemember";
    private const string RefreshTimerKey = "LoginTokenRefresh";

    private static string? justLogOut;
    private static bool rememberedLoaded;
    private AppVersionModel? newAppVersion;

    public event EventHandler? AccountNotVerifiedEvent;

    public event Func<AppVersionModel, Task>? NewVersionAvailableEvent;

    public LoginController()
    {
        if (!rememberedLoaded)
        {
            rememberedLoaded = true;
            var settings = Task.Run(SettingsStore.LoadAsync).GetAwaiter().GetResult();
            CurrentLoginRequest.StoreUser = settings.TryGetValue(RememberLoginKey, out var store) && bool.TryParse(store, out var remember) && remember;
            CurrentLoginRequest.Email = settings.GetValueOrDefault(RememberedEmailKey);
            CurrentLoginRequest.Password = settings.GetValueOrDefault(RememberedPasswordKey);
        }
    }

    public void PasswordDimenticata() => ProcessLauncher.Open(global::Models.WebLinks.ForgotPassword);

    public void OpenRegisterView() => ProcessLauncher.Open(global::Models.WebLinks.Register);

    /// <summary>
    /// Puts an internet shortcut to the program on the Windows desktop, replacing a broken one.
    /// </summary>
    public void CreateOrRepairShortcut(bool onDesktop)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || !onDesktop || Environment.ProcessPath == null)
            return;
        var shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), StaticValues.assemblyProductName + ".url");
        var content = InternetShortcutTo(Environment.ProcessPath);
        if (!File.Exists(shortcut) || File.ReadAllText(shortcut) != content)
            File.WriteAllText(shortcut, content);
    }

    /// <summary>
    /// The content of a Windows internet shortcut (.url) that opens the given program.
    /// </summary>
    internal static string InternetShortcutTo(string program) => "[InternetShortcut]\r\nURL=file:///" + program.Replace('\\', '/') + "\r\n";

    /// <summary>
    /// Asks the backend for the latest version; a newer one than this program is handed to
    /// NewVersionAvailableEvent.
    /// </summary>
    public async Task GetAppVersion()
    {
        var info = await Client.GetPublicInfoAsync();
        if (string.IsNullOrEmpty(info))
            return;
        var latest = JsonSerializer.Deserialize<AppVersionModel>(info, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        var current = typeof(LoginController).Assembly.GetName().Version;
        if (latest?.Version != null && Version.TryParse(latest.Version, out var version) && current != null && version > current)
        {
            SetNewAppVersion(latest);
            if (NewVersionAvailableEvent != null)
                await NewVersionAvailableEvent(latest);
        }
    }

    public void SetNewAppVersion(AppVersionModel? version) => newAppVersion = version;

    /// <summary>
    /// The message of a logout that happened since the page last asked, once.
    /// </summary>
    public string? GetJustLogOut() => Interlocked.Exchange(ref justLogOut, null);

    public LoginRequest GetLoginRequest() => CurrentLoginRequest;

    /// <summary>
    /// Signs in through LiveFix, which checks the reply, keeps the token and the profile; a refusal
    /// is told to the page (not verified) or shown with the server's reason.
    /// </summary>
    public async Task<bool> LoginUserAsync(string email, string password)
    {
        string? refusal = null;
        void OnRefused(object? sender, string reply) => refusal = reply;
        LoginRefused += OnRefused;
        var live = new Pages.LiveFix();
        bool signedIn;
        try
        {
            signedIn = await live.LoginAsync(email, password);
        }
        finally
        {
            LoginRefused -= OnRefused;
            live.Unsubscribe();
        }

        if (!signedIn)
        {
            if (refusal == RenrozoClient.Messages.AccountNotVerified)
                AccountNotVerifiedEvent?.Invoke(this, EventArgs.Empty);
            else if (!string.IsNullOrEmpty(refusal))
                Dispatcher.UIThread.Post(() => new MessageWindow(refusal).Enqueue(unique: true));
            return false;
        }

        var request = CurrentLoginRequest;
        request.Email = email;
        await SettingsStore.SaveAsync(new Dictionary<string, string>
        {
            [RememberLoginKey] = request.StoreUser.ToString(),
            [RememberedEmailKey] = request.StoreUser ? email : string.Empty,
            [RememberedPasswordKey] = request.StoreUser ? password : string.Empty,
        });
        await ScheduleRefreshAsync(request.Token!);
        return true;
    }

    /// <summary>
    /// Ends the session and returns the main window to the sign-in page: the token and the
    /// remembered password are dropped, so that page does not sign in again by itself.
    /// </summary>
    public static async Task LogoutAsync()
    {
        await Scheduler.Stop(RefreshTimerKey);
        CurrentLoginRequest.Token = null;
        CurrentLoginRequest.Profile = null;
        CurrentLoginRequest.UserId = null;
        CurrentLoginRequest.Password = null;
        await RuntimeConfigurationStore.SetPropertyAsync(RememberedPasswordKey, string.Empty);
        justLogOut = Renrozo.Resources.Resources.JustLoggedOut;
        if (MainWindow.Instance?.MainView.DataContext is global::Views.RouterViewModel screen)
            await Dispatcher.UIThread.InvokeAsync(screen.ShowFirstPage);
    }

    /// <summary>
    /// The token is renewed five minutes before it expires, or halfway when it lives less than ten.
    /// </summary>
    private static Task ScheduleRefreshAsync(string token)
    {
        var lifetime = TokenUtility.GetExpiration(token) - DateTime.Now;
        var delay = lifetime > TimeSpan.FromMinutes(10) ? lifetime - TimeSpan.FromMinutes(5) : lifetime / 2;
        var seconds = Math.Max(1, delay.TotalSeconds);
        return Scheduler.Schedule(seconds, seconds, RefreshToken, RefreshTimerKey);
    }

    private static async void RefreshToken()
    {
        var before = CurrentLoginRequest.Token;
        await RenewTokenAsync(true);
        if (CurrentLoginRequest.Token is { } token && token != before)
            await ScheduleRefreshAsync(token);
    }

    public void Dispose()
    {
        AccountNotVerifiedEvent = null;
        NewVersionAvailableEvent = null;
    }
}
