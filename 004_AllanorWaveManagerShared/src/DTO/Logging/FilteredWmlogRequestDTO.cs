/*
 * Holds log filter criteria and builds their query string on each read of RequestUrl. Keywords and
 * dates are escaped. ProductId is concatenated as is, and null becomes an empty value.
 */
using System;
using System.Globalization;

namespace Allanor.WaveManager.Shared.DTO.Logging;

public class FilteredWmlogRequestDTO
{
    private string _Url;

    public string ProductId { get; set; }
    public DateTime? StartDateTime_Utc { get; set; }
    public DateTime? EndDateTime_Utc { get; set; }
    public string Keywords { get; set; }

    public string RequestUrl
    {
        get
        {
            // Example: ProductId "p1" with Keywords null gives "ProductId=p1&&Keywords=".
            _Url = "ProductId=" + ProductId + "&&Keywords=" + Uri.EscapeDataString(Keywords ?? string.Empty);

            if (StartDateTime_Utc.HasValue)
            {
                // Date text uses the invariant culture.
                _Url += $"&&StartDateTime={Uri.EscapeDataString(StartDateTime_Utc.Value.ToString(CultureInfo.InvariantCulture))}";
            }

            if (EndDateTime_Utc.HasValue)
            {
                _Url += $"&&EndDateTime={Uri.EscapeDataString(EndDateTime_Utc.Value.ToString(CultureInfo.InvariantCulture))}";
            }

            return _Url;
        }
    }
}
