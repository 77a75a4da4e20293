/*
 * Describes the running app: AppVersion must be set by the caller, while OS, machine name and
 * architecture default to values read from the current runtime when the object is built.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace ApiModels;

using static RuntimeInformation;

public class AppVersionInfo
{
    [JsonPropertyName("appVersion")]
    public string AppVersion { get; set; }
    
    [JsonPropertyName("os")]
    public string OS { get; set; } = OSDescription;
    
    [JsonPropertyName("machineName")]
    public string MachineName { get; set; } = Environment.MachineName;
    
    [JsonPropertyName("osArchitecture")]
    public string OSArchitecture { get; set; } = RuntimeInformation.OSArchitecture.ToString();
}
