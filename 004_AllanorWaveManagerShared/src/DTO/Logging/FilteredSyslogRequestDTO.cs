using System;

namespace Allanor.WaveManager.Shared.DTO.Logging;

/// <summary>
/// Keywords is always added, even when empty.
/// </summary>
public class FilteredSyslogRequestDTO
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
            // Example: ProductId "p1", Keywords "err" gives "ProductId=p1&&Keywords=err"; nothing
            // is escaped.
            _Url = "ProductId=" + ProductId + "&&Keywords=" + Keywords;

            if (StartDateTime_Utc.HasValue)
            {
                // Dates use the current culture's format and may contain spaces or slashes.
                _Url += $"&&StartDateTime={StartDateTime_Utc}";
            }

            if (EndDateTime_Utc.HasValue)
            {
                _Url += $"&&EndDateTime={EndDateTime_Utc}";
            }

            return _Url;
        }
    }
}
