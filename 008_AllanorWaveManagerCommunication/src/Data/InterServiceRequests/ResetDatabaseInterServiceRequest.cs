/*
 * Two flags choose which stores to reset: operational data, big data, both or neither.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class ResetDatabaseInterServiceRequest
{
    public bool IsResetOperationalDataEnabled { get; set; }
    public bool IsResetBigDataEnabled { get; set; }
}
