/*
 * Wraps a product DTO for action lists. Its id, address, firmware, hostname, state and description
 * pass through read-only properties, alongside a selection flag and a storage status view model.
 */
using Allanor.WaveManager.Client.Components.ProductStorageComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.ActionComponents.ViewModels;

public class ProductActionVM
{
    private readonly ProductDTO _productModel;

    /// <summary>
    /// Every new wrapper starts selected.
    /// </summary>
    public bool IsSelected { get; set; } = true;

    public ProductActionVM(ProductDTO productDTO)
    {
        _productModel = productDTO;
        // CurrentStatus must not be null, since it is read here and again by IPAddress and State.
        StorageStatus = new ProductStorageStatusVM(productDTO.CurrentStatus.ProductStorageStatus);
    }

    public string StateDetails { get; set; }
    public string ProductId => _productModel.Id;
    public string IPAddress => _productModel.CurrentStatus.DefaultIPAddress;
    public string FirmwareVersion => _productModel.FirmwareVersion;
    public string Hostname => _productModel.Hostname;
    public EProductState State => _productModel.CurrentStatus.State;
    public string Description => _productModel.Description;
    public ProductStorageStatusVM StorageStatus { get; set; }
}
