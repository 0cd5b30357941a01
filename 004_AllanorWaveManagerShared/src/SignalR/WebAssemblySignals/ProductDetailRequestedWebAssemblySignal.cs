/*
 * Wraps the product DTO given to the constructor, which stores it without any check, so it may be
 * null. GetId is the type name alone, so the selected product does not affect the id.
 * MustBeHandledInstantly returns true.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

public class ProductDetailRequestedWebAssemblySignal : ISignal
{
    public ProductDetailRequestedWebAssemblySignal(ProductDTO product)
    {
        SelectedProductDTO = product;
    }

    public ProductDTO SelectedProductDTO { get; set; }

    public string GetId()
    {
        return GetType().Name;
    }

    public bool MustBeHandledInstantly()
    {
        return true;
    }
}
