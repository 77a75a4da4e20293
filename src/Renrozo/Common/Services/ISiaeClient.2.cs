/*
 * Declares the HTTP calls to the SIAE "miobordero" front-office API as a Refit interface, so Refit
 * generates the client that builds each request from the attributes. The using aliases map each
 * call's request and response names onto the app's model types, and several names share one type.
 * Login sends a raw Authorization header. Every other call passes a token through
 * Authorize("Bearer"), which Refit sends as "Bearer <token>". Most setlist and program calls also
 * send the x-id-crm header.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using Refit;
using LoginData = Renrozo.LoginResponse;
using DetailsData = Renrozo.Models.HerpProfile;
using SetlistsData = Renrozo.SetlistPagedResponse;
using Setlist = Renrozo.SetlistDettaglio;
using CreateSetlistResponse = Renrozo.SetlistDettaglio;
using CreateSetlistRequest = Renrozo.CreaSetlistRequest;
using SongsData = Renrozo.PagedEntriesResponse;
using AddSongsResponse = Renrozo.Models.SiaeTrack;
using AddSongsRequest = Renrozo.SetlistCanzoniRequest;
using PerformancesData = Renrozo.PagedItemsResponse;
using GetPerformancesRequest = Renrozo.SetlistQuery;
using DeleteSetlistRequest = Renrozo.Common.Models.Siae.EmptyRequest;
using RenameSetlistRequest = Renrozo.RinominaSetlistRequest;
using AssegnaPmResponse = Renrozo.Models.UploadResult;
using AssegnaPmRequest = Renrozo.ProgramIdsRequest;

namespace Renrozo.Common.Services;

public partial interface ISiaeClient
{

    /// <summary>
    /// The header value is sent exactly as given, so the caller must supply the whole "Basic ..."
    /// string, scheme included.
    /// </summary>
    [Post("/miobordero-frontoffice/portali-siae/login")]
    Task<IApiResponse<LoginData>> Login([Header("Authorization")] string basicAuthorization);

    [Get("/miobordero-frontoffice/portali-siae/dettagli")]
    Task<IApiResponse<DetailsData>> GetDettagliUtente([Authorize("Bearer")] string bearerAuthorization);

    /// <summary>
    /// page, limit and ordinamentoAlfabetico match no route placeholder and carry no attribute, so
    /// Refit sends them as query parameters, for example
    /// ?page=1&amp;limit=20&amp;ordinamentoAlfabetico=true.
    /// </summary>
    [Get("/miobordero-frontoffice/setlist")]
    Task<IApiResponse<SetlistsData>> GetSetlists([Authorize("Bearer")] string bearerAuthorization,
        [Header("x-id-crm")] string idCrm, int page, int limit, bool ordinamentoAlfabetico);

    /// <summary>
    /// Refit fills {setlistId} from the parameter with the same name, so renaming the parameter
    /// breaks the route.
    /// </summary>
    [Get("/miobordero-frontoffice/setlist/{setlistId}")]
    Task<IApiResponse<Setlist>> GetSetlistDetails([Authorize("Bearer")] string bearerAuthorization,
        [Header("x-id-crm")] string idCrm, long setlistId);

    [Post("/miobordero-frontoffice/setlist/")]
    Task<IApiResponse<CreateSetlistResponse>> CreateSetlist(
        [Authorize("Bearer")] string bearerAuthorization,
        [Header("x-id-crm")] string idCrm,
        [Body(BodySerializationMethod.Serialized)]
        CreateSetlistRequest request);

    /// <summary>
    /// Unlike the setlist calls, this search sends no x-id-crm header, and titolo and nominativo go
    /// into the query string.
    /// </summary>
    [Get("/miobordero-frontoffice/canzoni")]
    Task<IApiResponse<SongsData>> GetCanzoni([Authorize("Bearer")] string bearerAuthorization, int page, int limit,
        string titolo, string nominativo);

    /// <summary>
    /// The response is a list, one track result per element, not a single object.
    /// </summary>
    [Post("/miobordero-frontoffice/setlist/{setlistId}/canzoni/")]
    Task<IApiResponse<List<AddSongsResponse>>> AddCanzoniToSetlist(
        [Authorize("Bearer")] string bearerAuthorization,
        [Header("x-id-crm")] string idCrm,
        long setlistId,
        [Body(BodySerializationMethod.Serialized)]
        AddSongsRequest request);

    /// <summary>
    /// A read done as a POST: the query object travels serialized in the body rather than the query
    /// string.
    /// </summary>
    [Post("/miobordero-frontoffice/programmi")]
    Task<IApiResponse<PerformancesData>> GetListaProgrammi([Authorize("Bearer")] string bearerAuthorization,
        [Header("x-id-crm")] string idCrm, [Body(BodySerializationMethod.Serialized)]
        GetPerformancesRequest request);

    /// <summary>
    /// DeleteSetlist and RenameSetlist hit the same PATCH route, so only the serialized body tells
    /// the server which change to apply.
    /// </summary>
    [Patch("/miobordero-frontoffice/setlist/{setlistId}")]
    Task<IApiResponse<Setlist>> DeleteSetlist([Authorize("Bearer")] string bearerAuthorization,
        [Header("x-id-crm")] string idCrm,
        long setlistId,
        [Body(BodySerializationMethod.Serialized)]
        DeleteSetlistRequest? request);

    [Patch("/miobordero-frontoffice/setlist/{setlistId}")]
    Task<IApiResponse<Setlist>> RenameSetlist([Authorize("Bearer")] string bearerAuthorization,
        [Header("x-id-crm")] string idCrm,
        long setlistId,
        [Body(BodySerializationMethod.Serialized)]
        RenameSetlistRequest request);

    /// <summary>
    /// setlistId fills the route, and the program ids travel in the serialized body.
    /// </summary>
    [Post("/miobordero-frontoffice/setlist/{setlistId}/assegna-pm")]
    Task<IApiResponse<AssegnaPmResponse>> AssegnaPm([Authorize("Bearer")] string bearerAuthorization,
        [Header("x-id-crm")] string idCrm,
        long setlistId,
        [Body(BodySerializationMethod.Serialized)]
        AssegnaPmRequest request);
}
