/*
 * Describes the JSON shape of a user profile: two role flags and a customer record. The customer
 * record nests registry data, contact details and a list of addresses, each with a
 * code-and-description address type. Each JsonPropertyName attribute binds its property to the
 * exact payload key, including the ID-prefixed ones, whatever naming policy the serializer options
 * set. HerpProfile itself has no attributes, so its three properties match the payload only under
 * the serializer's own naming and case-sensitivity settings.
 */
using System.Text.Json.Serialization;

namespace Renrozo.Models;

public class HerpProfile
{
    /// <summary>
    /// A missing key leaves these flags false, so absent and explicitly false look the same.
    /// </summary>
    public bool DirettoreEsecuzione { get; set; }
    public bool OrganizzatoreProfessionale { get; set; }
    /// <summary>
    /// Null when the payload has no customer key or sends JSON null.
    /// </summary>
    public HerpCustomer Customer { get; set; }
}

public class HerpCustomer
{
    /// <summary>
    /// The same IDCRM key appears again inside Anagrafica; the two are read independently and
    /// nothing here checks that they agree.
    /// </summary>
    [JsonPropertyName("IDCRM")]
    public string IDCRM { get; set; }

    [JsonPropertyName("userName")]
    public string UserName { get; set; }

    [JsonPropertyName("userID")]
    public string UserID { get; set; }

    /// <summary>
    /// Stored as text; by default a JSON boolean or number under a string-typed key makes
    /// System.Text.Json throw rather than convert.
    /// </summary>
    [JsonPropertyName("trattamentoDati")]
    public string TrattamentoDati { get; set; }

    [JsonPropertyName("anagrafica")]
    public HerpAnagrafica Anagrafica { get; set; }

    [JsonPropertyName("recapitiContatti")]
    public HerpRecapitiContatti RecapitiContatti { get; set; }

    [JsonPropertyName("customerEmail")]
    public string CustomerEmail { get; set; }
}

public class HerpAnagrafica
{
    [JsonPropertyName("IDCRM")]
    public string IDCRM { get; set; }

    [JsonPropertyName("cognomeDenominazione")]
    public string CognomeDenominazione { get; set; }

    [JsonPropertyName("codiceFiscale")]
    public string CodiceFiscale { get; set; }

    [JsonPropertyName("flagForzaturaCodiceFiscale")]
    public string FlagForzaturaCodiceFiscale { get; set; }

    [JsonPropertyName("IDNaturaGiuridica")]
    public string IDNaturaGiuridica { get; set; }

    [JsonPropertyName("naturaGiuridica")]
    public string NaturaGiuridica { get; set; }

    [JsonPropertyName("nome")]
    public string Nome { get; set; }

    [JsonPropertyName("IDCittadinanza")]
    public string IDCittadinanza { get; set; }

    [JsonPropertyName("cittadinanza")]
    public string Cittadinanza { get; set; }

    /// <summary>
    /// The birth date stays raw text; no parsing or format check happens when it is read.
    /// </summary>
    [JsonPropertyName("dataNascita")]
    public string DataNascita { get; set; }

    [JsonPropertyName("IDLuogoNascita")]
    public string IDLuogoNascita { get; set; }

    [JsonPropertyName("luogoNascita")]
    public string LuogoNascita { get; set; }

    [JsonPropertyName("IDProvinciaNascita")]
    public string IDProvinciaNascita { get; set; }

    [JsonPropertyName("provinciaNascita")]
    public string ProvinciaNascita { get; set; }

    [JsonPropertyName("IDStatoNascita")]
    public string IDStatoNascita { get; set; }

    [JsonPropertyName("statoNascita")]
    public string StatoNascita { get; set; }

    [JsonPropertyName("sesso")]
    public string Sesso { get; set; }

    [JsonPropertyName("titoloAccademico")]
    public string TitoloAccademico { get; set; }

    [JsonPropertyName("IDTitoloAccademico")]
    public string IDTitoloAccademico { get; set; }

    [JsonPropertyName("tipoSocieta")]
    public string TipoSocieta { get; set; }

    [JsonPropertyName("IDTipoSocieta")]
    public string IDTipoSocieta { get; set; }

    /// <summary>
    /// The only numeric member in these types. By default a quoted number or JSON null here throws
    /// during deserialization, and a missing key leaves 0.
    /// </summary>
    [JsonPropertyName("IDTipoContratto")]
    public int IDTipoContratto { get; set; }

    [JsonPropertyName("tipoRapportoSIAE")]
    public string TipoRapportoSIAE { get; set; }

    [JsonPropertyName("siglaSindacale")]
    public string SiglaSindacale { get; set; }

    [JsonPropertyName("autodichiarazioneEsenzione")]
    public string AutodichiarazioneEsenzione { get; set; }
}

public class HerpRecapitiContatti
{
    [JsonPropertyName("emailPrincipale")]
    public string EmailPrincipale { get; set; }

    [JsonPropertyName("emailIscritto")]
    public string EmailIscritto { get; set; }

    [JsonPropertyName("telefono")]
    public string Telefono { get; set; }

    [JsonPropertyName("cellulare")]
    public string Cellulare { get; set; }

    /// <summary>
    /// Null if the key is absent, empty list for an empty JSON array; callers should expect both.
    /// </summary>
    [JsonPropertyName("indirizzi")]
    public System.Collections.Generic.List<HerpIndirizzo> Indirizzi { get; set; }

    /// <summary>
    /// Items typed as object come back from System.Text.Json as JsonElement values, so their
    /// contents stay raw JSON.
    /// </summary>
    [JsonPropertyName("altriRecapiti")]
    public System.Collections.Generic.List<object> AltriRecapiti { get; set; }

    [JsonPropertyName("pecIscrittoSiae")]
    public string PecIscrittoSiae { get; set; }

    [JsonPropertyName("pecIscrittoSiaeAttiva")]
    public string PecIscrittoSiaeAttiva { get; set; }

    [JsonPropertyName("pecInfocamere")]
    public string PecInfocamere { get; set; }

    [JsonPropertyName("emailFatturazione")]
    public string EmailFatturazione { get; set; }
}

public class HerpIndirizzo
{
    [JsonPropertyName("IDIndirizzo")]
    public string IDIndirizzo { get; set; }

    /// <summary>
    /// A nested object, not a plain string; a string value under this key fails to deserialize.
    /// </summary>
    [JsonPropertyName("tipoIndirizzo")]
    public HerpTipoIndirizzo TipoIndirizzo { get; set; }

    [JsonPropertyName("IDToponimo")]
    public string IDToponimo { get; set; }

    [JsonPropertyName("toponimo")]
    public string Toponimo { get; set; }

    /// <summary>
    /// The C# name differs from the JSON key "indirizzo", and only this attribute keeps them bound.
    /// </summary>
    [JsonPropertyName("indirizzo")]
    public string IndirizzoVia { get; set; }

    [JsonPropertyName("numCivico")]
    public string NumCivico { get; set; }

    [JsonPropertyName("CAP")]
    public string CAP { get; set; }

    [JsonPropertyName("IDCitta")]
    public string IDCitta { get; set; }

    [JsonPropertyName("citta")]
    public string Citta { get; set; }

    /// <summary>
    /// This key and IDstato use a lowercase letter after ID, unlike the other ID keys. The
    /// attribute must keep that exact spelling, or the value goes unbound under case-sensitive
    /// matching.
    /// </summary>
    [JsonPropertyName("IDprovincia")]
    public string IDProvincia { get; set; }

    [JsonPropertyName("provincia")]
    public string Provincia { get; set; }

    [JsonPropertyName("IDstato")]
    public string IDStato { get; set; }

    [JsonPropertyName("stato")]
    public string Stato { get; set; }

    [JsonPropertyName("posizioneSIAE")]
    public string PosizioneSIAE { get; set; }

    [JsonPropertyName("dataInizio")]
    public string DataInizio { get; set; }

    [JsonPropertyName("strutturato")]
    public string Strutturato { get; set; }

    [JsonPropertyName("recapitoPredefinito")]
    public string RecapitoPredefinito { get; set; }

    [JsonPropertyName("note")]
    public string Note { get; set; }
}

public class HerpTipoIndirizzo
{
    /// <summary>
    /// A missing key leaves Codice or Descrizione null.
    /// </summary>
    [JsonPropertyName("codice")]
    public string Codice { get; set; }

    [JsonPropertyName("descrizione")]
    public string Descrizione { get; set; }
}
