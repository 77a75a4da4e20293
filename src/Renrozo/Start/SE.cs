using TELREZO.Managers;

namespace Renrozo;

/// <summary>
/// The error hooks of App: every exception they receive goes to the error log.
/// </summary>
public static class SE
{
    public static void LogException(Exception exception, bool isFirstChance) => LoggingManager.WriteErrorToFile(exception, isFirstChance);

    /// <summary>
    /// Writes synchronously, because the process may be ending.
    /// </summary>
    public static void ManageException(Exception? exception, bool isFirstChance)
    {
        if (exception != null)
            LoggingManager.WriteErrorToFileSync(exception, isFirstChance);
    }
}
