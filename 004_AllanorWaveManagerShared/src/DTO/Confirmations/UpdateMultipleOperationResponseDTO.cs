/*
 * Holds one update outcome for each item in a batch update.
 */
namespace Allanor.WaveManager.Shared.DTO.Confirmations
{
    public class UpdateMultipleOperationResponseDTO
    {
        public UpdateOperationResponseDTO[] UpdateOperationResponses { get; set; }
    }
}
