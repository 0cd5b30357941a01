using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Communication.Data.InterServiceResponses;

public class AssociateMultipleProductsInterServiceResponse
{
    public List<AssociateProductInterServiceResponse>? Responses { get; set; }
    
    /// <summary>
    /// Builds one Failed entry for each id, with the same message on every entry. An empty
    /// input gives an empty list rather than null.
    /// </summary>
    public static AssociateMultipleProductsInterServiceResponse GetErrorResponse(IEnumerable<string> itemIds, string errorMessage)
    {
        AssociateMultipleProductsInterServiceResponse response = new() { Responses = [] };

        foreach (string itemId in itemIds)
        {
            response.Responses.Add(new AssociateProductInterServiceResponse
            {
                SerialNumber = itemId,
                AssociationStatus = EProductAssociationStatus.Failed,
                ErrorMessage = errorMessage
            });
        }

        return response;
    }
}
