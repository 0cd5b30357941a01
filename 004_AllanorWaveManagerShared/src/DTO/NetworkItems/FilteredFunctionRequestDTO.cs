/*
 * Carries a product id filter and builds no query string itself.
 */
namespace Allanor.WaveManager.Shared.DTO.NetworkItems
{
    public class FilteredFunctionRequestDTO
    {
        public string ProductId { get; set; }
    }
}
