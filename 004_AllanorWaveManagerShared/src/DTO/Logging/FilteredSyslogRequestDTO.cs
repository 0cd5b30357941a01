/*
 * Holds syslog filter criteria and turns them into a query string through RequestUrl, which
 * rebuilds the text on every read. Product id and keywords are always present, with null becoming
 * empty. Each date is appended only when it is set.
 */
using System;
using System.Globalization;

namespace Allanor.WaveManager.Shared.DTO.Logging;

public class FilteredSyslogRequestDTO
{
    /// <summary>
    /// Overwritten by each RequestUrl read, so it holds no state between reads.
    /// </summary>
    private string _Url;

    public string ProductId { get; set; }
    public DateTime? StartDateTime_Utc { get; set; }
    public DateTime? EndDateTime_Utc { get; set; }
    public string Keywords { get; set; }

    public string RequestUrl
    {
        get
        {
            // Example: ProductId "p1", Keywords "err" gives "ProductId=p1&&Keywords=err"; the
            // values are escaped.
            _Url = "ProductId=" + Uri.EscapeDataString(ProductId ?? string.Empty) + "&&Keywords=" + Uri.EscapeDataString(Keywords ?? string.Empty);

            if (StartDateTime_Utc.HasValue)
            {
                // Dates use the invariant culture's format and are escaped.
                _Url += $"&&StartDateTime={Uri.EscapeDataString(StartDateTime_Utc.Value.ToString(CultureInfo.InvariantCulture))}";
            }

            // The end date follows the same rule as the start date, so either bound may be absent
            // on its own.
            if (EndDateTime_Utc.HasValue)
            {
                _Url += $"&&EndDateTime={Uri.EscapeDataString(EndDateTime_Utc.Value.ToString(CultureInfo.InvariantCulture))}";
            }

            return _Url;
        }
    }
}
