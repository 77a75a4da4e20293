/*
 * Plain data classes that System.Text.Json maps to and from JSON. Each property gets its exact
 * JSON key from a JsonPropertyName attribute, so the C# name can differ from the key. InfoFiscali
 * nests one DettaglioFiscale, and Adesione nests one Servizio. Nearly every value is a string, so
 * a JSON number or boolean at one of these keys makes deserialization throw under the default
 * options.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace AscLib.Ediripro_API
{
    // ─── Dati­Generali­Repertorio ─────────────────────────────

    public class DatiGeneraliRepertorio
    {
        /// <summary>
        /// Keys are matched exactly as written here, and by default the match is case-sensitive.
        /// Renaming a C# property is safe, but editing an attribute string changes which JSON key
        /// is read and written.
        /// </summary>
        [JsonPropertyName("codiceIncaricato")]
        public string CodiceIncaricato { get; set; }
        [JsonPropertyName("codiceSEPRAG")]
        public string CodiceSEPRAG { get; set; }
        [JsonPropertyName("tipoCircoscrizione")]
        public string TipoCircoscrizione { get; set; }
        [JsonPropertyName("causaleCambioStato")]
        public string CausaleCambioStato { get; set; }
        [JsonPropertyName("aventeDiritto")]
        public string AventeDiritto { get; set; }
        [JsonPropertyName("utilizzatore")]
        public string Utilizzatore { get; set; }
        [JsonPropertyName("delegato")]
        public string Delegato { get; set; }
        [JsonPropertyName("esonerato")]
        public string Esonerato { get; set; }
        [JsonPropertyName("distributore")]
        public string Distributore { get; set; }
        [JsonPropertyName("splitPayment")]
        public string SplitPayment { get; set; }
        [JsonPropertyName("pubblicaAmministrazione")]
        public string PubblicaAmministrazione { get; set; }
        [JsonPropertyName("puntoTerritoriale")]
        public string PuntoTerritoriale { get; set; }
        [JsonPropertyName("risorsaSIAE")]
        public string RisorsaSIAE { get; set; }
        /// <summary>
        /// Both timestamps are kept as raw strings and are never parsed. Whatever format the JSON
        /// carries passes through unchanged, and any date arithmetic must parse it first.
        /// </summary>
        [JsonPropertyName("dataCreazione")]
        public string DataCreazione { get; set; }
        [JsonPropertyName("dataUltimaModifica")]
        public string DataUltimaModifica { get; set; }
        /// <summary>
        /// Items are typed as object, so System.Text.Json fills the list with JsonElement values
        /// rather than typed models. A missing key leaves the list null, not empty.
        /// </summary>
        [JsonPropertyName("deleghe")]
        public List<object> Deleghe { get; set; }
        [JsonPropertyName("delegati")]
        public List<object> Delegati { get; set; }
        [JsonPropertyName("idSOL")]
        public string IdSOL { get; set; }
        [JsonPropertyName("idSUN")]
        public string IdSUN { get; set; }
        [JsonPropertyName("idSAP")]
        public string IdSAP { get; set; }
        /// <summary>
        /// This key starts with uppercase "ID", unlike its camelCase neighbours. The attribute
        /// overrides any naming policy in both directions, so the capitalisation must stay as the
        /// JSON has it.
        /// </summary>
        [JsonPropertyName("IDStatoFirmaElettronica")]
        public string IDStatoFirmaElettronica { get; set; }
        [JsonPropertyName("statoFirmaElettronica")]
        public string StatoFirmaElettronica { get; set; }
        [JsonPropertyName("inizioValiditaFirmaElettronica")]
        public string InizioValiditaFirmaElettronica { get; set; }
    }

    // ─── InfoFiscali + DettaglioFiscale ───────────────────────

    public class InfoFiscali
    {
        [JsonPropertyName("iscrizioneVIES")]
        public string IscrizioneVIES { get; set; }
        [JsonPropertyName("certificatoAttestazione")]
        public string CertificatoAttestazione { get; set; }
        /// <summary>
        /// This is a nested object. It stays null when the key is absent or holds JSON null, so
        /// callers must check it before reading its fields.
        /// </summary>
        [JsonPropertyName("datiFiscali")]
        public DettaglioFiscale DatiFiscali { get; set; }
        [JsonPropertyName("regimeVantaggio")]
        public string RegimeVantaggio { get; set; }
        [JsonPropertyName("numeroIdentificativoPaese")]
        public string NumeroIdentificativoPaese { get; set; }
    }

    public class DettaglioFiscale
    {
        [JsonPropertyName("classificazioneFiscale")]
        public string ClassificazioneFiscale { get; set; }
        /// <summary>
        /// This is a separate value from DatiGeneraliRepertorio.SplitPayment, because each class
        /// binds its own "splitPayment" key in a different JSON object.
        /// </summary>
        [JsonPropertyName("splitPayment")]
        public string SplitPayment { get; set; }
    }

    // ─── Documento ────────────────────────────────────────────

    public class Documento
    {
        [JsonPropertyName("IDDocumento")]
        public string IDDocumento { get; set; }
        [JsonPropertyName("IDTipo")]
        public string IDTipo { get; set; }
        [JsonPropertyName("tipo")]
        public string Tipo { get; set; }
    }

    // ─── Adesione + Servizio ──────────────────────────────────

    public class Adesione
    {
        /// <summary>
        /// The uppercase "ID…" keys here, and in Documento and Servizio, are bound verbatim, just
        /// like the camelCase ones.
        /// </summary>
        [JsonPropertyName("IDAdesione")]
        public string IDAdesione { get; set; }
        [JsonPropertyName("IDCRM")]
        public string IDCRM { get; set; }
        /// <summary>
        /// This holds exactly one nested service object per adesione, not a list. It is null when
        /// the key is missing.
        /// </summary>
        [JsonPropertyName("servizio")]
        public Servizio Servizio { get; set; }
        [JsonPropertyName("inizioValidita")]
        public string InizioValidita { get; set; }
        [JsonPropertyName("IDStatoAdesione")]
        public string IDStatoAdesione { get; set; }
        [JsonPropertyName("statoAdesione")]
        public string StatoAdesione { get; set; }
        [JsonPropertyName("tipoAssociazione")]
        public string TipoAssociazione { get; set; }
        [JsonPropertyName("posizioneSIAE")]
        public string PosizioneSIAE { get; set; }
        [JsonPropertyName("progressivoErede")]
        public string ProgressivoErede { get; set; }
        [JsonPropertyName("note")]
        public string Note { get; set; }
        [JsonPropertyName("fineValidita")]
        public string FineValidita { get; set; }
        [JsonPropertyName("IDTipoAssociazione")]
        public string IDTipoAssociazione { get; set; }
        /// <summary>
        /// The list is declared as List&lt;object&gt;, not List&lt;Documento&gt;. Its elements come
        /// back as JsonElement and must be converted to Documento explicitly if typed access is
        /// needed.
        /// </summary>
        [JsonPropertyName("documenti")]
        public List<object> Documenti { get; set; }
    }

    public class Servizio
    {
        [JsonPropertyName("IDServizio")]
        public string IDServizio { get; set; }
        [JsonPropertyName("codiceServizio")]
        public string CodiceServizio { get; set; }
        [JsonPropertyName("descrizioneServizio")]
        public string DescrizioneServizio { get; set; }
        [JsonPropertyName("codiceAccordo")]
        public string CodiceAccordo { get; set; }
        [JsonPropertyName("descrizioneAccordo")]
        public string DescrizioneAccordo { get; set; }
        /// <summary>
        /// Attivo is a string, not a bool. A JSON true or false here fails deserialization, while
        /// "true" or "false" in quotes is accepted.
        /// </summary>
        [JsonPropertyName("attivo")]
        public string Attivo { get; set; }
        [JsonPropertyName("IDTipoAccesso")]
        public string IDTipoAccesso { get; set; }
        [JsonPropertyName("tipoAccesso")]
        public string TipoAccesso { get; set; }
        [JsonPropertyName("tipiRichiedente")]
        public string TipiRichiedente { get; set; }
        /// <summary>
        /// Url is stored as a plain string with no Uri validation, so malformed values deserialize
        /// without error.
        /// </summary>
        [JsonPropertyName("url")]
        public string Url { get; set; }
    }
}
