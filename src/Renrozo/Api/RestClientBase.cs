using System.Net;
using Models;

namespace Renrozo.Api;

/// <summary>
/// The HTTP base of the backend client (WebClientBase) under the names RenrozoClient calls.
/// </summary>
public abstract class RestClientBase : WebClientBase
{
    protected RestClientBase(bool ignoreCertificateErrors) : base(ignoreCertificateErrors)
    {
    }

    /// <summary>
    /// The content type for which WebClientBase posts JSON: a JSON body as it is, a form as a JSON object.
    /// </summary>
    protected static string DefaultRequestOptions => JsonContentType;

    protected CookieContainer CookieJar => cookieContainer;

    protected Task<HttpResult> PostFormAsync(string url, IDictionary<string, string> form, IDictionary<string, string> headers, string contentType) => SendFormAsync(url, form, headers, contentType);

    protected Task<HttpResult> PostAsync(string url, string body, IDictionary<string, string> headers, string contentType) => SendJsonAsync(url, body, headers, contentType);

    protected Task<HttpResult> GetAsync(string url, Dictionary<string, string> headers) => FetchAsync(url, headers);

    protected Task<HttpResult> GetAsync(string url) => FetchAsync(url);

    /// <summary>
    /// The statuses of the backend's answers and the contents WebClientBase gives for an unauthorised or
    /// unreachable call.
    /// </summary>
    public static class Markers
    {
        public static string Error => StatusTexts.Error;
        public static string Success => StatusTexts.Success;
        public static string Unauthorized => StatusTexts.Unauthorized;
        public static string Unreachable => StatusTexts.Unreachable;
    }
}
