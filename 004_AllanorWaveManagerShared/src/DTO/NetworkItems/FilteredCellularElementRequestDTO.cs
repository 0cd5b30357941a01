/*
 * Builds a query string holding only the unescaped product id; null gives "ProductId=".
 */
namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

public class FilteredCellularElementRequestDTO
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
