/*
 * Holds recognized and reported values side by side for title, artist and composer. Each reported
 * field matches the recognized field with the same suffix.
 */
using System.Text.Json.Serialization;

namespace ApiModels;

public class TrackCorrection
{
    [JsonPropertyName("recognizedTrackTitle")]
    public string RecognizedTrackTitle { get; set; }
    
    [JsonPropertyName("recognizedTrackArtist")]
    public string RecognizedTrackArtist { get; set; }
    
    [JsonPropertyName("recognizedTrackComposer")]
    public string RecognizedTrackComposer { get; set; }
    
    [JsonPropertyName("reportedTrackTitle")]
    public string ReportedTrackTitle { get; set; }
    
    [JsonPropertyName("reportedTrackArtist")]
    public string ReportedTrackArtist { get; set; }
    
    [JsonPropertyName("reportedTrackComposer")]
    public string ReportedTrackComposer { get; set; }
}
