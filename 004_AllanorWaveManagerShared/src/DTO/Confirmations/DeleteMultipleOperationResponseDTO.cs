/*
 * Holds one delete outcome for each item in a batch delete.
 */
namespace Allanor.WaveManager.Shared.DTO.Confirmations
{
    public class DeleteMultipleOperationResponseDTO
    {
        public DeleteOperationResponseDTO[] DeleteOperationResponses { get; set; }
    }
}
