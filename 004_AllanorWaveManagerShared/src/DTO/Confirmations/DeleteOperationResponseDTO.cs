/*
 * Outcome of deleting one item, built through a success factory or a failure factory.
 */
namespace Allanor.WaveManager.Shared.DTO.Confirmations
{
    public class DeleteOperationResponseDTO
    {
        public string ItemId { get; set; }
        public bool IsDeleted { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// ErrorMessage stays null, so a null message goes with IsDeleted true.
        /// </summary>
        public static DeleteOperationResponseDTO GetSuccessResponse(string itemId)
        {
            return new DeleteOperationResponseDTO
            {
                ItemId = itemId,
                IsDeleted = true
            };
        }

        /// <summary>
        /// Records the message next to the same ItemId, so callers can match each failure to its
        /// item in a batch array.
        /// </summary>
        public static DeleteOperationResponseDTO GetErrorResponse(string itemId, string errorMessage)
        {
            return new DeleteOperationResponseDTO
            {
                ItemId = itemId,
                IsDeleted = false,
                ErrorMessage = errorMessage
            };
        }
    }
}
