using System.Text.RegularExpressions;

namespace Allanor.WaveManager.Shared.Tools;

public static class EncodeTools
{
    /// <summary>
    /// Replaces each run of characters other than word characters and hyphens with one hyphen, then
    /// appends a new Guid so identical addresses still yield distinct names.
    /// </summary>
    public static string GenerateUniqueFormattedEmailIdentifier(string emailAddress)
    {
        var unsafeIdentifierPattern = @"[^\w\d-]+";
        var filename = $"{Regex.Replace(emailAddress, unsafeIdentifierPattern, "-")}-{Guid.NewGuid()}";

        return filename;
    }
}
