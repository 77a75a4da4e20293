using TELREZO.Managers;

namespace Renrozo;

/// <summary>
/// The error hooks of App: every exception they receive goes to the error log.
/// </summary>
public static class SE
{
    /// <summary>
    /// Writes on the thread pool: on the UI thread the writer's continuations would wait for that
    /// thread, while a synchronous write there waits for the writer.
    /// </summary>
    public static void LogException(Exception exception, bool isFirstChance) => Task.Run(() => LoggingManager.WriteErrorToFile(exception, isFirstChance));

    /// <summary>
    /// Writes synchronously, because the process may be ending.
    /// </summary>
    public static void ManageException(Exception? exception, bool isFirstChance)
    {
        if (exception != null)
            LoggingManager.WriteErrorToFileSync(exception, isFirstChance);
    }
}
