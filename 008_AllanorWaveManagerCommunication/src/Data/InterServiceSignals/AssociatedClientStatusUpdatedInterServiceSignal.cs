/*
 * Sends a batch of client statuses, each item pairing a client MAC address with its status; the
 * list may be null. GetId returns the runtime class name.
 */
using Allanor.WaveManager.Data.Models.Statuses;

namespace Allanor.WaveManager.Communication.Data.InterServiceSignals;

public class AssociatedClientStatusInterServiceSignalItem
{
    public string? ClientMacAddress { get; set; }

    public AssociatedClientStatus? Status { get; set; }
}

public class AssociatedClientStatusUpdatedInterServiceSignal : IInterServiceSignal
{
    #region Public properties

    public List<AssociatedClientStatusInterServiceSignalItem>? Statuses { get; set; }

    #endregion
    
    #region Implementation of IInterServiceSignal

    public string GetId()
    {
        return GetType().Name;
    }

    #endregion
}
