using System.Text;
using System.Text.Json;
using TELREZO.Classes;
using Models;

namespace TELREZO.Managers;

public class LoggingManager
{
    #region Fields

    private static readonly SemaphoreSlim Semaphore;

    #endregion

    #region Properties

    // ReSharper disable once InconsistentNaming
    private static string LogFile => Settings.LogFile;

    #endregion

    #region Constructors

    /// <summary>
    /// The semaphore must exist before the log file is created, because CreateErrorLogFileAsync
    /// waits on it. This blocks synchronously once, the first time the class is touched.
    /// </summary>
    static LoggingManager()
    {
        Semaphore = new SemaphoreSlim(1);

        if (!File.Exists(LogFile))
        {
            CreateErrorLogFileAsync().GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Convert to one long string
    /// </summary>
    /// <param name="e">The Exception</param>
    /// <returns></returns>
    private static string GetExceptionMessage(Exception e)
    {
        var exceptionMessage = e.Message;

        // known issue of e.message fails to get message from inner.
        // work around, loop and get all messages.
        while (e.InnerException != null)
        {
            // An inner exception with an empty message still adds a line break, leaving a blank
            // line.
            exceptionMessage = $"{exceptionMessage}{Environment.NewLine}{(string.IsNullOrEmpty(e.InnerException.Message) ? string.Empty : e.InnerException.Message)}";
            e = e.InnerException;
        }

        return exceptionMessage;
    }

    #endregion

    #region Methods

    #region Exceptions

    /// <summary>
    /// Write error to log file
    /// </summary>
    /// <param name="e">The Exception</param>
    /// <param name="isOuter">Has an unhandled exception occurred.</param>
    public static async void WriteErrorToFile(Exception e, bool isOuter = false)
    {
        if (Semaphore != null)
        {
            await Semaphore.WaitAsync();
        }

        try
        {
            // TargetSite can be null, for example on an exception that was never thrown, and then
            // the method name is stored as null.
            var logEntry = JsonSerializer.Serialize(new ExceptionMessage(e.TargetSite?.Name, GetExceptionMessage(e), e.StackTrace, isOuter), new JsonSerializerOptions
            {
                WriteIndented = true
            });

            // Each entry is appended as an indented object followed by a comma and a newline, so the
            // readers can wrap the entries in brackets as one array.
            await File.AppendAllTextAsync(LogFile, logEntry + "," + Environment.NewLine, Encoding.UTF8);
        }
        catch
        {
            // Do nothing, nothing to do- doing anything may cause recursive loop
        }

        // Always reached, because the catch swallows every error, so the lock is freed even when
        // writing fails.
        _ = Semaphore?.Release();
    }

    /// <summary>
    /// Write error to log file synchronously.
    /// </summary>
    /// <param name="e">The Exception</param>
    /// <param name="isOuter">Has an unhandled exception occurred.</param>
    public static void WriteErrorToFileSync(Exception e, bool isOuter = false)
    {
        var entered = false;
        if (Semaphore != null)
        {
            // Waits at most 5 seconds, so a call made while the app is failing cannot hang on the
            // lock.
            entered = Semaphore.Wait(5000); // Not a stopping issue as if this breaks we now have a problem.
        }

        try
        {
            var logEntry = JsonSerializer.Serialize(new ExceptionMessage(e.TargetSite?.Name, GetExceptionMessage(e), e.StackTrace, isOuter), new JsonSerializerOptions
            {
                WriteIndented = true
            });

            File.AppendAllText(LogFile, logEntry + "," + Environment.NewLine, Encoding.UTF8);
        }
        catch
        {
            // Do nothing, nothing to do- doing anything may cause recursive loop
        }

        // Releases only when the wait took the lock; a timed-out wait holds nothing to release.
        if (entered)
        {
            _ = Semaphore?.Release();
        }
    }

    /// <summary>
    /// Create a new, empty log file.
    /// </summary>
    public static async Task CreateErrorLogFileAsync()
    {
        if (Semaphore != null)
        {
            await Semaphore.WaitAsync();
        }

        try
        {
            // Opening with append set to false truncates an existing file to zero length.
            await using var test = new StreamWriter(LogFile, false);
            test.Close();
        }
        catch
        {
            // Do nothing, nothing to do- doing anything may cause recursive loop
        }

        _ = Semaphore?.Release();
    }

    #endregion

    /// <summary>
    /// Is an exception present in the log?
    /// </summary>
    /// <param name="includeFirstChances">Count first chance exceptions as well.</param>
    public static async Task<bool> IsUnhandled(bool includeFirstChances = true)
    {
        if (Semaphore != null)
        {
            await Semaphore.WaitAsync();
        }

        try
        {
            var json = await ReadLogFileAsync();

            // Text of two characters or fewer is treated as an empty log and reports false.
            if (!string.IsNullOrEmpty(json) && json.Length > 2)
            {
                // Keeps the text up to the last comma and wraps it in brackets, so the entries are
                // read as one JSON array.
                json = $"[{json[..json.LastIndexOf(",", StringComparison.InvariantCultureIgnoreCase)]}]";

                // Convert JSON into collection
                using var stream = new MemoryStream();
                await using var jsonWriter = new Utf8JsonWriter(stream);

                jsonWriter.WriteStartObject();
                jsonWriter.WritePropertyName("ExceptionMessages");
                // With validation on, text that is not valid JSON throws, and the catch turns that
                // into a false result.
                jsonWriter.WriteRawValue(json, false);
                jsonWriter.WriteEndObject();
                await jsonWriter.FlushAsync();

                // Rewind so the reader starts from the first byte the writer flushed.
                stream.Position = 0;

                using var reader = new StreamReader(stream);
                var errorHolder = JsonSerializer.Deserialize<ErrorHolder>(await reader.ReadToEndAsync(), new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                if (errorHolder != null)
                {
                    // Released here because the return below skips the release at the end of the
                    // method.
                    _ = Semaphore?.Release();

                    if (!includeFirstChances)
                    {
                        // Only entries not flagged as first chance count, so a log holding only
                        // first-chance entries reports false.
                        return errorHolder.ExceptionMessages.Any(errorMessage => !errorMessage.IsFirstChanceException);
                    }
                    else
                    {
                        return errorHolder.ExceptionMessages.Any();
                    }
                }
            }
        }
        catch
        {
            // A log that can't be read as entries counts as holding unhandled ones, so it is kept.
            _ = Semaphore?.Release();

            return true;
        }

        _ = Semaphore?.Release();

        return false;
    }

    /// <summary>
    /// Whether there is a log to send; with create, a missing log file is created first.
    /// </summary>
    public static async Task<bool> ConfirmLogSending(bool create)
    {
        if (!File.Exists(LogFile) && create)
        {
            await CreateErrorLogFileAsync();
        }

        return File.Exists(LogFile);
    }

    /// <summary>
    /// Recreate the log file when it holds no unhandled exceptions.
    /// </summary>
    /// <returns>True when the log file was recreated.</returns>
    public static async Task<bool> ClearLogIfHandledAsync()
    {
        // IsUnhandled returns true when the log cannot be parsed, so such a log is kept.
        if (await IsUnhandled(false))
        {
            return false;
        }

        await CreateErrorLogFileAsync();

        return true;
    }

    #region Private Methods

    private static async Task<string> ReadLogFileAsync()
    {
        try
        {
            return await File.ReadAllTextAsync(LogFile);
        }
        catch
        {
            // Do nothing, nothing to do- doing anything may cause recursive loop
        }

        return string.Empty;
    }

    #region LogPackage

    /// <summary>
    /// Read JSON log file into a valid JSON format
    /// </summary>
    public static async Task<string> GetJsonAsync(string? version, string? email, bool reserved = false)
    {
        if (Semaphore != null)
        {
            await Semaphore.WaitAsync();
        }

        try
        {
            var systemInformation = JsonSerializer.Serialize(new SystemInformation(), new JsonSerializerOptions
            {
                WriteIndented = true
            });

            var logs = await ReadLogFileAsync();

            // An empty log gives an empty string, with no version, email or system details.
            if (string.IsNullOrEmpty(logs))
            {
                _ = Semaphore?.Release();

                return string.Empty;
            }

            // Same bracket wrapping as IsUnhandled. A log that cannot be parsed ends in the catch
            // and gives an empty string.
            logs = $"[{logs[..logs.LastIndexOf(",", StringComparison.InvariantCultureIgnoreCase)]}]";

            // Convert JSON into collection
            using var stream = new MemoryStream();
            await using var jsonWriter = new Utf8JsonWriter(stream);

            jsonWriter.WriteStartObject();

            if (!string.IsNullOrEmpty(version))
            {
                jsonWriter.WriteString("Version", version);
            }

            if (!string.IsNullOrEmpty(email))
            {
                jsonWriter.WriteString("Email", email);
            }

            jsonWriter.WritePropertyName("ProcessData");
            // The system details are already serialized JSON, so they are written as a raw value
            // and not as a quoted string.
            jsonWriter.WriteRawValue(systemInformation, false);

            jsonWriter.WritePropertyName("ExceptionMessages");
            jsonWriter.WriteRawValue(logs, false);

            jsonWriter.WriteEndObject();
            await jsonWriter.FlushAsync();

            stream.Position = 0;

            using var reader = new StreamReader(stream);
            var ret = await reader.ReadToEndAsync();

            _ = Semaphore?.Release();

            return ret;
        }
        catch
        {
            // Do nothing, nothing to do- doing anything may cause recursive loop
            _ = Semaphore?.Release();
        }

        return string.Empty;
    }

    #endregion

    #endregion

    #endregion
}
