/*
 * Read-only wrapper that exposes a ProductDTO's hostname, id and default IP address to group
 * views. The explicit cast returns the same wrapped DTO.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;

namespace Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;

public class GroupedProductVM
{
    private ProductDTO _model;

    public static explicit operator ProductDTO(GroupedProductVM vm)
    {
        return vm._model;
    }

    public string Hostname
    {
        get { return _model.Hostname; }
    }

    public string UniqueID
    {
        get { return _model.Id; }
    }

    public string IPAddress
    {
        // Reads through CurrentStatus, so a null status throws here.
        get { return _model.CurrentStatus.DefaultIPAddress; }
    }

    public GroupedProductVM(ProductDTO dTO)
    {
        _model = dTO;
    }
}
