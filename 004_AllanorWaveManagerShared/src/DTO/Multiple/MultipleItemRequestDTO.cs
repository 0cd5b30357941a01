namespace Allanor.WaveManager.Shared.DTO.Multiple;

/// <summary>
/// Class that represents an item request containing some item ids.
/// </summary>
public class MultipleItemRequestDTO
{
    /// <summary>
    /// Get/set the unique items ids.
    /// </summary>
    public string[] ItemIds { get; set; }

    /// <summary>
    /// Get/set the formatted unique items ids.
    /// </summary>
    public string FormattedUniqueIds
    {
        get
        {
            // Ids are joined with '?', so an id that contains '?' is split into two ids by the
            // setter. If ItemIds is null, the result is an empty string.
            return string.Join('?', ItemIds ?? []);
        }
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Empty pieces are kept, so "a??b" yields three ids, including an empty one.
                ItemIds = value.Split('?');
            }
            else
            {
                // A null or empty value gives an empty array, never a null one.
                ItemIds = [];
            }
        }
    }

    /// <summary>
    /// Get the request url.
    /// </summary>
    public string RequestUrl => "FormattedUniqueIds=" + FormattedUniqueIds;

    /// <summary>
    /// Try to parse the item ids list in valid integer ids. The invalid items ids are ignored.
    /// </summary>
    /// <returns></returns>
    public int[] GetValidIntIds()
    {
        // Ids that are not integers or are out of int range are dropped. A null ItemIds gives an
        // empty array.
        return ItemIds
                        ?.Select(id => int.TryParse(id, out int parsedId) ? parsedId : (int?)null)
                        .Where(parsedId => parsedId != null)
                        .Select(parsedId => (int)parsedId)
                        .ToArray() ?? [];
    }
}
