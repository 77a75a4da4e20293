using Renrozo.Common.Utils.RuntimeBootstrapper;

namespace Renrozo;

/// <summary>
/// The settings as one dictionary, kept in the Properties table: saving writes each given key and
/// leaves the other keys as they are.
/// </summary>
public static class SettingsStore
{
    public static async Task SaveAsync(Dictionary<string, string> settings)
    {
        foreach (var (key, value) in settings)
            await RuntimeConfigurationStore.SetPropertyAsync(key, value);
    }

    public static async Task<Dictionary<string, string>> LoadAsync() => await RuntimeConfigurationStore.GetPropertiesAsync() ?? new();
}
