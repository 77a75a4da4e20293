/*
 * Plain data classes for JSON bodies: payment details, a login result, setlist summaries and
 * details, paged result wrappers, and small request bodies for setlist operations. Each class
 * pairs a private backing field with a public get/set property and holds no logic, validation or
 * cross-field checks. The generic PagedResponse<T> joins a Data list with a PaginationInfo, and
 * three subclasses fix T to a concrete element type. Only DatiPagamentoProventi sets wire names
 * with JsonPropertyName; the other classes get their JSON keys from the serializer's configured
 * naming. Two request classes take a default value at construction from a call into a.xt.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using 뗿 = Renrozo.Models.MusicProgram;
using 뙮 = Renrozo.Models.RecognizedTrack;
using 똵 = Renrozo.Models.SiaeTrack;

namespace Renrozo;

/// <summary>
/// Every property has an explicit JsonPropertyName, and an explicit name overrides any naming
/// policy. System.Text.Json matches names case-sensitively by default, so the mixed casing must
/// match the payload exactly: camelCase for most properties, upper-case for the ID, IBAN and
/// BICSWIFT group.
/// </summary>
public class DatiPagamentoProventi
{
    private string _modalitaPagamento;
    
    private string _cognomeIntestatarioPagamento;
    
    private string _nomeIntestatarioPagamento;
    
    private string _numeroCC;
    
    private string _nomeBanca;
    
    private string _indirizzoBanca;
    
    private string _provinciaBanca;
    
    private string _nazioneBanca;
    
    private string _tipologiaConto;
    
    private string _nomeCartaPrepagata;
    
    /// <summary>
    /// Dates here are raw strings, unlike the DateTime fields in SetlistDettaglio. Any format is
    /// accepted, and no parsing or time-zone conversion happens in this class.
    /// </summary>
    private string _dataModifica;
    
    private string _divisaPagamento;
    
    private string _codiceStato;
    
    private string _decodificaStato;
    
    private string _account;
    
    private string _abaRoutingNumber;
    
    private string _livelloModalita;
    
    private string _sezione;
    
    private string _codiceImpegnoTerzi;
    
    private string _noteIBAN;
    
    private string _bancaInt;
    
    private string _nomeBancaInt;
    
    private string _codiceStatoBancaInt;
    
    private string _decodificaCodiceStatoBancaInt;
    
    /// <summary>
    /// This is the one non-string field in the class. If the key is missing it stays 0. Under
    /// default System.Text.Json options, a number sent as a JSON string fails deserialization
    /// instead of converting.
    /// </summary>
    private long _idDatiPagamentoProventi;
    
    private string _idModalitaPagamento;
    
    private string _iban;
    
    private string _bicSwift;
    
    private string _idProvinciaBanca;
    
    private string _idNazioneBanca;
    
    private string _ibanVerificato;
    
    private string _dataUltimaVerificaIBAN;
    
    private string _idTipologiaConto;
    
    private string _bicSwiftInt;
    
    [JsonPropertyName("modalitaPagamento")]
    public string ModalitaPagamento { get => _modalitaPagamento; set => _modalitaPagamento = value; }
    
    [JsonPropertyName("cognomeIntestatarioPagamento")]
    public string CognomeIntestatarioPagamento { get => _cognomeIntestatarioPagamento; set => _cognomeIntestatarioPagamento = value; }
    
    [JsonPropertyName("nomeIntestatarioPagamento")]
    public string NomeIntestatarioPagamento { get => _nomeIntestatarioPagamento; set => _nomeIntestatarioPagamento = value; }
    
    [JsonPropertyName("numeroCC")]
    public string NumeroCC { get => _numeroCC; set => _numeroCC = value; }
    
    [JsonPropertyName("nomeBanca")]
    public string NomeBanca { get => _nomeBanca; set => _nomeBanca = value; }
    
    [JsonPropertyName("indirizzoBanca")]
    public string IndirizzoBanca { get => _indirizzoBanca; set => _indirizzoBanca = value; }
    
    [JsonPropertyName("provinciaBanca")]
    public string ProvinciaBanca { get => _provinciaBanca; set => _provinciaBanca = value; }
    
    [JsonPropertyName("nazioneBanca")]
    public string NazioneBanca { get => _nazioneBanca; set => _nazioneBanca = value; }
    
    [JsonPropertyName("tipologiaConto")]
    public string TipologiaConto { get => _tipologiaConto; set => _tipologiaConto = value; }
    
    [JsonPropertyName("nomeCartaPrepagata")]
    public string NomeCartaPrepagata { get => _nomeCartaPrepagata; set => _nomeCartaPrepagata = value; }
    
    [JsonPropertyName("dataModifica")]
    public string DataModifica { get => _dataModifica; set => _dataModifica = value; }
    
    [JsonPropertyName("divisaPagamento")]
    public string DivisaPagamento { get => _divisaPagamento; set => _divisaPagamento = value; }
    
    [JsonPropertyName("codiceStato")]
    public string CodiceStato { get => _codiceStato; set => _codiceStato = value; }
    
    [JsonPropertyName("decodificaStato")]
    public string DecodificaStato { get => _decodificaStato; set => _decodificaStato = value; }
    
    [JsonPropertyName("account")]
    public string Account { get => _account; set => _account = value; }
    
    [JsonPropertyName("abaRoutingNumber")]
    public string AbaRoutingNumber { get => _abaRoutingNumber; set => _abaRoutingNumber = value; }
    
    [JsonPropertyName("livelloModalita")]
    public string LivelloModalita { get => _livelloModalita; set => _livelloModalita = value; }
    
    [JsonPropertyName("sezione")]
    public string Sezione { get => _sezione; set => _sezione = value; }
    
    [JsonPropertyName("codiceImpegnoTerzi")]
    public string CodiceImpegnoTerzi { get => _codiceImpegnoTerzi; set => _codiceImpegnoTerzi = value; }
    
    [JsonPropertyName("noteIBAN")]
    public string NoteIBAN { get => _noteIBAN; set => _noteIBAN = value; }
    
    [JsonPropertyName("bancaInt")]
    public string BancaInt { get => _bancaInt; set => _bancaInt = value; }
    
    [JsonPropertyName("nomeBancaInt")]
    public string NomeBancaInt { get => _nomeBancaInt; set => _nomeBancaInt = value; }
    
    [JsonPropertyName("codiceStatoBancaInt")]
    public string CodiceStatoBancaInt { get => _codiceStatoBancaInt; set => _codiceStatoBancaInt = value; }
    
    [JsonPropertyName("decodificaCodiceStatoBancaInt")]
    public string DecodificaCodiceStatoBancaInt { get => _decodificaCodiceStatoBancaInt; set => _decodificaCodiceStatoBancaInt = value; }
    
    [JsonPropertyName("IDDatiPagamentoProventi")]
    public long IDDatiPagamentoProventi { get => _idDatiPagamentoProventi; set => _idDatiPagamentoProventi = value; }
    
    [JsonPropertyName("IDModalitaPagamento")]
    public string IDModalitaPagamento { get => _idModalitaPagamento; set => _idModalitaPagamento = value; }
    
    [JsonPropertyName("IBAN")]
    public string IBAN { get => _iban; set => _iban = value; }
    
    [JsonPropertyName("BICSWIFT")]
    public string BICSWIFT { get => _bicSwift; set => _bicSwift = value; }
    
    [JsonPropertyName("IDProvinciaBanca")]
    public string IDProvinciaBanca { get => _idProvinciaBanca; set => _idProvinciaBanca = value; }
    
    [JsonPropertyName("IDNazioneBanca")]
    public string IDNazioneBanca { get => _idNazioneBanca; set => _idNazioneBanca = value; }
    
    [JsonPropertyName("IBANVerificato")]
    public string IBANVerificato { get => _ibanVerificato; set => _ibanVerificato = value; }
    
    [JsonPropertyName("DataUltimaVerificaIBAN")]
    public string DataUltimaVerificaIBAN { get => _dataUltimaVerificaIBAN; set => _dataUltimaVerificaIBAN = value; }
    
    [JsonPropertyName("IDTipologiaConto")]
    public string IDTipologiaConto { get => _idTipologiaConto; set => _idTipologiaConto = value; }
    
    [JsonPropertyName("BICSWIFTInt")]
    public string BICSWIFTInt { get => _bicSwiftInt; set => _bicSwiftInt = value; }
}

/// <summary>
/// Adds no members, so the serialized shape is exactly Data, a list of the aliased MusicProgram
/// type, plus Pagination.
/// </summary>
public class PagedItemsResponse: PagedResponse<뗿>
{
    
}

/// <summary>
/// Same empty specialization as PagedItemsResponse, with RecognizedTrack elements.
/// </summary>
public class PagedEntriesResponse : PagedResponse<뙮>
{
    
}

/// <summary>
/// Holds the same identity and state fields as SetlistSummary, plus audit timestamps and the full
/// song list in place of a song count.
/// </summary>
public class SetlistDettaglio
{
    private long _id;
    
    private string _nomeSetlist;
    
    private string _stato;
    
    private string _tipologiaSetlist;
    
    private long _idDe;
    
    /// <summary>
    /// DateTime is a value type, so a missing timestamp reads as DateTime.MinValue rather than
    /// null. Callers cannot tell an absent value from that minimum.
    /// </summary>
    private System.DateTime _auditCreatedAt;
    
    private System.DateTime _auditUpdatedAt;
    
    /// <summary>
    /// Null until assigned or deserialized. Its element type matches SetlistCanzoniRequest.Canzoni,
    /// so a song list read from here can be placed in that request without conversion.
    /// </summary>
    private System.Collections.Generic.List<똵> _canzoni;
    
    public long Id { get => _id; set => _id = value; }
    
    public string NomeSetlist { get => _nomeSetlist; set => _nomeSetlist = value; }
    
    public string Stato { get => _stato; set => _stato = value; }
    
    public string TipologiaSetlist { get => _tipologiaSetlist; set => _tipologiaSetlist = value; }
    
    public long IdDe { get => _idDe; set => _idDe = value; }
    
    public System.DateTime AuditCreatedAt { get => _auditCreatedAt; set => _auditCreatedAt = value; }
    
    public System.DateTime AuditUpdatedAt { get => _auditUpdatedAt; set => _auditUpdatedAt = value; }
    
    public System.Collections.Generic.List<똵> Canzoni { get => _canzoni; set => _canzoni = value; }
}

/// <summary>
/// A page of SetlistSummary items, where each item carries a song count rather than the songs
/// themselves.
/// </summary>
public class SetlistPagedResponse : PagedResponse<SetlistSummary>
{
}

/// <summary>
/// Jwt is kept as an opaque string; nothing here decodes, checks or refreshes it.
/// </summary>
public class LoginResponse
{
    private string _username;
    
    private string _email;
    
    private string _jwt;
    
    public string Username { get => _username; set => _username = value; }
    
    public string Email { get => _email; set => _email = value; }
    
    public string Jwt { get => _jwt; set => _jwt = value; }
}

/// <summary>
/// The class constraint limits T to reference types, so Data may contain null entries. Both Data
/// and Pagination start null and stay null if the payload omits them, so readers must check them
/// before use.
/// </summary>
public class PagedResponse<T>
    where T: class
{
    private System.Collections.Generic.List<T> _data;
    
    private PaginationInfo _pagination;
    
    public System.Collections.Generic.List<T> Data { get => _data; set => _data = value; }
    
    public PaginationInfo Pagination { get => _pagination; set => _pagination = value; }
}

/// <summary>
/// Values are stored exactly as received. Nothing derives TotalPages from Total and Limit, or
/// HasNextPage from CurrentPage and TotalPages. For example, Total 45 with Limit 20 could arrive
/// with any TotalPages, and this class keeps whatever is given.
/// </summary>
public class PaginationInfo
{
    private long _currentPage;
    
    private long _limit;
    
    private long _total;
    
    private long _totalPages;
    
    private bool _hasNextPage;
    
    public long CurrentPage { get => _currentPage; set => _currentPage = value; }
    
    public long Limit { get => _limit; set => _limit = value; }
    
    public long Total { get => _total; set => _total = value; }
    
    public long TotalPages { get => _totalPages; set => _totalPages = value; }
    
    public bool HasNextPage { get => _hasNextPage; set => _hasNextPage = value; }
}

/// <summary>
/// NumeroCanzoniAssociate is a reported count, not a list. It is not tied to any Canzoni collection
/// and can differ from a later SetlistDettaglio fetch.
/// </summary>
public class SetlistSummary
{
    private long _id;
    
    private string _nomeSetlist;
    
    private string _stato;
    
    private string _tipologiaSetlist;
    
    private long _idDe;
    
    private long _numeroCanzoniAssociate;
    
    public long Id { get => _id; set => _id = value; }
    
    public string NomeSetlist { get => _nomeSetlist; set => _nomeSetlist = value; }
    
    public string Stato { get => _stato; set => _stato = value; }
    
    public string TipologiaSetlist { get => _tipologiaSetlist; set => _tipologiaSetlist = value; }
    
    public long IdDe { get => _idDe; set => _idDe = value; }
    
    public long NumeroCanzoniAssociate { get => _numeroCanzoniAssociate; set => _numeroCanzoniAssociate = value; }
}

/// <summary>
/// Carries only the song list, with nothing identifying the setlist. A null Canzoni and an empty
/// list serialize differently: null versus [].
/// </summary>
public class SetlistCanzoniRequest
{
    private System.Collections.Generic.List<똵> _canzoni;
    
    public System.Collections.Generic.List<똵> Canzoni { get => _canzoni; set => _canzoni = value; }
}

/// <summary>
/// The array starts null. An empty array is serialized as [] and a null one as null, so callers
/// must choose which to send.
/// </summary>
public class ProgramIdsRequest
{
    private long[] _programIds;
    
    public long[] ProgramIds { get => _programIds; set => _programIds = value; }
}

public class CreaSetlistRequest
{
    private string _nomeSetlist;
    
    public string NomeSetlist { get => _nomeSetlist; set => _nomeSetlist = value; }
    
    public string TipologiaSetlist { get => _tipologiaSetlist; set => _tipologiaSetlist = value; }
    
    /// <summary>
    /// Field initializers run at construction wherever they appear in the class, so each new
    /// instance calls a.xt.똜똿() once. An object initializer or a deserialized value then overwrites
    /// this default. If the JSON omits the property, the default stays.
    /// </summary>
    private string _tipologiaSetlist = a.xt.똜똿();
}

public class AggiornaStatoRequest
{
    /// <summary>
    /// The property exposes a field whose default is set further down, which the same initializer
    /// ordering allows.
    /// </summary>
    public string Stato { get => _stato; set => _stato = value; }
    
    /// <summary>
    /// This follows the CreaSetlistRequest pattern: every instance gets its starting value from
    /// a.xt.똜똧() before any caller or deserializer sets Stato.
    /// </summary>
    private string _stato = a.xt.똜똧();
}

/// <summary>
/// Page and Limit are int here, while PaginationInfo reports long. Values above int.MaxValue can
/// therefore be read back from a response but not sent in this query. Both start at 0 and Stato
/// starts null until set.
/// </summary>
public class SetlistQuery
{
    private int _page;
    
    private int _limit;
    
    private bool _ordinamentoDecrescente;
    
    private string[] _stato;
    
    public int Page { get => _page; set => _page = value; }
    
    public int Limit { get => _limit; set => _limit = value; }
    
    public bool OrdinamentoDecrescente { get => _ordinamentoDecrescente; set => _ordinamentoDecrescente = value; }
    
    public string[] Stato { get => _stato; set => _stato = value; }
}

/// <summary>
/// Holds only the new name. An empty or duplicate name passes through unchanged, because this class
/// does no checking.
/// </summary>
public class RinominaSetlistRequest
{
    private string _nomeSetlist;
    
    public string NomeSetlist { get => _nomeSetlist; set => _nomeSetlist = value; }
}
