using Renrozo.Common.Models;
using Renrozo.Common.Models.Siae;
using Refit;

namespace Renrozo.Common.Services;

/// <summary>
/// Programmi musicali.
/// </summary>
public partial interface ISiaeClient
{
    #region Programmi musicali

    /// <summary>
    /// IMPORTANTE! la chiamata funziona usando il crmId dove viene chiamato il metodo /api/login per il login utente.
    /// </summary>
    [Post("/api/bad/lst/programmi/getListaProgrammi/{crmId}")]
    Task<IApiResponse<ProgrammiMusicaliResponseApiModel>> GetListaProgrammi(
        [Authorize(scheme: "Bearer")] string jwt, string crmId, [Body] SearchRequest searchRequest);

    ///  <summary>
    ///  IMPORTANTE! la chiamata funziona usando il crmId dove viene chiamato il metodo /api/login per il login utente.
    /// </summary>
    [Get("/api/bad/setlist/getDettagliSetlist/{idProgramma}/{crmId}")]
    Task<IApiResponse<SetlistDetails>> GetSetlistDetails(
        [Authorize(scheme: "Bearer")] string jwt, string crmId, long idProgramma);

    ///  <summary>
    ///  IMPORTANTE! la chiamata funziona usando il crmId dove viene chiamato il metodo /api/login per il login utente.
    /// </summary>
    [Put("/api/bad/setlist/updateCanzoneSetlist/{idProgramma}/{crmId}/{localId}")]
    Task<IApiResponse<Canzone>> UpdateCanzone(
        [Authorize(scheme: "Bearer")] string jwt, string crmId, long idProgramma, long localId, [Body] SiaeAddTrackRequest request);

    /// <summary>
    /// IMPORTANTE! la chiamata funziona usando il crmId dove viene chiamato il metodo /api/login per il login utente.
    /// </summary>
    [Post("/api/bad/setlist/createSetlist/{crmId}")]
    Task<IApiResponse<ShowCreateResponseApiModel>> CreateSetlist(
        [Authorize(scheme: "Bearer")] string jwt, string crmId, [Body] CreateSetlistRequest addTrackRequest);


    /// <summary>
    /// POST /api/bad/setlist/addCanzoniToSetlist/{crm_id}/{id_programma}
    /// </summary>
    [Post("/api/bad/setlist/addCanzoniToSetlist/{crm_id}/{id_programma}")]
    Task<IApiResponse<List<SiaeAddTrackRequest>>> AddCanzoniToSetlist(
        [Authorize(scheme: "Bearer")] string jwt, [AliasAs("crm_id")] string crmId, [AliasAs("id_programma")] long idProgramma,
        [Body] SetlistBadAgenziaRequest request);

    #endregion // Programmi musicali

    #region Set Sea Team

    /// <summary>
    /// Pubblica il programma su Sea-Team.
    /// </summary>
    [Post("/api/bad/lst/programmi/setSeaTeam/{crmId}")]
    Task<IApiResponse<EventoPublish>> Publish(
        [Authorize(scheme: "Bearer")] string jwt, string crmId, long idProgramma, [Body] PublishRequest request = null);

    #endregion // Set Sea Team

    #region Rinomina setlist

    /// <summary>
    /// Rinomina un setlist.
    /// </summary>
    [Post("/api/bad/setlist/renameSetlist/{crm_id}/{id_setlist}")]
    Task<IApiResponse<SetlistDetails>> RenameSetlist(
        [Authorize(scheme: "Bearer")] string jwt, [AliasAs("crm_id")] string crmId, [AliasAs("id_setlist")] long idSetlist,
        [Body] SiaeRenameSetlistRequest request);

    #endregion Rinomina setlist

    #region Assegna pm

    /// <summary>
    /// Assegna un programma musicale.
    /// </summary>
    [Post("/api/bad/programmi/assegna_pm/{crm_id}/{idClasse}")]
    Task<IApiResponse<AssegnaPmResponse>> AssegnaPm(
        [Authorize(scheme: "Bearer")] string jwt, [AliasAs("crm_id")] string crmId, [AliasAs("idClasse")] long idClasse,
        [Body] AssegnaPmRequest request);

    /// <summary>
    /// Declared but not used by SpostaProgrammi, which returns the bare result list.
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

    #region Login

    /// <summary>
    /// Entry-point tramite cui potrete avviare la procedura di autenticazione (login).
    /// Tramite guid di autenticazione acquisito verranno restituiti
    /// il jwtToken per le chiamate, il nome e l'idCrmCliente dell'operatore che ha effettuato la login
    /// </summary>
    [Post("/api/login")]
    Task<IApiResponse<LoginResponse>> Login([Header("Authorization")] string authorization);

    #endregion Login

    #region getEventCustomers 

    /// <summary>
    /// Returns event customers for the CRM id obtained at login.
    /// </summary>
    [Get("/api/bad/programmi/getEventCustomers/{crm_id}")]
    Task<IApiResponse<EventCustomersResponseApiModel>> GetEventCustomers(
        [Authorize(scheme: "Bearer")] string jwt, [AliasAs("crm_id")] string crmId);

    #endregion getEventCustomers

    #region Dettagli utente

    /// <summary>
    /// Restituisce il json con l’anagrafica dell’utente.
    /// </summary>
    [Get("/api/bad/programmi/getDettagliUtente")]
    Task<IApiResponse<DettagliUtenteApiModel>>
        GetDettagliUtente([Authorize(scheme: "Bearer")] string jwt);

    #endregion Dettagli utente

    #region Dettagli Soci Per Anno

    /// <summary>
    /// Per-year member details for the CRM id.
    /// </summary>
    [Get("/api/bad/programmi/getDettagliSociPerAnno/{crm_id}/{anno}")]
    Task<IApiResponse<DatiProgrammiMusicaliResponseApiModel>>
        GetDettagliSociPerAnno(
            [Authorize(scheme: "Bearer")] string jwt, [AliasAs("crm_id")] string crmId, [AliasAs("anno")] int anno);

    #endregion Dettagli Soci Per Anno

    #region Dettagli Etichetta

    /// <summary>
    /// Label details for the CRM id.
    /// </summary>
    [Get("/api/bad/programmi/getDettagliEtichette/{crm_id}/{etichetta_id}")]
    Task<IApiResponse<EtichettaResponseApiModel>>
        GetDettagliEtichette(
            [Authorize(scheme: "Bearer")] string jwt, [AliasAs("crm_id")] string crmId,
            [AliasAs("etichetta_id")] string etichettaId);
    #endregion

    #region Duplicate

    /// <summary>
    /// Takes no token or CRM id, unlike the other calls, and its route has a fixed id.
    /// </summary>
    [Post("/lst/bad/programmi/saveBts/59750")]
    Task<IApiResponse> Duplicate(); 
    #endregion
}
