/*
 * Envelope for a signal, holding an Id string, a Payload string and an AssociatedClientId, all
 * nullable.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceSignals;

public class InterServiceSignalMessage
{
    #region Public properties

    public string? Id { get; set; }
    public string? Payload { get; set; }
    public string? AssociatedClientId { get; set; }

    #endregion
}
