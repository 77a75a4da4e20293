/*
 * Wraps a Refit client for the portal's REST API, covering login, token renewal, setlists, songs
 * and music programs. Login stores the bearer JWT and CRM id in fields that later calls pass on,
 * so Login or GetLoggedUser must succeed before the data methods return useful results. Most calls
 * race the request against a Task.Delay. When the delay wins, many of them raise RequestFailed and
 * return a sentinel string, false or null instead of throwing. After each login, a scheduled job
 * under the TokenExpiry key renews the token about five minutes before it expires, and raises
 * LoginFailed only when every retry fails.
 */
using Renrozo.Common.Models;
using Renrozo.Common.Models.DTO.Soldaro;
using Renrozo.Common.Models.Siae;
using Renrozo.Common.Services;
using Renrozo.Common.Utils;
using Renrozo.Helpers;
using Renrozo.Models;
using Renrozo.UI.Services;
using Renrozo.Utils;
using Refit;
using System.Text;
using System.Text.Json;
using TELREZO.Managers;
using Brano = Models.TrackInfo;
using CanzoneDb = Renrozo.Models.RecognizedTrack;
using ProgrammaMusicale = Renrozo.Models.MusicProgram;
using ProgramStates = Renrozo.Models.MusicProgramStatus;
using EventInfo = ApiModels.EventReportInfo;
using DettagliUtenteApiModel = Renrozo.Models.HerpProfile;
using SetlistBadAgenziaRequest = Renrozo.SetlistCanzoniRequest;
using SiaeAddTrackRequest = Renrozo.Models.SiaeTrack;
using CreateSetlistRequest = Renrozo.CreaSetlistRequest;
using AssegnaPmRequest = Renrozo.ProgramIdsRequest;
using SearchRequest = Renrozo.SetlistQuery;

namespace Renrozo.Api;

/// <summary>
/// Every event below is raised with a null sender. IDisposable only disposes the semaphore.
/// </summary>
public class AppConnector : IDisposable
{
    /// <summary>
    /// Carries the display name after a successful Login, or the ConnectionError text when Login
    /// fails.
    /// </summary>
    public event EventHandler<string> StatusUpdate;
    public event EventHandler LoginStarted;
    public event EventHandler<string> LoginResult;
    /// <summary>
    /// Raised when a request loses its race against the timeout delay, when Login runs out of
    /// attempts, and also when GetPlaylistIdByName finds no matching name.
    /// </summary>
    public event EventHandler RequestFailed;
    /// <summary>
    /// Raised by Logout, which DoSiaeReloginOnExpiry calls on every failed renewal; raising it
    /// clears no session state.
    /// </summary>
    public event EventHandler UserLogout;
    /// <summary>
    /// Raised only after the renewal job has failed five token renewals and then five full logins.
    /// </summary>
    public event EventHandler LoginFailed;

    /// <summary>
    /// Single-slot gate that LoadSongData uses to space out concurrent song lookups.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
    /// <summary>
    /// Bearer token from the last successful login or renewal. It is null before login and after
    /// LogoutAsync, and is passed explicitly on each API call.
    /// </summary>
    private string SiaeJwt;
    /// <summary>
    /// Expiry read from the JWT; when it is null or DateTime.MinValue, no renewal is scheduled.
    /// </summary>
    private DateTime? _SiaeJwtExpiryTime;
    /// <summary>
    /// Customer CRM id, taken from the user details fetched during Login and sent as a path segment
    /// on setlist and program calls.
    /// </summary>
    private string CrmId;
    /// <summary>
    /// Milliseconds of Task.Delay that most requests are raced against; song lookups use
    /// ShortTimeout instead.
    /// </summary>
    private const int GeneralTimeout = 60_000;
    private const int ShortTimeout = 20_000;
    private ISiaeClient SiaeApiClient;
    /// <summary>
    /// Lets LoadSongData raise RequestFailed once per run of consecutive timeouts; a completed
    /// lookup resets it.
    /// </summary>
    private bool _timeoutNotified;

    public bool IsLoggingIn { get; private set; }

    public bool IsLoggedIn { get; set; }

    public bool IsLoading { get; set; }

    public AppConnector()
    {
        // LogoutAsync replaces this client with a freshly built one.
        SiaeApiClient = CreateSiaeApiClient();
    }

    private ISiaeClient CreateSiaeApiClient()
    {
        var handler = new MockTokenHandler();
        // The 50-second HttpClient timeout ends a hung request before the 60-second GeneralTimeout
        // delay would win the race.
        var client = new HttpClient(handler)
        {
            BaseAddress = new Uri(AppConstants.SiaeApiBaseUrl),
            Timeout = TimeSpan.FromSeconds(50)
        };
        // The API key header goes on every request, while the bearer token is supplied separately
        // per call.
        client.DefaultRequestHeaders.Add(
            AppConstants.SiaeApiKey,
            AppConstants.ApiKeyValue
        );

        // Configure JSON serialization to match the API's expectations
        var jsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        // Writes camelCase property names and reads responses case-insensitively; URL parameters
        // pass through the local formatter.
        var refitSettings = new RefitSettings
        {
            ContentSerializer = new SystemTextJsonContentSerializer(jsonSerializerOptions),
            UrlParameterFormatter = new LocalUrlParameterFormatter()
        };

        // Refit generates the ISiaeClient implementation from the interface's route attributes
        // over this HttpClient.
        return RestService.For<ISiaeClient>(client, refitSettings);
    }

    /// <summary>
    /// Returns a display name, NoLoggedUser or ConnectionError. The current token is tried first. A
    /// login happens only when the server reports no user and both credentials are non-empty; empty
    /// credentials give ConnectionError rather than NoLoggedUser.
    /// </summary>
    public async Task<string> GetLoggedUser(string username, string password)
    {
        var result = await FetchLoggedUserName();

        // Anything other than the two sentinels is a display name, so the existing session is
        // reused without logging in again.
        if (!string.Equals(result, AppConstants.ConnectionError, StringComparison.InvariantCultureIgnoreCase)
            && !string.Equals(result, AppConstants.NoLoggedUser, StringComparison.InvariantCultureIgnoreCase))
        {
            IsLoggedIn = true;
            return result;
        }

        if (string.Equals(result, AppConstants.ConnectionError, StringComparison.InvariantCultureIgnoreCase))
        {
            IsLoggedIn = false;
            return AppConstants.ConnectionError;
        }

        IsLoggedIn = false;

        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            return AppConstants.ConnectionError;
        }

        // Up to two Login calls, each making up to three requests. Only a NoLoggedUser result,
        // meaning refused or incomplete login, leads to the second call.
        for (var attempts = 0; attempts < 2; attempts++)
        {
            result = await Login(username, password);

            if (!string.Equals(result, AppConstants.ConnectionError, StringComparison.InvariantCultureIgnoreCase)
                && !string.Equals(result, AppConstants.NoLoggedUser, StringComparison.InvariantCultureIgnoreCase))
            {
                IsLoggedIn = true;
                return result;
            }

            if (string.Equals(result, AppConstants.ConnectionError, StringComparison.InvariantCultureIgnoreCase))
            {
                return AppConstants.ConnectionError;
            }
        }

        if (string.Equals(result, AppConstants.NoLoggedUser, StringComparison.InvariantCultureIgnoreCase))
        {
            return result;
        }

        return AppConstants.ConnectionError;
    }

    /// <summary>
    /// Builds "first surname" from the user details of the current token. A missing name part
    /// counts as no user, and only a timeout raises RequestFailed and gives ConnectionError.
    /// </summary>
    private async Task<string> FetchLoggedUserName()
    {
        var detailsTask = SiaeApiClient.GetDettagliUtente(SiaeJwt);
        var completedTask = await Task.WhenAny(detailsTask, Task.Delay(GeneralTimeout));

        if (completedTask == detailsTask)
        {
            var details = detailsTask.Result?.Content;
            var anagrafica = details?.Customer.Anagrafica;

            // Both parts must be non-empty; for example, Nome "Anna" with an empty surname yields
            // NoLoggedUser.
            if (details != null && !string.IsNullOrEmpty(anagrafica.Nome) && !string.IsNullOrEmpty(anagrafica.CognomeDenominazione))
            {
                return anagrafica.Nome + AppConstants.Space + anagrafica.CognomeDenominazione;
            }

            return AppConstants.NoLoggedUser;
        }

        RequestFailed?.Invoke(null, EventArgs.Empty);
        return AppConstants.ConnectionError;
    }

    protected virtual void OnStatusUpdate(string message)
    {
        StatusUpdate?.Invoke(null, message);
    }

    // ---------------------------------------------------------------
    // Login — aggiorna fase inline (gestito dalla view tramite StatusUpdate)
    // ---------------------------------------------------------------

    public async Task<string> Login(string username, string password)
    {
        // Notifica inizio
        LoginStarted?.Invoke(null, EventArgs.Empty);
        IsLoggingIn = true;

        // attempts is incremented before each request. When every request times out, attempts 1, 2
        // and 3 each continue and the check 3 <= 2 ends the loop, so there are three requests.
        // Refused credentials get only two.
        var attempts = 0;
        const int maxAttempts = 2;

        while (attempts <= maxAttempts)
        {
            ++attempts;
            var loginTask = SiaeApiClient.Login(BuildAuthorizationHeader(username, password));

            var completedTask = await Task.WhenAny(loginTask, Task.Delay(GeneralTimeout));
            // A network error counts as a timeout.
            if (completedTask != loginTask || loginTask.IsFaulted)
            {
                continue;
            }

            // A response without a body leaves jwt null, which is then treated like refused
            // credentials.
            var jwt = loginTask.Result.Content?.Jwt;
            var newSiaeJwt = AppConstants.NoLoggedUser;

            if (!string.IsNullOrEmpty(jwt))
            {
                SiaeJwt = jwt;
                _SiaeJwtExpiryTime = TokenUtility.GetExpiration(SiaeJwt);

                // This details request is not raced against a timeout.
                var anagrafica = await SiaeApiClient.GetDettagliUtente(jwt);
                // This holds the display name, "first surname", not a token. With no details it
                // stays NoLoggedUser, as for refused credentials.
                if (anagrafica?.Content?.Customer?.Anagrafica != null)
                    newSiaeJwt = anagrafica?.Content?.Customer?.Anagrafica?.Nome + AppConstants.Space + anagrafica?.Content?.Customer?.Anagrafica?.CognomeDenominazione;
                // CrmId comes from the same details response that supplies the display name.
                CrmId = anagrafica?.Content?.Customer?.IDCRM;

                if (!string.IsNullOrEmpty(SiaeJwt) && _SiaeJwtExpiryTime != null && _SiaeJwtExpiryTime != DateTime.MinValue)
                {
                    var tokenData = _SiaeJwtExpiryTime.Value;
                    // Renewal is due five minutes before expiry. A token expiring in 60 minutes
                    // gives 55 minutes, so 3300 seconds are passed, with the (int) cast dropping
                    // any fraction.
                    var timeDiff = tokenData.Subtract(DateTime.Now.AddMinutes(5));
                    // The job is keyed by TokenExpiry, the key StopTokenRefresh uses to cancel it
                    // before any rescheduling.
                    await Scheduler.Start((int)timeDiff.TotalSeconds, 60,
                        () => DoSiaeLogin(username, password), AppConstants.TokenExpiry);
                }
            }

            // newSiaeJwt stays NoLoggedUser when no JWT or no user details arrived.
            if (string.Equals(newSiaeJwt, AppConstants.NoLoggedUser, StringComparison.InvariantCultureIgnoreCase))
            {
                // A refused first attempt is retried. A refusal on attempt 2 or later reports a
                // ConnectionError status but returns NoLoggedUser.
                if (attempts < maxAttempts)
                {
                    continue;
                }

                OnStatusUpdate(AppConstants.ConnectionError);
                IsLoggingIn = false;
                return AppConstants.NoLoggedUser;
            }

            IsLoggingIn = false;
            // On success, the display name is both the status message and the return value.
            OnStatusUpdate(newSiaeJwt);
            return newSiaeJwt;
        }

        // Reached only when every request timed out or faulted.
        RequestFailed?.Invoke(null, EventArgs.Empty);
        IsLoggingIn = false;
        OnStatusUpdate(AppConstants.ConnectionError);
        return AppConstants.ConnectionError;
    }

    /// <summary>
    /// Runs from the scheduler as async void, so nothing awaits it and no caller sees its
    /// exceptions. It tries up to five token renewals and then up to five full logins, pausing 5 s
    /// after each failure.
    /// </summary>
    private async void DoSiaeLogin(string username, string password)
    {
        // Stopping the job first ensures that the renewal below, which schedules its own job under
        // the same key, does not run alongside this one.
        await StopTokenRefresh();

        var reloginSuccess = false;
        var reloginAttempts = 0;

        while (!reloginSuccess && reloginAttempts < 5)
        {
            reloginAttempts++;
            reloginSuccess = await DoSiaeReloginOnExpiry(username, password);

            if (!reloginSuccess)
            {
                await Task.Delay(5000);
            }
        }

        if (reloginSuccess)
        {
            return;
        }

        var loginSuccess = false;
        var loginAttempts = 0;

        while (!loginSuccess && loginAttempts < 5)
        {
            loginAttempts++;
            var result = await Login(username, password);
            // Only ConnectionError counts as failure. A NoLoggedUser result from refused
            // credentials also ends this loop without raising LoginFailed.
            loginSuccess = !string.Equals(result, AppConstants.ConnectionError, StringComparison.InvariantCultureIgnoreCase);

            if (!loginSuccess)
            {
                await Task.Delay(5000);
            }
        }

        if (!loginSuccess)
        {
            LoginFailed?.Invoke(null, EventArgs.Empty);
        }
    }

    public async Task StopTokenRefresh()
    {
        await Scheduler.Stop(AppConstants.TokenExpiry);
    }

    /// <summary>
    /// Renews only the token; the display name and CrmId keep their values. Each failure raises
    /// UserLogout through Logout. A token whose expiry can't be read is still stored but reported
    /// as a failure, so no next renewal is scheduled from it.
    /// </summary>
    private async Task<bool> DoSiaeReloginOnExpiry(string username, string password)
    {
        var loginTask = SiaeApiClient.Login(BuildAuthorizationHeader(username, password));
        var completedTask = await Task.WhenAny(loginTask, Task.Delay(GeneralTimeout));

        // A network error counts as a timeout, inside the renewal as well.
        if (completedTask != loginTask || loginTask.IsFaulted)
        {
            Logout();
            return false;
        }

        var data = loginTask.Result.Content;
        if (string.IsNullOrEmpty(data?.Jwt))
        {
            Logout();
            return false;
        }

        // The new token replaces the old one before the expiry check, so later calls use it even
        // when this method returns false.
        SiaeJwt = data.Jwt;
        _SiaeJwtExpiryTime = TokenUtility.GetExpiration(SiaeJwt);

        if (!string.IsNullOrEmpty(SiaeJwt) && _SiaeJwtExpiryTime != null && _SiaeJwtExpiryTime != DateTime.MinValue)
        {
            var tokenData = _SiaeJwtExpiryTime.Value;
            var timeDiff = tokenData.Subtract(DateTime.Now.AddMinutes(5));
            // Schedules the next renewal with the same five-minute margin and key that Login uses.
            await Scheduler.Start((int)timeDiff.TotalSeconds, 60,
                () => DoSiaeLogin(username, password), AppConstants.TokenExpiry);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Ends the session locally: stops renewal, clears token, expiry and CrmId, and swaps in a new
    /// Refit client. It sends no request to the server and does not raise UserLogout.
    /// </summary>
    public async Task LogoutAsync()
    {
        await StopTokenRefresh();

        SiaeJwt = null;
        _SiaeJwtExpiryTime = null;
        CrmId = null;
        SiaeApiClient = CreateSiaeApiClient();
        IsLoggedIn = false;
    }

    /// <summary>
    /// Returns null on timeout without raising RequestFailed, unlike FetchLoggedUserName.
    /// </summary>
    public async Task<DettagliUtenteApiModel> GetUserDetails()
    {
        var detailsTask = SiaeApiClient.GetDettagliUtente(SiaeJwt);
        var completedTask = await Task.WhenAny(detailsTask, Task.Delay(GeneralTimeout));

        if (completedTask == detailsTask)
        {
            return detailsTask.Result?.Content;
        }

        return null;
    }

    /// <summary>
    /// Only raises UserLogout; the session fields stay set until LogoutAsync clears them.
    /// </summary>
    protected void Logout()
    {
        UserLogout?.Invoke(null, EventArgs.Empty);
    }

    // ---------------------------------------------------------------
    // Shows
    // ---------------------------------------------------------------

    public async Task<string> GetPlaylistIdByName(string name)
    {
        // Scans setlists 50 per page and returns the id of the first whose name matches exactly,
        // using an ordinal, case-sensitive comparison. When no page matches, it raises
        // RequestFailed and returns ConnectionError, the same result as a network failure.
        var currentPage = 1;
        var pageSize = 50;
        var hasMorePages = true;

        while (hasMorePages)
        {
            var setlistsTask = SiaeApiClient.GetSetlists(SiaeJwt, CrmId, currentPage, pageSize, true);
            var completedTask = await Task.WhenAny(setlistsTask, Task.Delay(GeneralTimeout));

            if (completedTask == setlistsTask)
            {
                var response = setlistsTask.Result?.Content;

                if (response?.Data is { } data)
                {
                    foreach (var p in data)
                    {
                        try
                        {
                            if (string.Equals(p.NomeSetlist, name))
                            {
                                return p.Id.ToString();
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                currentPage++;
                // A response without pagination data ends the scan.
                hasMorePages = response?.Pagination?.HasNextPage ?? false;
            }
        }

        RequestFailed?.Invoke(null, EventArgs.Empty);
        return AppConstants.ConnectionError;
    }

    /// <summary>
    /// Streams every setlist whose state equals ProgrammaDaCompilareDb, across all pages, each with
    /// its songs. Each show is handed to the consumer as soon as it is built, before later pages
    /// are fetched.
    /// </summary>
    public async IAsyncEnumerable<EventoDto> GetShows()
    {
        int currentPage = 1;
        var pageSize = 50;
        bool hasMorePages = true;

        while (hasMorePages)
        {
            var setlistsTask = SiaeApiClient.GetSetlists(
                SiaeJwt,
                CrmId,
                currentPage,
                pageSize,
                true
            );

            var completedTask = await Task.WhenAny(setlistsTask, Task.Delay(GeneralTimeout));

            if (completedTask == setlistsTask)
            {
                var response = setlistsTask.Result?.Content;

                if (response?.Data is { } data)
                {
                    foreach (var p in data)
                    {
                        // Setlists in any other state are skipped without a details request.
                        if (p.Stato.Equals(AppConstants.ProgrammaDaCompilareDb))
                        {
                            EventoDto canzone = new();

                            try
                            {
                                var id = p.Id;

                                canzone.ClubName = p.NomeSetlist;
                                canzone.Id = id.ToString();

                                // One details request per matching setlist, not raced against the
                                // timeout. If it returns no body, the foreach below throws
                                // NullReferenceException and the catch drops this setlist.
                                var setlistDetails = (await SiaeApiClient.GetSetlistDetails(SiaeJwt, CrmId, id)).Content;

                                foreach (var song in setlistDetails?.Canzoni)
                                {
                                    // Text is HTML-decoded and then normalized; an empty composer
                                    // or performer becomes an empty string. The raw track JSON
                                    // kept in SiaeTrackString lets MapToSiaeData send the same
                                    // track back to the server.
                                    var brano = new Brano
                                    {
                                        TrackTitle = System.Web.HttpUtility.HtmlDecode(song.Titolo)?.NormalizeText(),
                                        TrackCompositor = string.IsNullOrEmpty(song.Compositore) ? string.Empty : System.Web.HttpUtility.HtmlDecode(song.Compositore)?.NormalizeText(),
                                        TrackArtist = string.IsNullOrEmpty(song.Performer) ? string.Empty : System.Web.HttpUtility.HtmlDecode(song.Performer)?.NormalizeText(),
                                        SiaeTrackString = JsonSerializer.Serialize(song),
                                        SongInsertType = SongInsertType.Search
                                    };

                                    canzone.Brani.Add(brano);
                                }
                            }
                            catch
                            {
                                // Any failure while building a show drops that show and moves on
                                // to the next setlist.
                                continue;
                            }

                            // C# does not allow yield return inside a try block that has a catch
                            // clause, so the show is yielded after the block.
                            yield return canzone;
                        }
                    }
                }

                currentPage++;
                hasMorePages = response?.Pagination?.HasNextPage ?? false;
            }
            else
            {
                // After a timeout, currentPage and hasMorePages stay unchanged, so the same page
                // is requested again.
                RequestFailed?.Invoke(null, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Applies the same filtering and mapping as GetShows() to a single page, numbered from 1. A
    /// timeout raises RequestFailed and yields nothing.
    /// </summary>
    public async IAsyncEnumerable<EventoDto> GetShows(int page)
    {
        var pageSize = 50;
        var setlistsTask = SiaeApiClient.GetSetlists(SiaeJwt, CrmId, page, pageSize, true);

        var completedTask = await Task.WhenAny(setlistsTask, Task.Delay(GeneralTimeout));

        if (completedTask != setlistsTask)
        {
            RequestFailed?.Invoke(null, EventArgs.Empty);
            yield break;
        }

        // A missing body or data list yields an empty sequence without raising RequestFailed.
        var data = setlistsTask.Result?.Content?.Data;

        if (data == null)
        {
            yield break;
        }

        foreach (var p in data)
        {
            if (p.Stato.Equals(AppConstants.ProgrammaDaCompilareDb))
            {
                EventoDto canzone = new();

                try
                {
                    var id = p.Id;

                    canzone.ClubName = p.NomeSetlist;
                    canzone.Id = id.ToString();

                    var setlistDetails = (await SiaeApiClient.GetSetlistDetails(SiaeJwt, CrmId, id)).Content;

                    foreach (var song in setlistDetails?.Canzoni)
                    {
                        var brano = new Brano
                        {
                            TrackTitle = System.Web.HttpUtility.HtmlDecode(song.Titolo)?.NormalizeText(),
                            TrackCompositor = string.IsNullOrEmpty(song.Compositore) ? string.Empty : System.Web.HttpUtility.HtmlDecode(song.Compositore)?.NormalizeText(),
                            TrackArtist = string.IsNullOrEmpty(song.Performer) ? string.Empty : System.Web.HttpUtility.HtmlDecode(song.Performer)?.NormalizeText(),
                            SiaeTrackString = JsonSerializer.Serialize(song),
                            SongInsertType = SongInsertType.Search
                        };

                        canzone.Brani.Add(brano);
                    }
                }
                catch
                {
                    continue;
                }

                yield return canzone;
            }
        }
    }

    /// <summary>
    /// Creates an empty setlist named actName and returns its new id as text. It returns
    /// OperationFailed when the response has no body or the call timed out.
    /// </summary>
    public async Task<string> AddAct(string actName)
    {
        var createTask = SiaeApiClient.CreateSetlist(SiaeJwt, CrmId, new CreateSetlistRequest { NomeSetlist = actName });
        var completedTask = await Task.WhenAny(createTask, Task.Delay(GeneralTimeout));

        if (completedTask == createTask)
        {
            return createTask.Result?.Content?.Id.ToString() ?? AppConstants.OperationFailed;
        }

        RequestFailed?.Invoke(null, EventArgs.Empty);
        return AppConstants.OperationFailed;
    }

    public async Task<bool> DeleteShow(string setlistId)
    {
        // setlistId must parse as a long; otherwise long.Parse throws FormatException before any
        // request. The delete route carries a body, so an empty request object is sent.
        var deleteTask = SiaeApiClient.DeleteSetlist(SiaeJwt, CrmId, long.Parse(setlistId), new EmptyRequest());

        var completedTask = await Task.WhenAny(deleteTask, Task.Delay(GeneralTimeout));

        if (completedTask == deleteTask)
        {
            // Returns the HTTP success flag; a timeout gives false and raises RequestFailed.
            return deleteTask.Result.IsSuccessful;
        }

        RequestFailed?.Invoke(null, EventArgs.Empty);
        return false;
    }

    public async Task<bool> RenameActPerformance(string setlistId, string newName)
    {
        // As in DeleteShow, a non-numeric setlistId throws before the request, and the result is
        // the HTTP success flag.
        var updateTask = SiaeApiClient.RenameSetlist(SiaeJwt, CrmId, long.Parse(setlistId), new() { NomeSetlist = newName });

        var completedTask = await Task.WhenAny(updateTask, Task.Delay(GeneralTimeout));

        if (completedTask == updateTask)
        {
            return updateTask.Result.IsSuccessful;
        }

        RequestFailed?.Invoke(null, EventArgs.Empty);
        return false;
    }

    // ---------------------------------------------------------------
    // Songs
    // ---------------------------------------------------------------

    public async Task<string> AddSongs(ICollection<Brano> songs, string setlistId)
    {
        // Each input song yields exactly one entry in request.Canzoni, which is what makes the
        // count check below meaningful.
        var request = MapToSiaeData(songs);
        var addTask = SiaeApiClient.AddCanzoniToSetlist(SiaeJwt, CrmId, long.Parse(setlistId), request);

        var completedTask = await Task.WhenAny(addTask, Task.Delay(GeneralTimeout));

        if (completedTask == addTask)
        {
            // Success requires the server to return one entry per song: sending 10 songs and
            // getting 9 back gives OperationFailed. A timeout gives ConnectionError instead, so
            // callers can tell the two cases apart.
            var isOk = addTask.Result.IsSuccessful
                       && addTask.Result?.Content != null
                       && addTask.Result?.Content.Count == songs.Count;

            return isOk ? AppConstants.OperationSucceeded : AppConstants.OperationFailed;
        }

        RequestFailed?.Invoke(null, EventArgs.Empty);
        return AppConstants.ConnectionError;
    }

    /// <summary>
    /// Turns UI tracks into the add-tracks body, one entry per song in input order. A song with
    /// stored JSON is sent as that track, with duration cleared and blank optional fields set to
    /// null. Any other song, or one whose JSON is null or unreadable, falls back to a track built
    /// from its upper-cased artist, title and composer.
    /// </summary>
    private SetlistBadAgenziaRequest MapToSiaeData(ICollection<Brano> songList)
    {
        var siaeData = new SetlistBadAgenziaRequest();

        var listaCanzoni = new List<SiaeAddTrackRequest>();

        foreach (Brano song in songList)
        {
            if (!string.IsNullOrEmpty(song.SiaeTrackString))
            {
                try
                {
                    var trackInput = JsonSerializer.Deserialize<SiaeAddTrackRequest>(song.SiaeTrackString, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                    // Ensure the track has proper Durata properties set for SIAE
                    if (trackInput != null)
                    {
                        // Duration is always reset, the flag to false and the value to null,
                        // whatever the stored track held.
                        trackInput.DurataMeno30Sec = false;
                        trackInput.Durata = null;

                        // Make sure optional fields are properly set to null rather than empty strings
                        if (string.IsNullOrWhiteSpace(trackInput.Performer))
                        {
                            trackInput.Performer = null;
                        }

                        if (string.IsNullOrWhiteSpace(trackInput.CodiceIsrc))
                        {
                            trackInput.CodiceIsrc = null;
                        }

                        if (string.IsNullOrWhiteSpace(trackInput.CodiceOpera))
                        {
                            trackInput.CodiceOpera = null;
                        }

                        listaCanzoni.Add(trackInput);
                    }
                    else
                    {
                        // JSON text that deserializes to null, such as the literal null, lands
                        // here and uses the same fallback as a song with no JSON.
                        var emptyCanzone = new SiaeAddTrackRequest(song.TrackArtist?.ToUpperInvariant(), song.TrackTitle?.ToUpperInvariant(), song.TrackCompositor?.ToUpperInvariant());

                        listaCanzoni.Add(emptyCanzone);
                    }
                }
                catch
                {
                    // The unreadable JSON is logged before the fallback, so the song is still
                    // sent.
                    LoggingManager.WriteErrorToFile(new Exception(AppConstants.JsonError + song.SiaeTrackString), true);

                    var anotherCanzone = new SiaeAddTrackRequest(song.TrackArtist?.ToUpperInvariant(), song.TrackTitle?.ToUpperInvariant(), song.TrackCompositor?.ToUpperInvariant());

                    listaCanzoni.Add(anotherCanzone);
                }
            }
            else
            {
                var canzone = new SiaeAddTrackRequest(song.TrackArtist?.ToUpperInvariant(), song.TrackTitle?.ToUpperInvariant(), song.TrackCompositor?.ToUpperInvariant());

                listaCanzoni.Add(canzone);
            }
        }

        siaeData.Canzoni = listaCanzoni;
        return siaeData;
    }

    /// <summary>
    /// Looks up songs by text and search type and returns only the first hit from the first page of
    /// 50, with title, artist, author and composer HTML-decoded and normalized. Null means no hit
    /// or a timeout. IsLoading is true while the call runs.
    /// </summary>
    public async Task<CanzoneDb> LoadSongData(string searchText, string searchType)
    {
        IsLoading = true;
        CanzoneDb result = null;

        if (_semaphore != null)
        {
            // The wait is capped at a random 500 to 2500 ms, which staggers concurrent lookups;
            // after the cap the lookup proceeds either way.
            await _semaphore.WaitAsync(System.Random.Shared.Next(500, 2500));
        }

        var currentPage = 1;
        var pageSize = 50;
        var songsTask = SiaeApiClient.GetCanzoni(SiaeJwt, currentPage, pageSize, searchText, searchType);

        // Song lookups use the 20-second ShortTimeout rather than the 60-second GeneralTimeout.
        var completedTask = await Task.WhenAny(songsTask, Task.Delay(ShortTimeout));

        if (completedTask == songsTask)
        {
            result = songsTask.Result?.Content?.Data.FirstOrDefault();

            if (result != null)
            {
                if (!string.IsNullOrWhiteSpace(result.Titolo))
                {
                    result.Titolo = System.Web.HttpUtility.HtmlDecode(result.Titolo)?.NormalizeText();
                }

                if (!string.IsNullOrWhiteSpace(result.Artista))
                {
                    result.Artista = System.Web.HttpUtility.HtmlDecode(result.Artista)?.NormalizeText();
                }

                if (!string.IsNullOrWhiteSpace(result.Autore))
                {
                    result.Autore = System.Web.HttpUtility.HtmlDecode(result.Autore)?.NormalizeText();
                }

                if (!string.IsNullOrWhiteSpace(result.Compositore))
                {
                    result.Compositore = System.Web.HttpUtility.HtmlDecode(result.Compositore)?.NormalizeText();
                }
            }

            // A completed lookup resets the flag, so the next timeout is reported again.
            _timeoutNotified = false;
            _semaphore?.Release();
        }
        else if (!_timeoutNotified)
        {
            // Only the first of consecutive timeouts raises RequestFailed; later ones return null
            // without an event.
            _timeoutNotified = true;
            RequestFailed?.Invoke(null, EventArgs.Empty);

            if (_semaphore != null && _semaphore.CurrentCount < 1)
            {
                _semaphore?.Release(int.MaxValue);
            }
        }

        IsLoading = false;
        return result;
    }

    /// <summary>
    /// Streams programs in the ProgrammiDaCompilare states, 50 per page in descending order. Start
    /// and end become strings in the database date format, and Day holds the start date in the
    /// Italian format. A program whose mapping throws is skipped.
    /// </summary>
    public async IAsyncEnumerable<MusicProgram> GetMusicPrograms()
    {
        var currentPage = 1;
        var pageSize = 50;
        var hasNextPage = false;

        do
        {
            var filterRequest = new SearchRequest
            {
                Page = currentPage,
                Limit = pageSize,
                OrdinamentoDecrescente = true,
                Stato = ProgramStates.ProgrammiDaCompilare
            };

            var setlistsTask = SiaeApiClient.GetListaProgrammi(SiaeJwt, CrmId, filterRequest);

            var completedTask = await Task.WhenAny(setlistsTask, Task.Delay(GeneralTimeout));

            if (completedTask == setlistsTask)
            {
                var response = setlistsTask.Result?.Content;

                if (response?.Data is { } data)
                {
                    foreach (var p in data)
                    {
                        var musicProgram = new MusicProgram();

                        try
                        {
                            musicProgram.Name = p.DenominazioneLocale;
                            musicProgram.Id = p.IdProgrammaMusicale.ToString();
                            musicProgram.Numero = p.NumeroProgramma.ToString();
                            musicProgram.DataOraFine = p.DataOraFine?.ToString(AppConstants.DatabaseDateFormat);
                            musicProgram.DataOraInizio = p.DataOraInizio?.ToString(AppConstants.DatabaseDateFormat);
                            musicProgram.Day = p.DataOraInizio?.ToString(AppConstants.ItalianDateFormat);
                            musicProgram.Kind = p.TipoProgramma;
                            musicProgram.State = p.Stato;
                        }
                        catch
                        {
                            continue;
                        }

                        yield return musicProgram;
                    }
                }

                currentPage++;
                hasNextPage = response?.Pagination.HasNextPage ?? false;
            }
            else
            {
                // On a timeout, hasNextPage keeps its last value: a failed first page ends the
                // stream, and a failed later page is requested again.
                RequestFailed?.Invoke(null, EventArgs.Empty);
            }
        } while (hasNextPage);
    }

    /// <summary>
    /// Creates a setlist, then adds the tracks to it; neither call is raced against a timeout.
    /// Returns (false, 0) if either call fails, even though a setlist created in the first step
    /// stays. Otherwise it returns the id, with true only when the server returned one entry per
    /// track.
    /// </summary>
    public async Task<(bool, long)> SaveCanzoniBrani(string commessaNome, List<Brano> trackArtistTrackTitleCollection)
    {
        var response = await SiaeApiClient.CreateSetlist(SiaeJwt, CrmId, new CreateSetlistRequest { NomeSetlist = commessaNome });

        var id = response?.Content?.Id ?? 0;

        // A missing body makes Id fall back to 0, which the id < 1 check rejects.
        if (response == null || !response.IsSuccessful || id < 1)
        {
            return (false, 0);
        }

        var siaeData = MapToSiaeData(trackArtistTrackTitleCollection);
        var result = await SiaeApiClient.AddCanzoniToSetlist(SiaeJwt, CrmId, id, siaeData);
        var content = result?.Content;

        if (result == null || !result.IsSuccessful || content == null)
        {
            return (false, 0);
        }

        return (content.Count == siaeData.Canzoni.Count, id);
    }

    /// <summary>
    /// Pages through programs in the given states until one has IdProgrammaMusicale equal to
    /// programId, or returns null after the last page. programId must parse as a long, and
    /// long.Parse runs for each entry compared.
    /// </summary>
    private async Task<ProgrammaMusicale> FindProgramById(string programId, string[] states)
    {
        var currentPage = 1;
        var pageSize = 50;
        var hasNextPage = false;
        ProgrammaMusicale program = null;

        do
        {
            var filterRequest = new SearchRequest
            {
                Page = currentPage,
                Limit = pageSize,
                OrdinamentoDecrescente = true,
                Stato = states
            };

            var programsTask = SiaeApiClient.GetListaProgrammi(SiaeJwt, CrmId, filterRequest);

            var completedTask = await Task.WhenAny(programsTask, Task.Delay(GeneralTimeout));

            if (completedTask == programsTask)
            {
                var response = programsTask.Result?.Content;
                program = response?.Data?.FirstOrDefault(p => p.IdProgrammaMusicale.Equals(long.Parse(programId)));

                if (program != null)
                {
                    return program;
                }

                currentPage++;
                hasNextPage = response?.Pagination.HasNextPage ?? false;
            }
            else
            {
                RequestFailed?.Invoke(null, EventArgs.Empty);
            }
        } while (hasNextPage);

        return program;
    }

    public async Task<EventInfo> GetEventInfo(string programId)
    {
        // Only programs still to be compiled or partly compiled are searched.
        var program = await FindProgramById(programId, new[] { AppConstants.ProgrammaDaCompilare, AppConstants.ProgrammaParzialmenteCompilato });

        if (program == null)
        {
            return null;
        }

        // Not raced against a timeout. The DJ birth date and sex come from here, and ClubCity is
        // always empty.
        var details = await SiaeApiClient.GetDettagliUtente(SiaeJwt);
        var anagrafica = details?.Content?.Customer?.Anagrafica;

        return new EventInfo
        {
            ClubName = program.DenominazioneLocale,
            ClubCity = string.Empty,
            EventDate = program.DataOraInizio,
            DjBirthDay = anagrafica?.DataNascita ?? string.Empty,
            DjSex = anagrafica?.Sesso ?? string.Empty
        };
    }

    /// <summary>
    /// Assigns the program eventoId to the setlist danceClassId; both must parse as long. Returns
    /// true only when the call succeeds, at least one program was updated, and some result lists
    /// eventoId.
    /// </summary>
    public async Task<bool> AssignActPerformance(string danceClassId, string eventoId)
    {
        var danzeRequest = new AssegnaPmRequest
        {
            ProgramIds = new long[] { long.Parse(eventoId) },
        };

        var actResponse = await SiaeApiClient.AssegnaPm(SiaeJwt, CrmId, long.Parse(danceClassId), danzeRequest);
        var content = actResponse.Content;

        return actResponse.IsSuccessful && content != null && content.UpdatedPrograms > 0 && content.Results.Any(x => x.ProgramIds.Any(id => id == long.Parse(eventoId)));
    }

    private string BuildAuthorizationHeader(string username, string password)
    {
        // Credentials are encoded as UTF-8, so accented characters reach the portal as typed.
        var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + AppConstants.CredentialSeparator + password));
        // Result is BasicAuthPrefix followed by the Base64 of username, CredentialSeparator and
        // password.
        return AppConstants.BasicAuthPrefix + credentials;
    }

    public void Dispose()
    {
        // Only the semaphore is disposed here.
        _semaphore?.Dispose();
    }
}
