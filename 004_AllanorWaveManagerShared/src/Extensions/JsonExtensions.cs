using System.Text;
using System.Text.Json;

namespace Allanor.WaveManager.Shared.Extensions
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Attempts to deserialize a JSON string into an object of type T, with case-insensitive property name matching.
        /// If deserialization fails due to invalid characters, it tries again after cleaning the JSON string.
        /// </summary>
        /// <typeparam name="T">The type to deserialize the JSON string into</typeparam>
        /// <param name="jsonString">The JSON string to deserialize</param>
        /// <returns>A tuple containing success flag, deserialized object, and error message</returns>
        public static (bool Success, T? Value, string? ErrorMessage) TryDeserialize<T>(this string jsonString)
        {
            // Both attempts match property names without regard to case.
            try
            {
                // First attempt: direct deserialization with case insensitive matching
                var result = JsonSerializer.Deserialize<T>(
                    jsonString,
                    new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                return (true, result, null);
            }
            catch (JsonException)
            {
                // Second attempt: clean the string and try again
                string cleanedString = RemoveInvalidControlChars(jsonString);

                // A failure here returns false with the message from the cleaned attempt; the
                // first error message is not kept.
                try
                {
                    var result = JsonSerializer.Deserialize<T>(
                        cleanedString,
                        new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true
                        });

                    return (true, result, null);
                }
                catch (JsonException jsonEx)
                {
                    return (false, default, $"JSON Deserialization failed after cleaning: {jsonEx.Message}");
                }
                catch (Exception ex)
                {
                    return (false, default, $"Unexpected Exception: {ex.Message}");
                }
            }
            catch (Exception ex)
            {
                return (false, default, $"Unexpected Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes invalid control characters from a string while preserving valid JSON characters.
        /// Control characters are ASCII characters below 32 (space) that could cause JSON parsing errors.
        /// Valid ASCII printable characters (32-126) and whitespace (tab, newline, carriage return) are preserved.
        /// </summary>
        public static string RemoveInvalidControlChars(string input)
        {
            StringBuilder cleaned = new StringBuilder();
            foreach (char c in input)
            {
                // Keep printable ASCII characters (space (32) through tilde (126))
                // Also keep common JSON whitespace
                // Remove all other characters (0-31 and from 127 upwards)
                if ((c >= 32 && c <= 126) || c == '\t' || c == '\n' || c == '\r')
                {
                    cleaned.Append(c);
                }
            }
            return cleaned.ToString();
        }



        /// <summary>
        /// Same case-insensitive rule as the string overload, but with no cleaning retry.
        /// </summary>
        public static (bool Success, T? Value, string? ErrorMessage) TryDeserialize<T>(this System.Text.Json.Nodes.JsonObject jsonObject)
        {
            try
            {
                var result = JsonSerializer.Deserialize<T>(jsonObject,
                    new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                return (true, result, null);
            }
            catch (JsonException ex)
            {
                return (false, default(T), $"JSON Exception: {ex.Message}");
            }
            catch (Exception ex)
            {
                return (false, default(T), $"Unexpected Exception: {ex.Message}");
            }
        }

        public static (bool Success, T? Value, string? ErrorMessage) TryDeserialize<T>(this JsonElement jsonElement)
        {
            try
            {
                var result = JsonSerializer.Deserialize<T>(jsonElement,
                    new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                return (true, result, null);
            }
            catch (JsonException ex)
            {
                return (false, default(T), $"JSON Exception: {ex.Message}");
            }
            catch (Exception ex)
            {
                return (false, default(T), $"Unexpected Exception: {ex.Message}");
            }
        }
    }
}
