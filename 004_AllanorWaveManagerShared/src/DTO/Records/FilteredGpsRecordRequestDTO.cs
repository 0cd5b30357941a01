/*
 * Builds a query string for the GPS records of one element, adding each date bound only when it is
 * set.
 */
namespace Allanor.WaveManager.Shared.DTO.Records;

public class FilteredGpsRecordRequestDTO
{
    private string _Url;

    public int GpsElementId { get; set; }
    public double? DateJSFrom { get; set; }
    public double? DateJSTo { get; set; }

    public string RequestUrl
    {
        get
        {
            _Url = $"GpsElementId={GpsElementId}";

            if (DateJSFrom.HasValue)
            {
                // Example: GpsElementId 7 with only DateJSTo set to 100 gives
                // "GpsElementId=7&&DateJSTo=100".
                _Url += $"&&DateJSFrom={DateJSFrom}";
            }

            if (DateJSTo.HasValue)
            {
                _Url += $"&&DateJSTo={DateJSTo}";
            }

            return _Url;
        }
    }
}
