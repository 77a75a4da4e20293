namespace Renrozo;

/// <summary>
/// The program's state: its settings, loaded at start after the local database has been brought to
/// the current schema, and saved again when the program fails.
/// </summary>
public static class AppState
{
    public static AppSettings Settings { get; } = new();

    public static bool IsInitialized { get; private set; }

    /// <summary>
    /// Migrates the database and loads the settings (RenrozoViewModel.InitializeAsync does both).
    /// </summary>
    public static async Task InitializeAsync()
    {
        await Settings.InitializeAsync();
        IsInitialized = true;
    }

    public static void Save()
    {
        Task.Run(Settings.SaveAsync).GetAwaiter().GetResult();
    }
}
