/*
 * Device id and kind, serialized under the camelCase keys the attributes give.
 */
using System.Text.Json.Serialization;
using Models;

namespace ApiModels;

public class DeviceInfo
{
    [JsonPropertyName("deviceId")]
    public string DeviceId { get; set; }
    
    [JsonPropertyName("deviceType")]
    public DeviceKind DeviceType { get; set; }
}
