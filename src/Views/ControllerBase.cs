using System.Reflection;
using System.Text.Json;
using Renrozo;
using Renrozo.Api;
using Renrozo.Common.Utils.Lib.API;
using Renrozo.Common.Utils.RuntimeBootstrapper;
using Renrozo.Core;

namespace Views;

/// <summary>
/// The base of the controllers and view models (also named AppController and
/// ViewModelBase): the backend client (backendClient) and the signed-in user's settings (settings) they share,
/// the checks of the backend's replies, the account and plan they show, the engine settings, and
/// the settings store.
/// </summary>
public partial class ControllerBase
{
    protected static readonly RenrozoClient backendClient = new();
    protected static readonly Models.UserSettings settings = new Models.FixSettings();
    /// <summary>The bordero last saved by the final review: the one the sending page sends.</summary>
    public static global::Pages.BorderoSession? CurrentBordero { get; protected set; }

    /// <summary>The recognition session of the controllers that save one (SubscriptionFix).</summary>
    protected static global::Pages.BorderoSession recognitionSession = new();

    protected static AppConnector siaeClient => Renrozo.UI.ViewModels.MainWindowViewModel.Soldaro ??= new AppConnector();

    /// <summary>
    /// The last sign-in reply that was not a token: the server's reason.
    /// </summary>
    public static event EventHandler<string>? LoginRefused;

    /// <summary>
    /// The token was renewed.
    /// </summary>
    public static event EventHandler? TokenRefreshed;

    protected bool isNew = true;
    protected string accountName = string.Empty;
    protected string accountCode = string.Empty;
    protected PlanType plan = PlanType.Basico;
    protected DateTime? expirationDate;
    protected int licenseQuantity;

    protected static string DataFolder => PathUtils.DataFolder;

    /// <summary>
    /// Checks a sign-in reply: a token is kept for the session; anything else is the server's
    /// reason for refusing, which LoginRefused tells.
    /// </summary>
    public static bool CheckSignInReply(string reply)
    {
        if (!IsToken(reply))
        {
            LoginRefused?.Invoke(null, reply);
            return false;
        }
        BaseController.CurrentLoginRequest.Token = reply;
        return true;
    }

    /// <summary>
    /// Checks the profile the backend gives for the session and keeps it with the user's id.
    /// </summary>
    public static bool CheckProfile(string profile)
    {
        try
        {
            var id = JsonDocument.Parse(profile).RootElement.GetProperty("id").GetString();
            if (string.IsNullOrEmpty(id))
                return false;
            BaseController.CurrentLoginRequest.Profile = profile;
            BaseController.CurrentLoginRequest.UserId = id;
            profileChanged?.Invoke(null, EventArgs.Empty);
            return true;
        }
        catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException or ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Renews the token through the session; with force it does so even while the token is valid.
    /// </summary>
    public static async Task RenewTokenAsync(bool force)
    {
        var token = BaseController.CurrentLoginRequest.Token;
        if (!force && IsToken(token))
            return;
        var reply = await backendClient.RefreshSessionAsync();
        if (!IsToken(reply))
            return;
        BaseController.CurrentLoginRequest.Token = reply;
        TokenRefreshed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>A sign-in to the SIAE portal can start: none is under way.</summary>
    public bool CanSignInToSiae() => !siaeClient.IsLoggingIn;

    /// <summary>Renews the session and reloads the user's profile from the backend.</summary>
    public static async Task RefreshProfileAsync()
    {
        await RenewTokenAsync(true);
        CheckProfile(await backendClient.GetProfileAsync());
    }

    protected static bool IsToken(string? reply)
    {
        try
        {
            return !string.IsNullOrEmpty(reply) && TokenUtility.IsValid(reply, out _);
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    public bool GetIsNew() => isNew;
    public string GetAccountName() => accountName;
    public string GetAccountCode() => accountCode;
    public PlanType GetPlan() => plan;
    public DateTime? GetExpirationDate() => expirationDate;
    public int GetLicenseQuantity() => licenseQuantity;

    public string GetEngineMode() => TextEngine.Mode;
    public void SetEngineMode(string mode) => TextEngine.Configure(mode);
    public void SetEngineOptions(EngineOptions? options) => TextEngine.Options = options;
    public bool GetUpperCase() => TextEngine.Options?.UpperCase ?? false;
    public int GetRangeMin() => TextEngine.Options?.RangeMin ?? 0;
    public int GetRangeMax() => TextEngine.Options?.RangeMax ?? 0;

    /// <summary>
    /// The engine mode the last change of the engine left.
    /// </summary>
    public string EngineStatus { get; private set; } = string.Empty;

    protected virtual void OnEngineEvent(string mode) => EngineStatus = mode;

    /// <summary>
    /// Writes one setting at once, so it is there at the next start.
    /// </summary>
    protected static void SaveSetting(string key, string value)
        => Task.Run(() => RuntimeConfigurationStore.SetPropertyAsync(key, value)).GetAwaiter().GetResult();

    public virtual Task<bool> SaveAsync() => Task.FromResult(false);

    public virtual Task<bool> LoadAsync() => Task.FromResult(false);

    /// <summary>
    /// Back to a new account with no plan.
    /// </summary>
    public virtual void Reset()
    {
        isNew = true;
        accountName = string.Empty;
        accountCode = string.Empty;
        plan = PlanType.Basico;
        expirationDate = null;
        licenseQuantity = 0;
    }
}

/// <summary>
/// What the program tells the backend of itself when a user signs in.
/// </summary>
public class ClientInfo
{
    public string? AppVersion { get; set; }
}

/// <summary>
/// The backend client under the names the controllers call.
/// </summary>
public static class BackendCalls
{
    /// <summary>Reloads the signed-in user's profile (and with it the subscription).</summary>
    public static async Task ReloadProfileAsync(this RenrozoClient client, string? token) => ControllerBase.CheckProfile(await client.GetProfileAsync());

    /// <summary>The SIAE portal's sign-in is under way.</summary>
    public static bool SiaeSignInPending(this AppConnector portal) => portal.IsLoggingIn;

    /// <summary>Signs in to the SIAE portal: the user's name, or the portal client's failure reply.</summary>
    public static Task<string> SignInToSiaeAsync(this AppConnector portal, string user, string password) => portal.GetLoggedUser(user, password);

    public static Task<string> SignInAsync(this RenrozoClient client, string email, string password) => client.LoginAsync(email, password);

    /// <summary>
    /// The profile of the signed-in session.
    /// </summary>
    public static Task<string> GetProfileAsync(this RenrozoClient client, string token) => client.GetProfileAsync();

    /// <summary>
    /// Tells the backend which version of the program signed in.
    /// </summary>
    public static Task<string> SendClientInfoAsync(this RenrozoClient client, ClientInfo core, string token) => client.SubmitAsync(JsonSerializer.Serialize(core));

    public static void AddUnauthorizedHandler(this RenrozoClient client, EventHandler handler) => client.Unauthorized += handler;

    public static void RemoveUnauthorizedHandler(this RenrozoClient client, EventHandler handler) => client.Unauthorized -= handler;
}

/// <summary>
/// The switches of the program kept in the settings store.
/// </summary>
public static class StoredSwitches
{
    public static bool IsOn(string key) => global::Models.UserSettings.Flag(key);
}
