/*
 * Holds fixed status codes and Italian message strings for API outcomes, plus the shape of an
 * upload report. The report has a message, two counts and a list that pairs a status with program
 * ids.
 */
using System.Text.Json.Serialization;

namespace Renrozo.Models;

public class ApiResults
{
    /// <summary>
    /// Short codes (Ko, Ok, NoResult, the Siae ones) sit beside full Italian sentences as message
    /// text.
    /// </summary>
    public const string Ko = "KO";
    public const string RepertorioGiaEsistente = "Esiste già un repertorio con lo stesso nome.";
    public const string UtenteNonLoggato = "Utente non loggato";
    public const string Ok = "OK";
    public const string Siae400 = "SIAE_400";
    public const string SiaeServerOk = "SIAE_SERVER_OK";
    public const string SiaeServerKo = "SIAE_SERVER_KO";
    public const string ImpossibileCaricarePlaylist = "IMPOSSIBILE CARICARE PLAYLIST";
    public const string Manutenzione = "MANUTENZIONE";
    public const string SiaeNonPiuInManutenzione = "SIAE.IT non è più in manutenzione.";
    public const string SiaeNonRaggiungibile = "SIAE.IT non è raggiungibile.";
    public const string NoResult = "NO_RESULT";
}

public class UploadResult
{
    public string Message { get; set; }
    public long UpdatedPrograms { get; set; }
    public long CreatedUtilizzazioni { get; set; }
    public System.Collections.Generic.List<UploadStatusResult> Results { get; set; }
}

public class UploadStatusResult
{
    public string Status { get; set; }
    /// <summary>
    /// Ids of the programs that ended with this Status; an array, so its length is fixed once
    /// assigned.
    /// </summary>
    public long[] ProgramIds { get; set; }
}
