/*
 * Outcome of updating one item, built through a success factory or a failure factory.
 */
namespace Allanor.WaveManager.Shared.DTO.Confirmations
{
    public class UpdateOperationResponseDTO
    {
        public string ItemId { get; set; }

        public bool IsUpdated { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// ErrorMessage stays null, so a null message goes with IsUpdated true.
        /// </summary>
        public static UpdateOperationResponseDTO GetSuccessResponse(string itemId)
        {
            return new UpdateOperationResponseDTO
            {
                ItemId = itemId,
                IsUpdated = true
            };
        }

        /// <summary>
        /// Records the message next to the same ItemId, so callers can match each failure to its
        /// item in a batch array.
        /// </summary>
        public static UpdateOperationResponseDTO GetErrorResponse(string itemId, string errorMessage)
        {
            return new UpdateOperationResponseDTO
            {
                ItemId = itemId,
                IsUpdated = false,
                ErrorMessage = errorMessage
            };
        }
    }
}
