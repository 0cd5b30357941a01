/*
 * Builds a query string with only the product id, not escaped; a null ProductId gives
 * "ProductId=".
 */
namespace Allanor.WaveManager.Shared.DTO.NetworkItems
{
    public class FilteredNetworkRequestDTO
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
}
