/*
 * Holds the product ids to ping and encodes them as one '&'-joined, URL-escaped query parameter.
 */
using System;

namespace Allanor.WaveManager.Shared.DTO.Tools;

public class PingRequestDTO
{
    public string[] ProductIds { get; set; }

    /// <summary>
    /// ProductIds must be set before RequestUrl is read, because joining a null array throws. Empty
    /// text given to the setter yields an empty array.
    /// </summary>
    private string FormattedProductIDs
    {
        get { return string.Join("&", ProductIds); }
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                ProductIds = value.Split('&');
            }
            else
            {
                ProductIds = Array.Empty<string>();
            }
        }
    }

    /// <summary>
    /// Example: ids "a","b" give "FormattedProductIDs=a%26b"; the value is URL-escaped.
    /// </summary>
    public string RequestUrl
    {
        get
        {
            return "FormattedProductIDs=" + Uri.EscapeDataString(FormattedProductIDs);
        }
    }
}
