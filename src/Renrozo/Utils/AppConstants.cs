/*
 * Holds the fixed strings of the SIAE portal client and reads two settings from the environment.
 * Both are computed properties, so the variables are read again on every access and are not cached
 * when the type loads.
 */
namespace Renrozo.Utils;

/// <summary>
/// Values of the SIAE portal client: its address (RENROZO_SIAE_URL, else this machine), the
/// results it reports and the formats it uses.
/// </summary>
public static class AppConstants
{
    /// <summary>
    /// If RENROZO_SIAE_URL is set but empty, the local address is used, just as when it is unset.
    /// Any non-empty value is used as given, with nothing checked.
    /// </summary>
    public static string SiaeApiBaseUrl => Environment.GetEnvironmentVariable("RENROZO_SIAE_URL") is { Length: > 0 } url ? url : "http://127.0.0.1:5081/";
    public const string SiaeApiKey = "x-api-key";
    /// <summary>
    /// Unlike the address, this has no fallback value: an unset variable gives an empty string.
    /// </summary>
    public static string ApiKeyValue => Environment.GetEnvironmentVariable("RENROZO_SIAE_API_KEY") ?? string.Empty;
    public const string ConnectionError = "ConnectionError";
    public const string NoLoggedUser = "NoLoggedUser";
    public const string OperationFailed = "OperationFailed";
    public const string OperationSucceeded = "OperationSucceeded";
    public const string JsonError = "JSON non valido: ";
    public const string Space = " ";
    public const string TokenExpiry = "SiaeTokenExpiry";
    public const string ProgrammaDaCompilareDb = "DA_COMPILARE";
    public const string ProgrammaDaCompilare = Renrozo.Models.MusicProgramStatus.DaCompilare;
    public const string ProgrammaParzialmenteCompilato = "Parzialmente Compilato";
    public const string DatabaseDateFormat = "yyyy-MM-dd HH:mm:ss";
    public const string ItalianDateFormat = "dd/MM/yyyy";
    public const string CredentialSeparator = ":";
    public const string BasicAuthPrefix = "Basic ";
}
