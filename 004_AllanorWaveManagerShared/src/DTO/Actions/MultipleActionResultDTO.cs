/*
 * Bundles the per-product command outcomes of an action sent to several products.
 */
namespace Allanor.WaveManager.Shared.DTO.Actions
{
    public class MultipleActionResultDTO
    {
        public ActionResultDTO[] ActionResults { get; set; }
    }
}
