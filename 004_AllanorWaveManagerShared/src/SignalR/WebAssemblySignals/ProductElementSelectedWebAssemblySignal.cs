/*
 * Carries one element id set through the constructor. GetId ignores that id and returns only the
 * type name, and MustBeHandledInstantly returns true.
 */
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

public class ProductElementSelectedWebAssemblySignal : ISignal
{
    public int ElementId { get; set; }

    public ProductElementSelectedWebAssemblySignal(int id)
    {
        ElementId = id;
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
