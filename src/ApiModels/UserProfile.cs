/*
 * Flat profile of name, birth data, Vat, mail addresses and domicile. It is filled either by
 * deserialization or by copying from a HerpProfile whose nested customer data may be partly
 * missing.
 */
using System.Text.Json.Serialization;
using Models;

namespace ApiModels;

public class UserProfile
{
    [JsonPropertyName("firstName")]
    public string FirstName { get; set; }

    [JsonPropertyName("lastName")]
    public string LastName { get; set; }
    
    [JsonPropertyName("birthPlace")]
    public string BirthPlace { get; set; }

    [JsonPropertyName("nationality")] 
    public string Nationality { get; set; }
    
    [JsonPropertyName("birthDay")]
    public string BirthDay { get; set; }
    
    [JsonPropertyName("sex")]
    public string Sex { get; set; }
    
    [JsonPropertyName("vat")]
    public string Vat { get; set; }
    
    [JsonPropertyName("mail")]
    public string Mail { get; set; }
    
    [JsonPropertyName("mainMail")]
    public string MainMail { get; set; }
    
    [JsonPropertyName("domicileCap")]
    public string DomicileCap { get; set; }

    [JsonPropertyName("domicileCity")]
    public string DomicileCity { get; set; }
    
    [JsonPropertyName("domicileToponym")]
    public string DomicileToponym { get; set; }
    
    [JsonPropertyName("domicileAddress")]
    public string DomicileAddress { get; set; }
    
    [JsonPropertyName("domicileNumber")] 
    public string DomicileNumber { get; set; }
    
    [JsonPropertyName("domicileProvince")] 
    public string DomicileProvince { get; set; }
    
    [JsonPropertyName("domicileCountry")]
    public string DomicileCountry { get; set; }

    /// <summary>
    /// Kept alongside the mapping constructor so a serializer can create an empty instance and then
    /// set its properties.
    /// </summary>
    public UserProfile()
    {
    }

    /// <summary>
    /// Copies fields out of the nested customer record. Each chain uses ?. so a missing Customer,
    /// Anagrafica or RecapitiContatti level leaves the property null instead of throwing.
    /// </summary>
    public UserProfile(Renrozo.Models.HerpProfile e)
    {
        FirstName = e.Customer?.Anagrafica?.Nome;
        LastName = e.Customer?.Anagrafica?.CognomeDenominazione;
        BirthPlace = e.Customer?.Anagrafica?.LuogoNascita;
        Nationality = e.Customer?.Anagrafica?.StatoNascita;
        BirthDay = e.Customer?.Anagrafica?.DataNascita;
        Sex = e.Customer?.Anagrafica?.Sesso;
        Vat = e.Customer?.Anagrafica?.CodiceFiscale;
        // MainMail and Mail read two different contact fields, and swapping them changes which
        // address is reported as the main one.
        MainMail = e.Customer?.RecapitiContatti?.EmailPrincipale;
        Mail = e.Customer?.RecapitiContatti?.EmailIscritto;
        // Every domicile field comes only from the first entry of Indirizzi, and any further
        // addresses are ignored. An empty or null list makes FirstOrDefault return null, so all
        // seven fields end up null.
        DomicileCap = e.Customer?.RecapitiContatti?.Indirizzi?.FirstOrDefault()?.CAP;
        DomicileCity = e.Customer?.RecapitiContatti?.Indirizzi?.FirstOrDefault()?.Citta;
        DomicileToponym = e.Customer?.RecapitiContatti?.Indirizzi?.FirstOrDefault()?.Toponimo;
        DomicileAddress = e.Customer?.RecapitiContatti?.Indirizzi?.FirstOrDefault()?.IndirizzoVia;
        DomicileNumber = e.Customer?.RecapitiContatti?.Indirizzi?.FirstOrDefault()?.NumCivico;
        DomicileProvince = e.Customer?.RecapitiContatti?.Indirizzi?.FirstOrDefault()?.Provincia;
        DomicileCountry = e.Customer?.RecapitiContatti?.Indirizzi?.FirstOrDefault()?.Stato;
    }
}
