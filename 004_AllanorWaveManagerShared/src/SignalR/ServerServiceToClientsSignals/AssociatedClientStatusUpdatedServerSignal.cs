/*
 * Wraps a list of per-client status items, each keyed by a MAC address string. GetId appends a
 * fresh GUID, so no two calls return the same id, even for identical statuses.
 * MustBeHandledInstantly returns false.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;

public class AssociatedClientStatusServerSignalItem
{
    public string ClientMacAddress { get; set; }
    public AssociatedClientStatusDTO Status { get; set; }
}

public class AssociatedClientStatusUpdatedServerSignal : ISignal
{
    public List<AssociatedClientStatusServerSignalItem> Statuses { get; set; }

    public string GetId()
    {
        return GetType().Name + Guid.NewGuid().ToString();
    }

    public bool MustBeHandledInstantly()
    {
        return false;
    }
}
