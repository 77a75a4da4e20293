using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrozo.Desktop
{
    /// <summary>
    /// Converter für <see cref="object"/> aus dem AppSettings.json-Format (System.Text.Json)
    /// </summary>
    public class AppSettingsJsonConverter : JsonConverter<object>
    {
        /// <summary>
        /// System.Text.JsonConverter.Read
        /// </summary>
        /// <param name="reader">Reader</param>
        /// <param name="typeToConvert">Den zu konvertierenden <see cref="Type"/></param>
        /// <param name="options">Optionen für den JsonSerializer</param>
        /// <returns>Objekt</returns>
        /// <exception cref="JsonException">Bei nicht unterstütztem Token-Typ</exception>
        public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Only strings and booleans are accepted; numbers and null throw.
            switch (reader.TokenType)
            {
                case JsonTokenType.String:
                    return reader.GetString();
                case JsonTokenType.True:
                case JsonTokenType.False:
                    return reader.GetBoolean();
                default:
                    throw new JsonException($"Unsupported token type: {reader.TokenType}");
            }
        }

        /// <summary>
        /// System.Text.JsonConverter.Write
        /// </summary>
        /// <param name="writer">Writer</param>
        /// <param name="value">Zu schreibendes Objekt</param>
        /// <param name="options">Optionen für den JsonSerializer</param>
        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
        {
            if (value is bool boolvalue)
            {
                writer.WriteBooleanValue(boolvalue);
                return;
            }

            if (value is string stringvalue)
            {
                writer.WriteStringValue(stringvalue);
                return;
            }

            // A null value would throw at GetType before this message is built.
            throw new JsonException($"Unsupported token type: {value.GetType()}");
        }
    }
}
