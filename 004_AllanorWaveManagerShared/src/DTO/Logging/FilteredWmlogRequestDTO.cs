using System;

namespace Allanor.WaveManager.Shared.DTO.Logging;

/// <summary>
/// Same query layout as the syslog filter.
/// </summary>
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
            // Keywords always appear, even when null or empty.
            _Url = "ProductId=" + ProductId + "&&Keywords=" + Keywords;

            if (StartDateTime_Utc.HasValue)
            {
                // Date text depends on the current culture.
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
