/*
 * Builds a query string with only the unescaped product id; null gives "ProductId=".
 */
namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

public class FilteredGpsElementRequestDTO
{
    public string ProductId { get; set; }

    public string RequestUrl
    {
        get
        {
            return "ProductId=" + ProductId;
        }
    }
}
