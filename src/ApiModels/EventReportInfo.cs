/*
 * Event report payload holding club, event date, DJ details and whether a web view was used. OS,
 * machine name and architecture are captured from the runtime when the object is built.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace ApiModels;

using static RuntimeInformation;

public class EventReportInfo
{
    [JsonPropertyName("clubName")]
    public string ClubName { get; set; }
    
    [JsonPropertyName("clubCity")]
    public string ClubCity { get; set; }
    
    /// <summary>
    /// Nullable, so an event with no date serializes as null.
    /// </summary>
    [JsonPropertyName("evendDate")]
    public DateTime? EventDate { get; set; }
    
    [JsonPropertyName("djBirthDay")]
    public string DjBirthDay { get; set; }
    
    [JsonPropertyName("djSex")]
    public string DjSex { get; set; }
    
    [JsonPropertyName("usedWebView")]
    public bool UsedWebView { get; set; }
    
    [JsonPropertyName("os")]
    public string OS { get; set; } = OSDescription;
    
    [JsonPropertyName("machineName")]
    public string MachineName { get; set; } = Environment.MachineName;
    
    [JsonPropertyName("osArchitecture")]
    public string OSArchitecture { get; set; } = RuntimeInformation.OSArchitecture.ToString();
}
