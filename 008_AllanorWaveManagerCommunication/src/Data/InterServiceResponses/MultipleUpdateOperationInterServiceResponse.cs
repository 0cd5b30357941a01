/*
 * Collects per-item results of a bulk update operation.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceResponses;

public class MultipleUpdateOperationInterServiceResponse
{
    public List<UpdateOperationInterServiceResponse>? Responses { get; set; }

    /// <summary>
    /// Turns one batch-wide error into per-item results: ids "a" and "b" with message "timeout"
    /// give two entries, each with IsUpdated false and that message.
    /// </summary>
    public static MultipleUpdateOperationInterServiceResponse GetErrorResponse(IEnumerable<string> itemIds, string errorMessage)
    {
        // The list is created before the loop, so an empty id set yields an empty list rather than
        // null.
        MultipleUpdateOperationInterServiceResponse response = new() { Responses = [] };

        foreach (string itemId in itemIds)
        {
            response.Responses.Add(new UpdateOperationInterServiceResponse
            {
                ItemId = itemId,
                IsUpdated = false,
                ErrorMessage = errorMessage
            });
        }

        return response;
    }
}
