/*
 * Collects one creation outcome for each item requested in a batch create.
 */
namespace Allanor.WaveManager.Shared.DTO.Confirmations
{
    public class CreateMultipleOperationResponseDTO
    {
        public CreateOperationResponseDTO[] CreateOperationResponses { get; set; }

        /// <summary>
        /// Builds a failed entry with the same message for every id, filling both ItemId and
        /// ForItemId with that id. For example, ids "a" and "b" give two entries, both with
        /// IsCreated false. The order of itemIds is kept.
        /// </summary>
        public static CreateMultipleOperationResponseDTO GetErrorResponse(IEnumerable<string> itemIds, string errorMessage)
        {
            return new CreateMultipleOperationResponseDTO
            {
                CreateOperationResponses = itemIds.ToList().Select((id) =>
                {
                    return new CreateOperationResponseDTO
                    {
                        ItemId = id,
                        ForItemId = id,
                        IsCreated = false,
                        ErrorMessage = errorMessage
                    };
                }).ToArray()
            };
        }
    }
}
