/*
 * JSON converter that stores a DateTime as Unix epoch milliseconds. Read expects a JSON number and
 * returns a value of Utc kind. Write goes through DateTimeOffset, so a Local or Unspecified value
 * is treated as local time before conversion.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.Shared.Tools;

public class UtcTimestampConverter : JsonConverter<DateTime>
{
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Read timestamp as millis
        var dateTimestamp = reader.GetInt64();
        // A value of 1000 reads as one second past the Unix epoch. SpecifyKind then marks the
        // result as UTC.
        var dateTime = DateTimeOffset.FromUnixTimeMilliseconds(dateTimestamp).DateTime;
        return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        var timestamp = new DateTimeOffset(value).ToUnixTimeMilliseconds();
        writer.WriteNumberValue(timestamp);
    }
}
