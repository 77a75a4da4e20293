// Stand-in for the program's own backend: sign-in over the accounts in data/accounts.json (a JWT
// with an expiry and a session cookie), refresh, the profile (with the account's plan: none unless a
// test sets one in Plans, with its end and counts in PlanDetails), the plans on offer
// (data/plans.json), and the version check from
// data/version.json (RENROZO_STUB_VERSION announces another version), and the log uploads of a
// signed-in session, kept in ReceivedLogs and printed; recognition of the audio a signed-in session
// sends, against the catalogue (Catalogue.cs), kept by device and time for an account with a
// recording device, whose history the "report" route gives for a period; the composer search in its tags, and the corrections
// reported, kept in ReceivedCorrections and printed. The SIAE portal's stand-in (SiaePortal.cs) is
// served by the same app; by default this backend listens on 5080 and the portal on 5081. Answers are envelopes { status, message, response } as the client reads them.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace RenrozoServer;

public record Account(string Email, string Password, string Name, string Surname, bool Verified, DateTime? BannedUntil, bool BannedPermanently, string? Device);

public record Heard(string Device, DateTime Time, string TrackTitle, string TrackArtist, string TrackCompositor);

public static class Backend
{
    public const string IdentityRoute = "/api/v1/renrozoidentity/";
    public const string ApiRoute = "/api/v1/renrozo/";
    public const string SessionCookie = "renrozo_session";

    /// <summary>
    /// The log packages the program sent, oldest first.
    /// </summary>
    public static System.Collections.Concurrent.ConcurrentQueue<string> ReceivedLogs { get; } = new();

    /// <summary>
    /// The corrections of wrongly recognised songs the program reported, as JSON, oldest first.
    /// </summary>
    public static System.Collections.Concurrent.ConcurrentQueue<string> ReceivedCorrections { get; } = new();

    /// <summary>
    /// What was recognised for an account with a recording device, by device and time: the
    /// device's history.
    /// </summary>
    public static System.Collections.Concurrent.ConcurrentQueue<Heard> History { get; } = new();

    /// <summary>
    /// The plan of each account (the program's SubscriptionType numbers). Nobody pays here: an
    /// account has no plan unless a test sets one.
    /// </summary>
    public static System.Collections.Concurrent.ConcurrentDictionary<string, int> Plans { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The end and the recognition counts (initial, remaining) of an account's plan, which a test
    /// sets with the plan.
    /// </summary>
    public static System.Collections.Concurrent.ConcurrentDictionary<string, (DateTime End, int Initial, int Remaining)> PlanDetails { get; } = new(StringComparer.OrdinalIgnoreCase);

    public static async Task Main(string[] args)
    {
        var app = Create(args.Length > 0 ? args : ["--urls", "http://127.0.0.1:5080;http://127.0.0.1:5081"]);
        await app.RunAsync();
    }

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
        var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        var accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(Path.Combine(dataFolder, "accounts.json")), json)!;
        var sessions = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
        var key = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
        int TokenSeconds() => int.TryParse(Environment.GetEnvironmentVariable("RENROZO_STUB_TOKEN_SECONDS"), out var seconds) ? seconds : 3600;

        string Token(string email) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            claims: [new Claim(JwtRegisteredClaimNames.Email, email), new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString())],
            expires: DateTime.UtcNow.AddSeconds(TokenSeconds()),
            signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256)));
        IResult Ok(object response) => Results.Json(new { status = "OK", message = string.Empty, response }, json);
        IResult Error(string message) => Results.Json(new { status = "BadRequest", message }, json);
        Account? SessionAccount(HttpRequest request) =>
            request.Cookies.TryGetValue(SessionCookie, out var id) && sessions.TryGetValue(id, out var email)
                ? accounts.FirstOrDefault(a => a.Email == email) : null;

        app.MapPost(IdentityRoute + "login", async (HttpContext context) =>
        {
            var form = await Fields(context.Request);
            var account = accounts.FirstOrDefault(a => string.Equals(a.Email, form.GetValueOrDefault("email"), StringComparison.OrdinalIgnoreCase));
            if (account == null || account.Password != form.GetValueOrDefault("password"))
                return Error("Credenziali non valide");
            if (!account.Verified)
                return Error("Account non verificato");
            if (account.BannedPermanently)
                return Error("L'utente risulta bannato permanentemente");
            if (account.BannedUntil > DateTime.Now)
                return Error("L'utente risulta bannato fino al " + account.BannedUntil.Value.ToString("yyyy-MM-ddTHH:mm:ss"));
            var session = Guid.NewGuid().ToString("N");
            sessions[session] = account.Email;
            context.Response.Cookies.Append(SessionCookie, session, new CookieOptions { HttpOnly = true, Expires = DateTimeOffset.UtcNow.AddDays(30) });
            return Ok(Token(account.Email));
        });

        app.MapPost(IdentityRoute + "refresh", (HttpRequest request) =>
            SessionAccount(request) is { } account ? Ok(Token(account.Email)) : Results.Unauthorized());

        app.MapGet(ApiRoute + "profile", (HttpRequest request) =>
            SessionAccount(request) is { } account
                ? Ok(new { id = "u" + (accounts.IndexOf(account) + 1), email = account.Email, name = account.Name, surname = account.Surname, verified = account.Verified,
                    subscriptionType = Plans.GetValueOrDefault(account.Email),
                    endSubscription = PlanDetails.TryGetValue(account.Email, out var plan) ? plan.End : (DateTime?)null,
                    totalInitialRecognitionCount = PlanDetails.ContainsKey(account.Email) ? plan.Initial : (int?)null,
                    totalRemainingRecognitionCount = PlanDetails.ContainsKey(account.Email) ? plan.Remaining : (int?)null,
                    devices = account.Device is { } device ? new[] { new { deviceId = device, deviceType = 0 } } : [] })
                : Results.Unauthorized());

        // The plans on offer, from data/plans.json (prices without VAT, features as a JSON array).
        app.MapGet(ApiRoute + "plans", (HttpRequest request) => SessionAccount(request) is null ? Results.Unauthorized()
            : Ok(new { plans = JsonSerializer.Deserialize<JsonElement>(File.ReadAllText(Path.Combine(dataFolder, "plans.json"))) }));

        app.MapGet(ApiRoute + "info", () =>
        {
            var info = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Path.Combine(dataFolder, "version.json")))!;
            if (Environment.GetEnvironmentVariable("RENROZO_STUB_VERSION") is { Length: > 0 } announced)
                info["version"] = JsonSerializer.SerializeToElement(announced);
            return Ok(info);
        });

        app.MapPost(ApiRoute + "log", async (HttpRequest request) =>
        {
            if (SessionAccount(request) is not { } account)
                return Results.Unauthorized();
            var log = (await Fields(request)).GetValueOrDefault("log") ?? string.Empty;
            ReceivedLogs.Enqueue(log);
            Console.WriteLine("log from " + account.Email + ":\n" + log);
            return Ok(true);
        });

        var catalogue = new Catalogue(Environment.GetEnvironmentVariable("RENROZO_STUB_CATALOGUE") is { Length: > 0 } folder
            ? folder : Path.Combine(dataFolder, "catalogue"));
        app.MapPost(ApiRoute + "recognize", async (HttpRequest request) =>
        {
            if (SessionAccount(request) is not { } account)
                return Results.Unauthorized();
            var body = JsonSerializer.Deserialize<JsonElement>(await new StreamReader(request.Body).ReadToEndAsync());
            var sample = body.GetProperty("AudioSample");
            var audio = sample.TryGetProperty("Audio", out var data) && data.ValueKind == JsonValueKind.String ? data.GetBytesFromBase64() : [];
            if (catalogue.Recognize(audio) is not { } track)
                return Ok(Array.Empty<object>());
            if (account.Device is { } device)
                History.Enqueue(new Heard(device, DateTime.Now, track.TrackTitle, track.TrackArtist, track.TrackCompositor));
            return Ok(new[] { new { track.TrackTitle, track.TrackArtist, track.TrackCompositor } });
        });

        app.MapPost(ApiRoute + "search", async (HttpRequest request) =>
        {
            if (SessionAccount(request) is null)
                return Results.Unauthorized();
            var query = await Fields(request);
            return Ok(catalogue.Composer(query.GetValueOrDefault("TrackTitle"), query.GetValueOrDefault("TrackArtist")));
        });

        app.MapPost(ApiRoute + "report", async (HttpRequest request) =>
        {
            if (SessionAccount(request) is not { } account)
                return Results.Unauthorized();
            var period = JsonSerializer.Deserialize<JsonElement>(await new StreamReader(request.Body).ReadToEndAsync());
            var device = period.GetProperty("deviceId").GetString();
            DateTime start = period.GetProperty("startDate").GetDateTime(), end = period.GetProperty("endDate").GetDateTime();
            return Ok(History.Where(h => h.Device == device && device == account.Device && h.Time >= start && h.Time <= end)
                .Select(h => new { h.TrackTitle, h.TrackArtist, h.TrackCompositor }).ToList());
        });

        app.MapPost(ApiRoute + "correction", async (HttpRequest request) =>
        {
            if (SessionAccount(request) is null)
                return Results.Unauthorized();
            var correction = await new StreamReader(request.Body).ReadToEndAsync();
            ReceivedCorrections.Enqueue(correction);
            Console.WriteLine("correction: " + correction);
            return Ok(new { result = true });
        });

        SiaePortal.Map(app, dataFolder);
        return app;
    }

    /// <summary>
    /// The fields of a posted form, or of a JSON object whatever content type it comes with.
    /// </summary>
    public static async Task<Dictionary<string, string?>> Fields(HttpRequest request)
    {
        if (request.HasFormContentType)
            return (await request.ReadFormAsync()).ToDictionary(f => f.Key, f => (string?)f.Value.ToString());
        var body = await new StreamReader(request.Body).ReadToEndAsync();
        return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(body)!
            .ToDictionary(f => f.Key, f => f.Value.ValueKind == JsonValueKind.String ? f.Value.GetString() : f.Value.GetRawText());
    }
}
