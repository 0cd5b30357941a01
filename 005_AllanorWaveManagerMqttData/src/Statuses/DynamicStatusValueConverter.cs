/*
 * JSON converter for nullable int status fields that a device may report either as a number or as
 * the string "N/A". Read maps "N/A" to null and a number token to an int, and throws JsonException
 * for any other token.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.MqttData.Statuses
{
    public class DynamicStatusValueConverter : JsonConverter<int?>
    {
        public override int? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Manage "N/A"
            if (reader.TokenType == JsonTokenType.String)
            {
                // The comparison is exact and case-sensitive, so any other string, "n/a" included,
                // falls through to the throw below.
                if (reader.GetString() == "N/A")
                {
                    return null;
                }
            }
            // Manage int
            else if (reader.TokenType == JsonTokenType.Number)
            {
                // GetInt32 throws if the number has a fraction or does not fit in an int, for
                // example 3.5 or 3000000000.
                return reader.GetInt32();
            }

            // Throw exception if weird values
            throw new JsonException($"Unexpected token type: {reader.TokenType}");
        }

        public override void Write(Utf8JsonWriter writer, int? value, JsonSerializerOptions options)
        {
            // Deserialization is enough
        }
    }
}
