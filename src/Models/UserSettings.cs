using Renrozo;

namespace Models;

/// <summary>
/// The settings the controllers read and write (ControllerBase.GetSettings()), kept in the settings store: the SIAE
/// portal's credentials and the user shown for them, the recording and recognition options and the
/// other switches of the settings page. Restore brings the defaults back.
/// </summary>
public class UserSettings
{
    public const string SiaeEmailKey = "SiaeEmail";
    public const string SiaePasswordKey = "SiaePassword";
    public const string SiaeUserKey = "SiaeUser";
    public const string RecordingPathKey = "RecordingPath";
    public const string RecordingDeviceKey = "RecordingDevice";
    public const string RecordEventKey = "RecordEvent";
    public const string PreferTagsKey = "PreferTags";
    public const string SkipMissingTagsKey = "SkipMissingTags";
    public const string DetailedViewKey = "DetailedView";
    public const string ExcludeShortTracksKey = "ExcludeShortTracks";
    public const string DisableSiaeDataRequestKey = "DisableSiaeDataRequest";
    public const string PercentageFilterKey = "PercentageFilter";
    public const string LastUpdateCheckKey = "LastUpdateCheck";

    /// <summary>The keys the settings page writes, which restore clears.</summary>
    public static readonly string[] PageKeys = [SiaeEmailKey, SiaePasswordKey, SiaeUserKey, RecordingPathKey, RecordingDeviceKey, RecordEventKey,
        PreferTagsKey, SkipMissingTagsKey, DetailedViewKey, ExcludeShortTracksKey, DisableSiaeDataRequestKey, PercentageFilterKey];

    public static readonly string DefaultRecordingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) is { Length: > 0 } music
        ? music : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Music"), "Renrozo");

    /// <summary>The signed-in user's profile, as the backend gave it.</summary>
    public static Renrozo.Models.Api.UserProfile? Profile()
    {
        try
        {
            return System.Text.Json.JsonSerializer.Deserialize<Renrozo.Models.Api.UserProfile>(Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.Profile ?? string.Empty,
                new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    public static bool Flag(string key) => bool.TryParse(Get(key), out var on) && on;

    public void Set(string key, bool on) => Set(key, on.ToString());

    protected internal static string Get(string key) =>
        Task.Run(SettingsStore.LoadAsync).GetAwaiter().GetResult().GetValueOrDefault(key) ?? string.Empty;

    public static void Set(string key, string value) =>
        Task.Run(() => SettingsStore.SaveAsync(new Dictionary<string, string> { [key] = value })).GetAwaiter().GetResult();

    /// <summary>Keeps the password of the user signing in.</summary>
    public void KeepPassword(string password) => Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.Password = password;

    /// <summary>The version of the program.</summary>
    public string? ProgramVersion() => typeof(UserSettings).Assembly.GetName().Version?.ToString();

    /// <summary>The SIAE portal's email.</summary>
    public string SiaeEmail() => Get(SiaeEmailKey);

    /// <summary>The SIAE portal's password.</summary>
    public string SiaePassword() => Get(SiaePasswordKey);

    /// <summary>Sets the SIAE portal's password.</summary>
    public void SetSiaePassword(string password) => Set(SiaePasswordKey, password);

    /// <summary>Keeps the name of the user signed in to the SIAE portal.</summary>
    public void KeepSiaeUserName(string user) => Set(SiaeUserKey, user);

    public void SetSiaeEmail(string email) => Set(SiaeEmailKey, email);

    /// <summary>The name of the user signed in to the SIAE portal, empty when signed out.</summary>
    public string SiaeUser() => Get(SiaeUserKey);

    /// <summary>The folder of the event recordings.</summary>
    public string RecordingFolder() => Get(RecordingPathKey) is { Length: > 0 } path ? path : DefaultRecordingPath;

    public void SetRecordingPath(string path) => Set(RecordingPathKey, path);

    /// <summary>The recording device chosen, empty for the default one.</summary>
    public string RecordingDevice() => Get(RecordingDeviceKey);

    /// <summary>When the updates were last looked for.</summary>
    public string LastUpdateCheck() => Get(LastUpdateCheckKey) is { Length: > 0 } date ? date : "-";

    /// <summary>Event recordings are saved.</summary>
    public bool SavesEventRecordings() => Flag(RecordEventKey);

    /// <summary>A file's tags are preferred to recognition.</summary>
    public bool PrefersTags() => Flag(PreferTagsKey);

    /// <summary>Missing tags are not looked for.</summary>
    public bool SkipsMissingTags() => Flag(SkipMissingTagsKey);

    /// <summary>The final review shows the detailed view.</summary>
    public bool ShowsDetailedView() => Flag(DetailedViewKey);

    /// <summary>Short songs are left out of live recognition.</summary>
    public bool SkipsShortSongs() => Flag(ExcludeShortTracksKey);

    /// <summary>The SIAE catalogue is not asked for the songs' data.</summary>
    public bool SkipsSiaeCatalogue() => Flag(DisableSiaeDataRequestKey);

    /// <summary>The plan renews itself: an automatic renewal neither cancelled nor suspended.</summary>
    public bool RenewsAutomatically() => Profile()?.Subscriptions?.Any(s => s.RecurringSubscriptionDetails is { IsAutoRenewalSubscriptionCancelled: false, IsAutoRenewalSubscriptionSuspended: false }) == true;

    /// <summary>Restores the factory settings of the settings page.</summary>
    public static void Restore()
    {
        foreach (var key in PageKeys)
            Task.Run(() => Renrozo.Common.Utils.RuntimeBootstrapper.RuntimeConfigurationStore.RemovePropertyAsync(key)).GetAwaiter().GetResult();
    }
}
