/*
 * Result for one item of a bulk update: its id, a success flag and error text.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceResponses;

public class UpdateOperationInterServiceResponse
{
    public string? ItemId { get; set; }
    public bool IsUpdated { get; set; }
    public string? ErrorMessage { get; set; }
}
