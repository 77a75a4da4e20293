/*
 * Request for one device's report between StartDate and EndDate, with a flag to leave out short
 * tracks.
 */
using System.Text.Json.Serialization;

namespace ApiModels;

public class ReportRequest
{
    [JsonPropertyName("deviceId")]
    public string DeviceId { get; set; }
    
    [JsonPropertyName("startDate")]
    public DateTime StartDate { get; set; }
    
    [JsonPropertyName("endDate")]
    public DateTime EndDate { get; set; }
    
    [JsonPropertyName("excludeShortTracks")]
    public bool ExcludeShortTracks { get; set; }
}
