// Stand-in for the SIAE portal (the "miobordero" front office) that AppConnector talks to: plain
// sign-in over the accounts in data/siae.json (Basic credentials, a JWT with an expiry and the
// CRM id), the user's details, setlists (list, details, create, rename, delete, songs added), the
// songs catalogue search, the music programmes to fill in, and assigning a setlist to programmes.
// What it is sent is kept in memory (Setlists, Programmes).
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.IdentityModel.Tokens;

namespace RenrozoServer;

public record PortalAccount(string Email, string Password, string Nome, string Cognome, string IdCrm);

public class PortalSetlist
{
    public long Id { get; set; }
    public string IdCrm { get; set; } = string.Empty;
    public string NomeSetlist { get; set; } = string.Empty;
    public string Stato { get; set; } = SiaePortal.OpenSetlist;
    public string? TipologiaSetlist { get; set; }
    public List<JsonNode> Canzoni { get; } = new();
}

public class PortalProgramme
{
    public long IdProgrammaMusicale { get; set; }
    public string IdCrm { get; set; } = string.Empty;
    public long NumeroProgramma { get; set; }
    public string Stato { get; set; } = string.Empty;
    public string TipoProgramma { get; set; } = string.Empty;
    public DateTime? DataOraInizio { get; set; }
    public DateTime? DataOraFine { get; set; }
    public string DenominazioneLocale { get; set; } = string.Empty;
    public long? IdSetlist { get; set; }
}

public static class SiaePortal
{
    public const string Route = "/miobordero-frontoffice/";
    public const string OpenSetlist = "DA_COMPILARE";
    public const string AssignedSetlist = "ASSEGNATA";
    public const string FilledProgramme = "Compilato";

    public static System.Collections.Concurrent.ConcurrentDictionary<long, PortalSetlist> Setlists { get; } = new();
    public static List<PortalProgramme> Programmes { get; } = new();
    private static long nextSetlist = 1000;

    public static void Map(WebApplication app, string dataFolder)
    {
        var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "siae.json")))!;
        var accounts = data["accounts"].Deserialize<List<PortalAccount>>(json)!;
        var songs = data["songs"]!.AsArray().Select(s => s!).ToList();
        lock (Programmes)
        {
            Programmes.Clear();
            Programmes.AddRange(data["programmes"].Deserialize<List<PortalProgramme>>(json)!);
        }
        var key = new SymmetricSecurityKey(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
        var tokens = new System.Collections.Concurrent.ConcurrentDictionary<string, PortalAccount>();

        PortalAccount? Bearer(HttpRequest request) =>
            request.Headers.Authorization.ToString() is { } header && header.StartsWith("Bearer ") && tokens.TryGetValue(header[7..], out var account) ? account : null;
        // The setlist and programme calls name the user's CRM id; it must be the signed-in one's.
        PortalAccount? Crm(HttpRequest request) => Bearer(request) is { } account && request.Headers["x-id-crm"] == account.IdCrm ? account : null;
        IResult Page<T>(IEnumerable<T> all, int page, int limit)
        {
            var list = all.ToList();
            limit = Math.Max(limit, 1);
            var pages = (list.Count + limit - 1) / limit;
            return Results.Json(new { data = list.Skip((page - 1) * limit).Take(limit), pagination = new { currentPage = page, limit, total = list.Count, totalPages = pages, hasNextPage = page < pages } }, json);
        }
        object Summary(PortalSetlist s) => new { s.Id, s.NomeSetlist, s.Stato, s.TipologiaSetlist, numeroCanzoniAssociate = s.Canzoni.Count };
        object Details(PortalSetlist s) => new { s.Id, s.NomeSetlist, s.Stato, s.TipologiaSetlist, canzoni = s.Canzoni };
        async Task<JsonNode?> Body(HttpRequest request) => JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync() is { Length: > 0 } text ? text : "{}");
        PortalSetlist? Owned(long id, PortalAccount account) => Setlists.TryGetValue(id, out var s) && s.IdCrm == account.IdCrm ? s : null;

        app.MapPost(Route + "portali-siae/login", (HttpRequest request) =>
        {
            var header = request.Headers.Authorization.ToString();
            var credentials = header.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(header[6..])).Split(':', 2) : [];
            if (credentials.Length < 2 || accounts.FirstOrDefault(a => string.Equals(a.Email, credentials[0], StringComparison.OrdinalIgnoreCase) && a.Password == credentials[1]) is not { } account)
                return Results.Unauthorized();
            var jwt = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
                claims: [new Claim(JwtRegisteredClaimNames.Email, account.Email), new Claim("idCrm", account.IdCrm)],
                expires: DateTime.UtcNow.AddHours(1), signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256)));
            tokens[jwt] = account;
            return Results.Json(new { username = account.Email, email = account.Email, jwt }, json);
        });

        app.MapGet(Route + "portali-siae/dettagli", (HttpRequest request) => Bearer(request) is { } account
            ? Results.Json(new { customer = new { IDCRM = account.IdCrm, userName = account.Email, customerEmail = account.Email, anagrafica = new { IDCRM = account.IdCrm, nome = account.Nome, cognomeDenominazione = account.Cognome } } }, json)
            : Results.Unauthorized());

        app.MapGet(Route + "setlist", (HttpRequest request, int page, int limit, bool ordinamentoAlfabetico) =>
        {
            if (Crm(request) is not { } account)
                return Results.Unauthorized();
            var mine = Setlists.Values.Where(s => s.IdCrm == account.IdCrm);
            return Page((ordinamentoAlfabetico ? mine.OrderBy(s => s.NomeSetlist) : mine.OrderBy(s => s.Id)).Select(Summary), page, limit);
        });

        app.MapGet(Route + "setlist/{id:long}", (HttpRequest request, long id) =>
            Crm(request) is { } account && Owned(id, account) is { } setlist ? Results.Json(Details(setlist), json) : Results.NotFound());

        app.MapPost(Route + "setlist", async (HttpRequest request) =>
        {
            if (Crm(request) is not { } account)
                return Results.Unauthorized();
            var body = await Body(request);
            var name = body?["nomeSetlist"]?.GetValue<string>();
            if (string.IsNullOrWhiteSpace(name))
                return Results.BadRequest();
            if (Setlists.Values.Any(s => s.IdCrm == account.IdCrm && s.NomeSetlist == name))
                return Results.Conflict();
            var setlist = new PortalSetlist { Id = Interlocked.Increment(ref nextSetlist), IdCrm = account.IdCrm, NomeSetlist = name, TipologiaSetlist = body?["tipologiaSetlist"]?.GetValue<string>() };
            Setlists[setlist.Id] = setlist;
            return Results.Json(Details(setlist), json);
        });

        app.MapPost(Route + "setlist/{id:long}/canzoni", async (HttpRequest request, long id) =>
        {
            if (Crm(request) is not { } account || Owned(id, account) is not { } setlist)
                return Results.NotFound();
            var added = (await Body(request))?["canzoni"]?.AsArray().Select(s => s!.DeepClone()).ToList() ?? [];
            lock (setlist)
                setlist.Canzoni.AddRange(added);
            return Results.Json(added, json);
        });

        // Renaming and deleting share the route: a body with a name renames, any other deletes.
        app.MapMethods(Route + "setlist/{id:long}", ["PATCH"], async (HttpRequest request, long id) =>
        {
            if (Crm(request) is not { } account || Owned(id, account) is not { } setlist)
                return Results.NotFound();
            if ((await Body(request))?["nomeSetlist"]?.GetValue<string>() is { Length: > 0 } name)
                setlist.NomeSetlist = name;
            else
                Setlists.TryRemove(id, out _);
            return Results.Json(Details(setlist), json);
        });

        app.MapGet(Route + "canzoni", (HttpRequest request, int page, int limit, string? titolo, string? nominativo) =>
            Bearer(request) is null ? Results.Unauthorized() : Page(songs.Where(s =>
                (string.IsNullOrEmpty(titolo) || (s["titolo"]?.GetValue<string>() ?? string.Empty).Contains(titolo, StringComparison.OrdinalIgnoreCase)) &&
                (string.IsNullOrEmpty(nominativo) || $"{s["artista"]} {s["autore"]} {s["compositore"]}".Contains(nominativo, StringComparison.OrdinalIgnoreCase))), page, limit));

        app.MapPost(Route + "programmi", async (HttpRequest request) =>
        {
            if (Crm(request) is not { } account)
                return Results.Unauthorized();
            var filter = await Body(request);
            var states = filter?["stato"]?.AsArray().Select(s => s!.GetValue<string>()).ToList();
            List<PortalProgramme> mine;
            lock (Programmes)
                mine = Programmes.Where(p => p.IdCrm == account.IdCrm && (states == null || states.Contains(p.Stato))).ToList();
            var ordered = filter?["ordinamentoDecrescente"]?.GetValue<bool>() == true ? mine.OrderByDescending(p => p.DataOraInizio) : mine.OrderBy(p => p.DataOraInizio);
            return Page(ordered, filter?["page"]?.GetValue<int>() ?? 1, filter?["limit"]?.GetValue<int>() ?? 50);
        });

        app.MapPost(Route + "setlist/{id:long}/assegna-pm", async (HttpRequest request, long id) =>
        {
            if (Crm(request) is not { } account || Owned(id, account) is not { } setlist)
                return Results.NotFound();
            var ids = (await Body(request))?["programIds"]?.AsArray().Select(p => p!.GetValue<long>()).ToList() ?? [];
            List<long> updated;
            lock (Programmes)
            {
                var targets = Programmes.Where(p => ids.Contains(p.IdProgrammaMusicale) && p.IdCrm == account.IdCrm && p.Stato != FilledProgramme).ToList();
                targets.ForEach(p => { p.IdSetlist = setlist.Id; p.Stato = FilledProgramme; });
                updated = targets.Select(p => p.IdProgrammaMusicale).ToList();
            }
            if (updated.Count > 0)
                setlist.Stato = AssignedSetlist;
            return Results.Json(new { message = string.Empty, updatedPrograms = updated.Count, createdUtilizzazioni = updated.Count * setlist.Canzoni.Count,
                results = new[] { new { status = updated.Count > 0 ? "OK" : "KO", programIds = updated } } }, json);
        });
    }
}
