/*
 * Holds a network id and a list of interface names. The constructor keeps the caller's list
 * reference rather than a copy, so later changes to that list show through. GetId is the type name
 * alone, and MustBeHandledInstantly returns true.
 */
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

public class ProductNetworkSelectedWebAssemblySignal : ISignal
{
    public int NetworkId { get; set; }
    public List<string> AssociatedInterfaceNames { get; set; }

    public ProductNetworkSelectedWebAssemblySignal(int id, List<string> memberInterfaceNames)
    {
        NetworkId = id;
        AssociatedInterfaceNames = memberInterfaceNames;
    }

    public string GetId()
    {
        return GetType().Name;
    }

    public bool MustBeHandledInstantly()
    {
        return true;
    }
}
