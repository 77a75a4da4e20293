/*
 * Supplies the backend's server addresses, route pieces, header, cookie and form field names, and
 * ban and error texts, each as a static method returning a string. The server addresses are read
 * from the environment on every call. The ban texts defer to RenrozoClient.Messages. The error
 * labels are keys made by Token, not display texts.
 */
namespace Renrozo.Api;

/// <summary>
/// Addresses, routes and fields of the program's backend (the stand-in in stubs/RenrozoServer
/// serves these routes), and the texts of its ban messages. The server comes from RENROZO_API_URL
/// (the backup from RENROZO_API_BACKUP_URL), else this machine.
/// </summary>
internal static class Texts
{
    public static string PrimaryServer() => Environment.GetEnvironmentVariable("RENROZO_API_URL") is { Length: > 0 } url ? url : "http://127.0.0.1:5080";
    /// <summary>
    /// With neither variable set, backup and primary are the same local address.
    /// </summary>
    public static string BackupServer() => Environment.GetEnvironmentVariable("RENROZO_API_BACKUP_URL") is { Length: > 0 } url ? url : PrimaryServer();
    public static string ApiRoute() => "/api/v1/renrozo/";
    public static string IdentityRoute() => "/api/v1/renrozoidentity/";
    public static string LoginRoute() => "login";
    public static string RefreshRoute() => "refresh";
    public static string ProfileRoute() => "profile";
    public static string PlansRoute() => "plans";
    public static string PublicInfoRoute() => "info";
    public static string ServiceInfoRoute() => "service";
    /// <summary>
    /// ItemRoute ends with a slash and the item suffixes below begin with one, so they are not
    /// written to sit directly against each other.
    /// </summary>
    public static string ItemRoute() => "items/";
    public static string ItemDetailsRoute() => "/details";
    public static string SubmitItemRoute() => "/submit";
    public static string ItemValueRoute() => "/value";
    public static string CreateItemRoute() => "items";
    public static string UpdateItemRoute() => "/update";
    public static string ItemContentRoute() => "/content";
    public static string CheckItemRoute() => "/check";
    public static string RecognizeMediaRoute() => "recognize";
    public static string SearchTrackRoute() => "search";
    public static string ReportRoute() => "report";
    public static string MessageRoute() => "message";
    public static string SubmitRoute() => "submit";
    public static string AccountRequestRoute() => "account";
    public static string LogRoute() => "log";
    public static string LogField() => "log";
    public static string EmailField() => "email";
    public static string PasswordField() => "password";
    public static string ValueField() => "value";
    public static string TokenHeader() => "X-Renrozo-Token";
    public static string KindHeader() => "X-Renrozo-Kind";
    public static string SessionCookie() => "renrozo_session";
    /// <summary>
    /// These follow RenrozoClient.Messages, so changing those messages changes what is matched as a
    /// ban.
    /// </summary>
    public static string BanMarker() => RenrozoClient.Messages.UserBanned;
    public static string PermanentBan() => RenrozoClient.Messages.UserBannedPermanently;
    public static string BanUntilPrefix() => RenrozoClient.Messages.UserBannedUntil;
    public static string BanUntilReplacement() => string.Empty;
    /// <summary>
    /// Day first, then month and year, with a 24-hour clock and no seconds.
    /// </summary>
    public static string BanDateFormat() => "dd/MM/yyyy HH:mm";
    public static string ParseErrorTitle() => Token(nameof(ParseErrorTitle));
    public static string ParseErrorDetail() => Token(nameof(ParseErrorDetail));
    public static string StatusCodeLabel() => Token(nameof(StatusCodeLabel));
    public static string ContentLabel() => Token(nameof(ContentLabel));
    /// <summary>
    /// The platform's newline: "\r\n" on Windows, "\n" elsewhere.
    /// </summary>
    public static string LineBreak() => Environment.NewLine;

    /// <summary>
    /// For example, Token("ParseErrorTitle") gives "textsParseErrorTitle".
    /// </summary>
    private static string Token(string name) => "texts" + name;
}
