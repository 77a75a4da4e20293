namespace Renrozo;

/// <summary>
/// The program's state at start: the local database is brought to the current schema before any
/// page reads it.
/// </summary>
public static class AppState
{
    public static bool IsInitialized { get; private set; }

    public static async Task InitializeAsync()
    {
        await DatabaseMigrator.MigrateAsync();
        IsInitialized = true;
    }

    public static void Save()
    {
    }
}
