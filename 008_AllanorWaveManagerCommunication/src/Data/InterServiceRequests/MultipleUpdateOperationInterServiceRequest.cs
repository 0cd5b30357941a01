/*
 * Base for bulk updates: a nullable list of item ids and the user who asked for the change.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class MultipleUpdateOperationInterServiceRequest
{
    public List<string>? ItemIds { get; set; }
    public string? UserName { get; set; }
}
