/*
 * Returns a machine id, whether it was updated, and an error message.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceResponses;

public class UniqueMachineIdInterServiceResponse
{
    public string? MachineId { get; set; }
    public bool IsUpdated { get; set; }
    public string? ErrorMessage { get; set; }
}
