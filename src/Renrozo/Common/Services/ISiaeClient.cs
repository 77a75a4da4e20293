/*
 * Declares Refit routes for updating, publishing, moving and deleting programs and tracks, and for
 * several lookups; AppConnector builds the implementation with RestService.For. A jwt parameter
 * marked Authorize is sent as a Bearer Authorization header. AliasAs binds C# parameters to the
 * snake-case route placeholders. Refit sends a parameter that matches no placeholder and is not
 * the body, such as Publish's idProgramma, as a query-string value.
 */
using Renrozo.Common.Models;
using Renrozo.Common.Models.Siae;
using Refit;
using Canzone = Renrozo.Models.SiaeTrack;
using SiaeAddTrackRequest = Renrozo.Models.SiaeTrack;
using SetlistDetails = Renrozo.SetlistDettaglio;

namespace Renrozo.Common.Services;

/// <summary>
/// Programmi musicali.
/// </summary>
public partial interface ISiaeClient
{
    #region Programmi musicali



    ///  <summary>
    ///  IMPORTANTE! la chiamata funziona usando il crmId dove viene chiamato il metodo /api/login per il login utente.
    /// </summary>
    [Put("/api/bad/setlist/updateCanzoneSetlist/{idProgramma}/{crmId}/{localId}")]
    Task<IApiResponse<Canzone>> UpdateCanzone(
        [Authorize(scheme: "Bearer")] string jwt, string crmId, long idProgramma, long localId, [Body] SiaeAddTrackRequest request);




    #endregion // Programmi musicali

    #region Set Sea Team

    /// <summary>
    /// Pubblica il programma su Sea-Team.
    /// </summary>
    [Post("/api/bad/lst/programmi/setSeaTeam/{crmId}")]
    Task<IApiResponse<EventoPublish>> Publish(
        [Authorize(scheme: "Bearer")] string jwt, string crmId, long idProgramma, [Body] PublishRequest request = null);

    #endregion // Set Sea Team


    #region Assegna pm


    /// <summary>
    /// Property names are fixed by JsonPropertyName, so the client's camelCase naming policy does
    /// not rename them when this record is written; reading is case-insensitive anyway.
    /// </summary>
    public record SpostaResponse(
        [property: System.Text.Json.Serialization.JsonPropertyName("SpostaResults")] IList<SpostaResult> SpostaResults,
        [property: System.Text.Json.Serialization.JsonPropertyName("TotalMoved")] long TotalMoved,
        [property: System.Text.Json.Serialization.JsonPropertyName("TotalErrors")] long TotalErrors
    );

    /// <summary>
    /// Sposta programmi musicali.
    /// </summary>
    [Post("/api/bad/programmi/sposta_programmi/{crm_id}/{idClasse}")]
    Task<IApiResponse<IList<SpostaResult>>> SpostaProgrammi(
        [Authorize(scheme: "Bearer")] string jwt, [AliasAs("crm_id")] string crmId, [AliasAs("idClasse")] long idClasse,
        [Body] SpostaRequest request);

    #endregion Assegna pm

    #region Cancella programma

    /// <summary>
    /// Cancella un programma musicale.
    /// </summary>
    [Delete("/api/bad/programmi/cancellaProgramma/{crm_id}/{id_programma_musicale}")]
    Task<IApiResponse<SetlistDetails>> DeleteSetlist(
        [Authorize(scheme: "Bearer")] string jwt, [AliasAs("crm_id")] string crmId, [AliasAs("id_programma_musicale")] long idSetlist,
        [Body] object body);

    /// <summary>
    /// Cancella una canzone di un programma musicale.
    /// </summary>
    [Delete("/api/bad/programmi/cancellaCanzone/{crm_id}/{id_programma}/{id_local}")]
    Task<IApiResponse<object>> DeleteTrackFromSetlist(
        [Authorize(scheme: "Bearer")] string jwt, [AliasAs("crm_id")] string crmId,
        [AliasAs("id_programma")] long idSetlist, [AliasAs("id_local")] long idLocal);

    #endregion Cancella programma


    #region getEventCustomers 

    /// <summary>
    /// Lists event customers for one crm_id; the request has no body or query values.
    /// </summary>
    [Get("/api/bad/programmi/getEventCustomers/{crm_id}")]
    Task<IApiResponse<EventCustomersResponseApiModel>> GetEventCustomers(
        [Authorize(scheme: "Bearer")] string jwt, [AliasAs("crm_id")] string crmId);

    #endregion getEventCustomers


    #region Dettagli Soci Per Anno

    /// <summary>
    /// anno goes into the path as an integer segment after crm_id.
    /// </summary>
    [Get("/api/bad/programmi/getDettagliSociPerAnno/{crm_id}/{anno}")]
    Task<IApiResponse<DatiProgrammiMusicaliResponseApiModel>>
        GetDettagliSociPerAnno(
            [Authorize(scheme: "Bearer")] string jwt, [AliasAs("crm_id")] string crmId, [AliasAs("anno")] int anno);

    #endregion Dettagli Soci Per Anno

    #region Dettagli Etichetta

    /// <summary>
    /// etichettaId is a string path segment, so it is sent as given, without numeric parsing.
    /// </summary>
    [Get("/api/bad/programmi/getDettagliEtichette/{crm_id}/{etichetta_id}")]
    Task<IApiResponse<EtichettaResponseApiModel>>
        GetDettagliEtichette(
            [Authorize(scheme: "Bearer")] string jwt, [AliasAs("crm_id")] string crmId,
            [AliasAs("etichetta_id")] string etichettaId);
    #endregion

    #region Duplicate

    /// <summary>
    /// A fixed route with no parameters. Without Authorize no bearer token is attached, and the
    /// non-generic IApiResponse exposes the status but no typed body.
    /// </summary>
    [Post("/lst/bad/programmi/saveBts/59750")]
    Task<IApiResponse> Duplicate(); 
    #endregion
}
