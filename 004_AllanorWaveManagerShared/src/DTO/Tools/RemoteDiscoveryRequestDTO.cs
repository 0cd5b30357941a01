/*
 * Builds a query string for an IP range from two unescaped addresses; null ends become empty
 * values.
 */
namespace Allanor.WaveManager.Shared.DTO.Tools;

public class RemoteDiscoveryRequestDTO
{
    public string BeginningIP { get; set; }
    public string EndingIP { get; set; }

    public string RequestUrl
    {
        get
        {
            return "BeginningIP=" + BeginningIP + "&&EndingIP=" + EndingIP;
        }
    }
}
