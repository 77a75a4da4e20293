/*
 * Wraps a single message string under the JSON key "message".
 */
using System.Text.Json.Serialization;

namespace ApiModels;

public class MessageResponse
{
    [JsonPropertyName("message")]
    public string Message { get; set; }
}
