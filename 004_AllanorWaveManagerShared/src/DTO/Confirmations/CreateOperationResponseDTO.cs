/*
 * Outcome of creating one item, normally built through the two factories rather than by setting
 * fields by hand.
 */
namespace Allanor.WaveManager.Shared.DTO.Confirmations
{
    public class CreateOperationResponseDTO
    {
        public string ItemId { get; set; }
        public string ForItemId { get; set; }
        public bool IsCreated { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Success fills both ids, with ForItemId as the requested item and ItemId as the one
        /// returned, and leaves ErrorMessage null.
        /// </summary>
        public static CreateOperationResponseDTO GetSuccessResponse(string forItemId, string itemId)
        {
            return new CreateOperationResponseDTO
            {
                ForItemId = forItemId,
                ItemId = itemId,
                IsCreated = true
            };
        }

        /// <summary>
        /// ItemId stays null here, so only ForItemId identifies the request; the batch factory
        /// differs and fills both ids.
        /// </summary>
        public static CreateOperationResponseDTO GetErrorResponse(string forItemId, string errorMessage)
        {
            return new CreateOperationResponseDTO
            {
                ForItemId = forItemId,
                IsCreated = false,
                ErrorMessage = errorMessage
            };
        }
    }
}
