using Renrozo;

namespace 뙍;

/// <summary>
/// The settings the controllers read and write (뙨.뙉()), kept in the settings store: the SIAE
/// portal's credentials and the user shown for them.
/// </summary>
public class UserSettings
{
    public const string SiaeEmailKey = "SiaeEmail";
    public const string SiaePasswordKey = "SiaePassword";
    public const string SiaeUserKey = "SiaeUser";

    protected static string Get(string key) =>
        Task.Run(SettingsStore.LoadAsync).GetAwaiter().GetResult().GetValueOrDefault(key) ?? string.Empty;

    protected static void Set(string key, string value) =>
        Task.Run(() => SettingsStore.SaveAsync(new Dictionary<string, string> { [key] = value })).GetAwaiter().GetResult();

    /// <summary>Keeps the password of the user signing in.</summary>
    public void 뙝(string password) => Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.Password = password;

    /// <summary>The version of the program.</summary>
    public string? 똸() => typeof(UserSettings).Assembly.GetName().Version?.ToString();

    /// <summary>The SIAE portal's email.</summary>
    public string 똁() => Get(SiaeEmailKey);

    /// <summary>The SIAE portal's password.</summary>
    public string 뙙() => Get(SiaePasswordKey);

    /// <summary>Sets the SIAE portal's password.</summary>
    public void 뙇(string password) => Set(SiaePasswordKey, password);

    /// <summary>Keeps the name of the user signed in to the SIAE portal.</summary>
    public void 뙍(string user) => Set(SiaeUserKey, user);
}
