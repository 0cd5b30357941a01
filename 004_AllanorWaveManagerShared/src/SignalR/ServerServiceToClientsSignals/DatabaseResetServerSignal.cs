/*
 * Carries two reset flags, IsOperationalDataReset and IsBigDataReset. GetId ignores both flags and
 * returns only the type name, and MustBeHandledInstantly returns true.
 */
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;

public class DatabaseResetServerSignal : ISignal
{
    public bool IsOperationalDataReset { get; set; }
    public bool IsBigDataReset { get; set; }

    public string GetId()
    {
        return GetType().Name;
    }

    public bool MustBeHandledInstantly()
    {
        return true;
    }
}
