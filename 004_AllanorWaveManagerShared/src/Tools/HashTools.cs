using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Allanor.WaveManager.Shared.Tools;

public static class HashTools
{
    /// <summary>
    /// Null customization data is hashed as an empty string, so null and "" give the same hash.
    /// </summary>
    public static string ComputeCustomizedTemplateHash(string templateHash, string cutomizableData, string customizationData)
    {
        var combinedInput = new {
            template = templateHash,
            customizable = cutomizableData,
            data = customizationData ?? string.Empty // Handle null case
        };

        // Convert to a stable JSON string
        var serializedInput = JsonSerializer.Serialize(combinedInput);

        // Compute SHA256 hash
        var hashBytes = SHA256.HashData(Encoding.UTF8.GetBytes(serializedInput));
        
        // Convert to hex string and truncate to 16 characters
        return Convert.ToHexString(hashBytes)[..16];
    }
}
