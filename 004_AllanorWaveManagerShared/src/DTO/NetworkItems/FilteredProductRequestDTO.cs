/*
 * Holds a list of IP addresses and maps it to and from one '&'-joined string, which RequestUrl
 * escapes into a single query parameter.
 */
using System;

namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

public class FilteredProductRequestDTO
{
    public string[] IPAddresses { get; set; }
    public string FormattedIPAddresses
    {
        get { return string.Join("&", IPAddresses); }
        // Null or empty text gives an empty array, not null; "a&b" gives two entries.
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                IPAddresses = value.Split('&');
            }
            else
            {
                IPAddresses = Array.Empty<string>();
            }
        }
    }

    public string RequestUrl
    {
        get
        {
            return "FormattedProductIPAddresses=" + Uri.EscapeDataString(FormattedIPAddresses);
        }
    }
}
