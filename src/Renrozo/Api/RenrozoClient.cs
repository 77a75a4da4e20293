/*
 * Wraps the backend's REST endpoints on top of RestClientBase's GET and POST helpers: login and
 * session refresh, item reads and writes, media recognition, track search, reports, messages, logs
 * and account requests. Each public method builds a URL from the current server's base and adds
 * the token header where the endpoint needs it. It then sends a form or JSON body and hands any
 * non-empty reply to ParseResponse. ParseResponse unwraps the JSON envelope and, as side effects,
 * moves to the next server on unreachable replies and raises Unauthorized or Banned. Server choice
 * is static, so every instance fails over together, and RefreshSessionAsync moves session cookies
 * onto whichever server is current.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Renrozo.Core;
using Renrozo.Models;
using Renrozo.Resources;
using TELREZO.Managers;
using HttpResult = Models.HttpResult;
using MediaItem = Models.AudioSample;
using MediaItemRequest = Renrozo.Models.RecognitionRequest;
using TrackQuery = Renrozo.Models.TrackArtistTitle;
using ApiEnvelope = Renrozo.Models.ApiResponse;
using ReportRequest = ApiModels.ReportRequest;

namespace Renrozo.Api;


public class RenrozoClient : RestClientBase
{
    /// <summary>
    /// User-facing texts for registration, deletion, ban, subscription and verification outcomes,
    /// plus the status markers used when checking replies.
    /// </summary>
    public class Messages
    {
        public const string RegistrationCompleted = "Registrazione completata. Controlla la tua e-mail per proseguire.";
        public const string EmailAlreadyRegisteredRecovered = "Questa e-mail è già registrata. Il tuo account è stato recuperato. Controlla la tua e-mail.";
        public const string EmailAlreadyRegistered = "Questa e-mail è già registrata. Prova a usare un' altra e-mail.";
        public const string RegistrationFailed = "Errore imprevisto. Registrazione fallita.";
        public const string BorderoDeleted = "Borderò eliminato correttamente";
        public const string RecognitionServerTimeout = "Recognition Server Timeout";
        public const string UserBanned = "L\'utente risulta bannato";
        public const string UserBannedUntil = "L\'utente risulta bannato fino al ";
        public const string UserBannedPermanently = "L\'utente risulta bannato permanentemente";
        public const string SubscriptionExpired = "Abbonamento scaduto o terminato";
        public const string AccountNotVerified = "Account non verificato";


        /// <summary>
        /// ParseResponse reads these fields, not RestClientBase.Markers directly, for the success,
        /// error and unauthorized checks; they take the markers' values when Messages is first
        /// initialized.
        /// </summary>
        public static string ErrorStatus = RestClientBase.Markers.Error;
        public static string SuccessStatus = RestClientBase.Markers.Success;
        public static string UnauthorizedMessage = RestClientBase.Markers.Unauthorized;
    }

    private const string ApiPath = "/api/v1/renrozo/";
    private const string IdentityPath = "/api/v1/renrozoidentity/";

    /// <summary>
    /// Failover order: SwitchServer walks this list from first to last and wraps around. Because it
    /// is static, the list and the selected server are shared by all client instances.
    /// </summary>
    private static readonly List<ServerEndpoint> Servers = new()
    {
        new(Texts.PrimaryServer()),
        new(Texts.BackupServer())
    };

    /// <summary>
    /// Starts on the first entry; only SwitchServer changes it, and both base URLs are read from it
    /// on every access.
    /// </summary>
    private static ServerEndpoint currentServer = Servers.First();


    public RenrozoClient() : base(false)
    {
    }

    /// <summary>
    /// Raised from ParseResponse when the raw reply equals the unauthorized marker, with a null
    /// sender and empty arguments.
    /// </summary>
    public event EventHandler Unauthorized;

    /// <summary>
    /// Raised from ParseResponse for ban error messages, with a null sender; Until is
    /// DateTime.MaxValue for a permanent ban, otherwise the parsed end date.
    /// </summary>
    public event EventHandler<BanEventArgs> Banned;

    private static ServerEndpoint CurrentServer
    {
        get => currentServer;
        set => currentServer = value;
    }

    /// <summary>
    /// Recomputed on each read, so a request built after SwitchServer goes to the new server.
    /// </summary>
    protected static string ApiBaseUrl => CurrentServer.Url + Texts.ApiRoute();

    private static string IdentityBaseUrl => CurrentServer.Url + Texts.IdentityRoute();

    /// <summary>
    /// Advances to the next server and wraps from the last back to the first, so with two servers
    /// the sequence is primary, backup, primary. If the current server is not in the list, IndexOf
    /// gives -1, the wrap test fails and index 0 is picked.
    /// </summary>
    private void SwitchServer()
    {
        var index = Servers.IndexOf(CurrentServer);
        if (index >= Servers.Count - 1)
        {
            CurrentServer = Servers.First();
            return;
        }

        CurrentServer = Servers[index + 1];
    }

    /// <summary>
    /// Posts the credentials as a form to the identity route with no token header; the caller gets
    /// whatever ParseResponse extracts, or empty when the reply body is empty.
    /// </summary>
    public async Task<string> LoginAsync(string email, string password)
    {
        var url = IdentityBaseUrl + Texts.LoginRoute();
        var form = new Dictionary<string, string>
        {
            [Texts.EmailField()] = email,
            [Texts.PasswordField()] = password
        };

        var headers = new Dictionary<string, string>();
        var result = await PostFormAsync(url, form, headers, DefaultRequestOptions);
        var content = result.Content;
        // An empty body has nothing to unwrap; returning early also means ParseResponse only ever
        // sees non-empty Content, which every method below relies on the same way.
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    /// <summary>
    /// Sent without a token: the headers dictionary is empty.
    /// </summary>
    public async Task<string> GetServiceInfoAsync()
    {
        var url = ApiBaseUrl + Texts.ServiceInfoRoute();
        var headers = new Dictionary<string, string>();
        var result = await GetAsync(url, headers);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    /// <summary>
    /// The id is appended directly after the item route, and the token goes in the token header
    /// rather than the URL.
    /// </summary>
    public async Task<string> GetItemAsync(string id, string token)
    {
        var url = ApiBaseUrl + Texts.ItemRoute() + id;
        var headers = new Dictionary<string, string>
        {
            [Texts.TokenHeader()] = token
        };
        var result = await GetAsync(url, headers);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    public async Task<string> GetItemDetailsAsync(string id, string token)
    {
        // Same URL as GetItemAsync with the details route appended after the id.
        var url = ApiBaseUrl + Texts.ItemRoute() + id + Texts.ItemDetailsRoute();
        var headers = new Dictionary<string, string>
        {
            [Texts.TokenHeader()] = token
        };
        var result = await GetAsync(url, headers);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    public async Task<string> SubmitItemAsync(string id, string token)
    {
        var url = ApiBaseUrl + Texts.ItemRoute() + id + Texts.SubmitItemRoute();

        var headers = new Dictionary<string, string>
        {
            [Texts.TokenHeader()] = token
        };

        // The submit call carries no data beyond the id in the URL, so an empty string is posted
        // as the body.
        var result = await PostAsync(url, string.Empty, headers, DefaultRequestOptions);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    public async Task<string> SendItemValueAsync(string id, string token, string value)
    {
        var url = ApiBaseUrl + Texts.ItemRoute() + id + Texts.ItemValueRoute();
        var headers = new Dictionary<string, string>
        {
            [Texts.TokenHeader()] = token
        };

        // The value travels as a single form field, while the id and token go in the URL and
        // header as for the other item calls.
        var form = new Dictionary<string, string>
        {
            [Texts.ValueField()] = value
        };
        var result = await PostFormAsync(url, form, headers, DefaultRequestOptions);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    /// <summary>
    /// Posts the draft as indented JSON to the create route; no id is in the URL, and the caller's
    /// result is the unwrapped reply.
    /// </summary>
    public async Task<string> CreateItemAsync(ItemDraft draft, string token)
    {
        var url = ApiBaseUrl + Texts.CreateItemRoute();

        var headers = new Dictionary<string, string>
        {
            [Texts.TokenHeader()] = token
        };

        string body = null;
        try
        {
            body = JsonSerializer.Serialize(draft, new JsonSerializerOptions
            {
                WriteIndented = true
            });
        }
        catch
        {
        }

        var result = await PostAsync(url, body, headers, DefaultRequestOptions);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    /// <summary>
    /// Serializes the changes the same way CreateItemAsync serializes a draft, but targets the
    /// existing item's update route.
    /// </summary>
    public async Task<string> UpdateItemAsync(ItemChanges changes, string id, string token)
    {
        var url = ApiBaseUrl + Texts.ItemRoute() + id + Texts.UpdateItemRoute();

        var headers = new Dictionary<string, string>
        {
            [Texts.TokenHeader()] = token
        };

        string body = null;
        try
        {
            body = JsonSerializer.Serialize(changes, new JsonSerializerOptions
            {
                WriteIndented = true
            });
        }
        catch
        {
        }

        var result = await PostAsync(url, body, headers, DefaultRequestOptions);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    /// <summary>
    /// Parameter order differs from the other item methods: token comes before id here.
    /// </summary>
    public async Task<string> SaveItemContentAsync(ItemContent itemContent, string token, string id)
    {
        var url = ApiBaseUrl + Texts.ItemRoute() + id + Texts.ItemContentRoute();

        var headers = new Dictionary<string, string>
        {
            [Texts.TokenHeader()] = token
        };

        string body = null;
        try
        {
            body = JsonSerializer.Serialize(itemContent, new JsonSerializerOptions
            {
                WriteIndented = true
            });
        }
        catch
        {
        }

        var result = await PostAsync(url, body, headers, DefaultRequestOptions);
        var content = result.Content;

        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    /// <summary>
    /// Posts an empty form to the identity refresh route with no token header, relying on the
    /// session cookie instead.
    /// </summary>
    public async Task<string> RefreshSessionAsync()
    {
        var url = IdentityBaseUrl + Texts.RefreshRoute();
        var form = new Dictionary<string, string>();

        var headers = new Dictionary<string, string>();
        // Must run before the post so that a session cookie held for a previously used server is
        // present for the current host.
        RestoreSessionCookie();
        var result = await PostFormAsync(url, form, headers, DefaultRequestOptions);
        var content = result.Content;

        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        // Runs only when a reply arrived, and before parsing: cookies for any host other than the
        // current server are marked expired.
        ExpireForeignCookies();
        var response = ParseResponse(result);
        return response;
    }

    /// <summary>
    /// Ensures the current host has an unexpired session cookie. Cookie names match
    /// case-insensitively, and a cookie's domain must equal a listed server's host exactly.
    /// </summary>
    private void RestoreSessionCookie()
    {
        var cookies = CookieJar.GetAllCookies();

        // Nothing to do when the current host already has one.
        if (cookies.Any(cookie => !cookie.Expired && string.Equals(Texts.SessionCookie(), cookie.Name, StringComparison.InvariantCultureIgnoreCase)
                       && string.Equals(cookie.Domain, CurrentServer.Uri.Host, StringComparison.InvariantCultureIgnoreCase)))
        {
            return;
        }

        // Otherwise look for a session cookie on any listed server's host, for example one left on
        // the backup after a switch back to the primary.
        if (cookies.Any(cookie => !cookie.Expired && string.Equals(Texts.SessionCookie(), cookie.Name, StringComparison.InvariantCultureIgnoreCase) &&
                       Servers.Any(server => string.Equals(server.Uri.Host, cookie.Domain, StringComparison.InvariantCultureIgnoreCase))))
        {
            // Of several candidates, the one with the latest expiry is taken.
            var latest = cookies.Where(cookie =>
                    !cookie.Expired && string.Equals(Texts.SessionCookie(), cookie.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    Servers.Any(server => string.Equals(server.Uri.Host, cookie.Domain, StringComparison.InvariantCultureIgnoreCase)))
                .MaxBy(cookie => cookie.Expires);

            if (latest == null)
            {
                return;
            }

            // The copy takes only the name and value, re-homed to the current host; the original's
            // expiry and other attributes are not carried over.
            var copy = new Cookie(latest.Name, latest.Value, null, CurrentServer.Uri.Host);
            CookieJar.Add(copy);
        }
    }

    private void ExpireForeignCookies()
    {
        // Selects every unexpired cookie whose domain differs from the current host, compared
        // case-insensitively. The query is lazy, so the filter is evaluated while the loop below
        // runs.
        var cookies = CookieJar.GetAllCookies()
            .Where(cookie => !cookie.Expired && !string.Equals(cookie.Domain, CurrentServer.Uri.Host, StringComparison.InvariantCultureIgnoreCase));

        foreach (var cookie in cookies)
        {
            cookie.Expired = true;
        }
    }

    public async Task<string> GetProfileAsync()
    {
        // Sends no token header, unlike the item calls.
        var url = ApiBaseUrl + Texts.ProfileRoute();
        var headers = new Dictionary<string, string>();
        var result = await GetAsync(url, headers);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    /// <summary>The plans on offer (PlansResponse).</summary>
    public async Task<string> GetPlansAsync()
    {
        var result = await GetAsync(ApiBaseUrl + Texts.PlansRoute(), new Dictionary<string, string>());
        return string.IsNullOrEmpty(result.Content) ? string.Empty : ParseResponse(result);
    }

    public async Task<string> GetPublicInfoAsync()
    {
        // Uses the GetAsync overload that takes no headers argument.
        var url = ApiBaseUrl + Texts.PublicInfoRoute();
        var result = await GetAsync(url);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    public async Task<string> RecognizeMediaAsync(MediaItem media, string token, ContentKind kind)
    {
        // An invalid media item returns empty without any request being made.
        if (!media.IsValid)
        {
            return string.Empty;
        }

        var body = JsonSerializer.Serialize(new MediaItemRequest(media), new JsonSerializerOptions {WriteIndented = true});
        var url = ApiBaseUrl + Texts.RecognizeMediaRoute();
        // The kind header carries the enum's numeric value as text; for example, a kind whose
        // value is 2 is sent as "2".
        var headers = new Dictionary<string, string>
        {
            [Texts.TokenHeader()] = token,
            [Texts.KindHeader()] = ((int)kind).ToString()
        };
        var result = await PostAsync(url, body, headers, DefaultRequestOptions);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    public async Task<string> SearchTrackAsync(string artist, string title, ContentKind kind, string token)
    {
        var url = ApiBaseUrl + Texts.SearchTrackRoute();
        // Artist and title are wrapped in a TrackQuery JSON body, and the kind goes in a header
        // exactly as in RecognizeMediaAsync.
        var body = JsonSerializer.Serialize(new TrackQuery
        {
            TrackArtist = artist,
            TrackTitle = title
        }, new JsonSerializerOptions {WriteIndented = true});

        var headers = new Dictionary<string, string>
        {
            [Texts.TokenHeader()] = token,
            [Texts.KindHeader()] = ((int)kind).ToString()
        };

        var result = await PostAsync(url, body, headers, DefaultRequestOptions);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    public async Task<string> SendReportAsync(ReportRequest report, string token)
    {
        // Serializes the report as indented JSON and posts it with the token header, returning the
        // unwrapped reply.
        var url = ApiBaseUrl + Texts.ReportRoute();
        var body = JsonSerializer.Serialize(report, new JsonSerializerOptions {WriteIndented = true});
        var headers = new Dictionary<string, string>
        {
            [Texts.TokenHeader()] = token
        };
        var result = await PostAsync(url, body, headers, DefaultRequestOptions);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    public async Task<string> SendMessageAsync(MessageRequest message, string token)
    {
        // Same pattern as SendReportAsync, targeting the message route.
        var url = ApiBaseUrl + Texts.MessageRoute();
        var body = JsonSerializer.Serialize(message, new JsonSerializerOptions {WriteIndented = true});
        var headers = new Dictionary<string, string>
        {
            [Texts.TokenHeader()] = token
        };

        var result = await PostAsync(url, body, headers, DefaultRequestOptions);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    /// <summary>
    /// Uploads the log package of the program, as a form field; true when the backend took it.
    /// </summary>
    public async Task<bool> SendLogAsync(string log, string token)
    {
        var url = ApiBaseUrl + Texts.LogRoute();
        var form = new Dictionary<string, string> { [Texts.LogField()] = log };
        var headers = new Dictionary<string, string> { [Texts.TokenHeader()] = token };
        var result = await PostFormAsync(url, form, headers, DefaultRequestOptions);
        if (string.IsNullOrEmpty(result.Content))
        {
            return false;
        }

        // bool.TryParse accepts only "true" or "false" in any letter case, ignoring surrounding
        // whitespace. Any other reply, including the empty string ParseResponse returns on
        // failure, leaves accepted false.
        bool.TryParse(ParseResponse(result), out var accepted);
        return accepted;
    }

    public async Task<string> SubmitAsync(string payload)
    {
        // Posts the payload string unchanged and without a token header.
        var url = ApiBaseUrl + Texts.SubmitRoute();
        var headers = new Dictionary<string, string>();
        var result = await PostAsync(url, payload, headers, DefaultRequestOptions);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return string.Empty;
        }

        var response = ParseResponse(result);
        return response;
    }

    public async Task<bool> SubmitAccountRequestAsync(AccountRequest request)
    {
        // No token header is sent; the result is true only when the unwrapped response parses as
        // true.
        var url = ApiBaseUrl + Texts.AccountRequestRoute();
        var headers = new Dictionary<string, string>();
        var body = JsonSerializer.Serialize(request, new JsonSerializerOptions {WriteIndented = true});
        var result = await PostAsync(url, body, headers, DefaultRequestOptions);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return false;
        }

        var response = ParseResponse(result);
        bool.TryParse(response, out var accepted);
        return accepted;
    }

    public async Task<bool> CheckItemAsync(ItemCheck check, string id, string token)
    {
        // Posts the check as JSON to the item's check route; false covers both an empty reply and
        // any response that isn't a boolean true.
        var url = ApiBaseUrl + Texts.ItemRoute() + id + Texts.CheckItemRoute();
        var headers = new Dictionary<string, string>
        {
            [Texts.TokenHeader()] = token
        };
        var body = JsonSerializer.Serialize(check, new JsonSerializerOptions {WriteIndented = true});
        var result = await PostAsync(url, body, headers, DefaultRequestOptions);
        var content = result.Content;
        if (string.IsNullOrEmpty(content))
        {
            return false;
        }
        var response = ParseResponse(result);
        bool.TryParse(response, out var passed);
        return passed;
    }

    /// <summary>
    /// Turns a raw reply into the text callers get back. The checks run in order: transport
    /// failure, then the unauthorized marker, then the JSON envelope. Each early branch returns
    /// empty, and Content is expected to be non-empty, as every caller checks first.
    /// </summary>
    protected string ParseResponse(HttpResult result)
    {
        // Status 0 or the unreachable marker means the server wasn't reached. The current server
        // moves to the next one and this call returns empty, so only later requests go to the new
        // server.
        if (result.StatusCode == 0 || result.Content.Equals(RestClientBase.Markers.Unreachable))
        {
            SwitchServer();
            return string.Empty;
        }

        if (result.Content.Equals(Messages.UnauthorizedMessage))
        {
            Unauthorized?.Invoke(null, EventArgs.Empty);
            return string.Empty;
        }

        try
        {
            // Property names match case-insensitively, so for example "status" in the JSON fills
            // Status.
            var envelope = JsonSerializer.Deserialize<ApiEnvelope>(result.Content, new JsonSerializerOptions {PropertyNameCaseInsensitive = true});
            if (envelope == null)
            {
                return string.Empty;
            }

            // Success yields the envelope's Response as text. A status that is neither success nor
            // error falls through to the final empty return.
            if (envelope.Status.Equals(Messages.SuccessStatus))
            {
                return envelope.Response.ToString();
            }

            if (envelope.Status.Equals(Messages.ErrorStatus))
            {
                var message = envelope.Message;
                // An error message containing the ban marker may raise Banned; the message is
                // returned either way, possibly rewritten below.
                if (message.Contains(Texts.BanMarker()))
                {
                    if (message.Equals(Texts.PermanentBan()))
                    {
                        Banned?.Invoke(null, new BanEventArgs
                        {
                            Message = Texts.PermanentBan(),
                            Until = DateTime.MaxValue
                        });
                    }
                    else if (message.Contains(Texts.BanUntilPrefix()))
                    {
                        // The prefix is swapped for the replacement text and the rest is parsed
                        // with the invariant culture. Text that doesn't parse throws into the
                        // catch below, which logs it and returns empty without raising the event.
                        var bannedUntil = DateTime.Parse(message.Replace(Texts.BanUntilPrefix(), Texts.BanUntilReplacement()), CultureInfo.InvariantCulture);
                        // The returned message is rebuilt from the prefix and the parsed date in
                        // the ban date format, so callers see the same text the event carries.
                        message = Texts.BanUntilPrefix() + bannedUntil.ToString(Texts.BanDateFormat());
                        Banned?.Invoke(null, new BanEventArgs
                        {
                            Message = message,
                            Until = bannedUntil
                        });
                    }
                }

                return message;
            }
        }
        catch
        {
            // Logs the status code and raw content. This branch is reached when deserialization
            // throws or a value read above is missing, and it ends in the empty return.
            var details = $"{Texts.ParseErrorTitle()}{Texts.ParseErrorDetail()}{Texts.LineBreak()}{Texts.StatusCodeLabel()}{result.StatusCode}{Texts.LineBreak()}{Texts.ContentLabel()}{result.Content}";
            LoggingManager.WriteErrorToFile(new Exception(details), true);
        }

        return string.Empty;
    }
}
