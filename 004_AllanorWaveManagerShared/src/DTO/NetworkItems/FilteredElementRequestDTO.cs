/*
 * Builds a query string with only the product id, unescaped; a null ProductId gives "ProductId=".
 */
namespace Allanor.WaveManager.Shared.DTO.NetworkItems
{
    public class FilteredElementRequestDTO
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
