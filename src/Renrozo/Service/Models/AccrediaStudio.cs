/*
 * Declares the shapes that System.Text.Json fills when reading a position record. A Posizione
 * holds scalar fields plus several lists: Sezione entries, each with its own Qualifica entries;
 * TipologiaIscrizione entries; Contatto entries, each with an optional Indirizzo; and payment
 * data. Every JsonPropertyName pins the exact key, because the keys mix camelCase with upper-case
 * prefixes such as ID and IBAN. Nearly all values are nullable strings, so a missing key leaves
 * null, and no dates, flags or codes are parsed here.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using DatiPagamento = Renrozo.DatiPagamentoProventi;
using TipoIndirizzo = Renrozo.Models.HerpTipoIndirizzo;

namespace Renrozo.Service.Models;

public class Posizione
{
    [JsonPropertyName("IDPosizione")]
    public string? IDPosizione { get; set; }

    [JsonPropertyName("codiceRapporto")]
    public string? CodiceRapporto { get; set; }

    [JsonPropertyName("IDTipoScheda")]
    public string? IDTipoScheda { get; set; }

    [JsonPropertyName("tipoScheda")]
    public string? TipoScheda { get; set; }

    [JsonPropertyName("IDSottoTipoScheda")]
    public string? IDSottoTipoScheda { get; set; }

    [JsonPropertyName("sottoTipoScheda")]
    public string? SottoTipoScheda { get; set; }

    [JsonPropertyName("numeroPosizione")]
    public string? NumeroPosizione { get; set; }

    [JsonPropertyName("progressivoErede")]
    public string? ProgressivoErede { get; set; }

    [JsonPropertyName("IDCategoria")]
    public string? IDCategoria { get; set; }

    [JsonPropertyName("categoria")]
    public string? Categoria { get; set; }

    [JsonPropertyName("sezioni")]
    public List<Sezione>? Sezioni { get; set; }

    [JsonPropertyName("tipologieIscrizione")]
    public List<TipologiaIscrizione>? TipologieIscrizione { get; set; }

    /// <summary>
    /// Perfezionato, Cancellato and IBANVerificato stay as text, so callers must compare the raw
    /// string because no boolean conversion happens here.
    /// </summary>
    [JsonPropertyName("perfezionato")]
    public string? Perfezionato { get; set; }

    /// <summary>
    /// Dates arrive as raw strings and their format is never checked here, so ordering or comparing
    /// them needs parsing first.
    /// </summary>
    [JsonPropertyName("dataIscrizione")]
    public string? DataIscrizione { get; set; }

    [JsonPropertyName("cancellato")]
    public string? Cancellato { get; set; }

    [JsonPropertyName("progrVariazioneMortisCausa")]
    public string? ProgrVariazioneMortisCausa { get; set; }

    [JsonPropertyName("IDModalitaPagamento")]
    public string? IDModalitaPagamento { get; set; }

    [JsonPropertyName("modalitaPagamento")]
    public string? ModalitaPagamento { get; set; }

    [JsonPropertyName("IBAN")]
    public string? IBAN { get; set; }

    [JsonPropertyName("BICSWIFT")]
    public string? BICSWIFT { get; set; }

    [JsonPropertyName("numeroCC")]
    public string? NumeroCC { get; set; }

    [JsonPropertyName("nomeBanca")]
    public string? NomeBanca { get; set; }

    [JsonPropertyName("indirizzoBanca")]
    public string? IndirizzoBanca { get; set; }

    [JsonPropertyName("IDNazioneBanca")]
    public string? IDNazioneBanca { get; set; }

    [JsonPropertyName("nazioneBanca")]
    public string? NazioneBanca { get; set; }

    [JsonPropertyName("IBANVerificato")]
    public string? IBANVerificato { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("IDSAPPosizione")]
    public string? IDSAPPosizione { get; set; }

    [JsonPropertyName("baseNumberIPI")]
    public string? BaseNumberIPI { get; set; }

    [JsonPropertyName("nameNumberPatronimico")]
    public string? NameNumberPatronimico { get; set; }

    [JsonPropertyName("contatti")]
    public List<Contatto>? Contatti { get; set; }

    /// <summary>
    /// DatiPagamento is the alias for Renrozo.DatiPagamentoProventi, and C# allows the property to
    /// share that name because it resolves the type and the member by context.
    /// </summary>
    [JsonPropertyName("datiPagamento")]
    public List<DatiPagamento>? DatiPagamento { get; set; }
}

/// <summary>
/// Sezioni and their Qualifiche form a two-level list, and either level is null rather than empty
/// when its key is absent.
/// </summary>
public class Sezione
{
    [JsonPropertyName("codice")]
    public string? Codice { get; set; }

    [JsonPropertyName("nome")]
    public string? Nome { get; set; }

    [JsonPropertyName("dataInizio")]
    public string? DataInizio { get; set; }

    [JsonPropertyName("qualifiche")]
    public List<Qualifica>? Qualifiche { get; set; }
}

public class Qualifica
{
    [JsonPropertyName("codiceQualifica")]
    public string? CodiceQualifica { get; set; }

    [JsonPropertyName("descrizione")]
    public string? Descrizione { get; set; }

    [JsonPropertyName("decorrenzaIscrizione")]
    public string? DecorrenzaIscrizione { get; set; }

    [JsonPropertyName("deliberaIscrizione")]
    public string? DeliberaIscrizione { get; set; }

    [JsonPropertyName("dataFineDecorrenza")]
    public string? DataFineDecorrenza { get; set; }

    [JsonPropertyName("tipoDocumento")]
    public string? TipoDocumento { get; set; }

    /// <summary>
    /// Typed as object, so under System.Text.Json each element deserializes as a JsonElement and
    /// its shape is left to the reader.
    /// </summary>
    [JsonPropertyName("pseudonimi")]
    public List<object>? Pseudonimi { get; set; }

    /// <summary>
    /// This is the only non-nullable value: an absent key leaves 0, while a JSON null, or by
    /// default a quoted number, makes deserialization throw.
    /// </summary>
    [JsonPropertyName("IDQualifica")]
    public long IDQualifica { get; set; }
}

public class TipologiaIscrizione
{
    [JsonPropertyName("IDTipologia")]
    public string? IDTipologia { get; set; }

    [JsonPropertyName("IDTipoIscrizione")]
    public string? IDTipoIscrizione { get; set; }

    [JsonPropertyName("tipoIscrizione")]
    public string? TipoIscrizione { get; set; }
}

public class Contatto
{
    [JsonPropertyName("IDContatto")]
    public string? IDContatto { get; set; }

    [JsonPropertyName("IDTipoContatto")]
    public string? IDTipoContatto { get; set; }

    [JsonPropertyName("tipoContatto")]
    public string? TipoContatto { get; set; }

    [JsonPropertyName("recapito")]
    public string? Recapito { get; set; }

    [JsonPropertyName("indirizzo")]
    public Indirizzo? Indirizzo { get; set; }
}

/// <summary>
/// Only tipoIndirizzo is mapped, so any other keys in the address object are skipped under default
/// serializer options.
/// </summary>
public class Indirizzo
{
    [JsonPropertyName("tipoIndirizzo")]
    public TipoIndirizzo? TipoIndirizzo { get; set; }
}
