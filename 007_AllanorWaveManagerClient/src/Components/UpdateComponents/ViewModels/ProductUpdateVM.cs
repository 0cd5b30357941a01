/*
 * Display row for one product in an update list: it wraps a ProductDTO and reads each product
 * property from it on access, adding its own selection flag, CSS class, status text and update id.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class ProductUpdateVM
    {
        /// <summary>
        /// Rows start ticked until the user clears them.
        /// </summary>
        public bool IsSelected { get; set; } = true;
        public string StateDetails { get; set; }

        public string ProductId => _productModel.Id;
        public int ProductCode => _productModel.Code;
        public string SerialNumber => _productModel.SerialNumber;
        public string Model => _productModel.Model;
        /// <summary>
        /// This and State read through CurrentStatus, so they need the DTO's CurrentStatus to be
        /// set.
        /// </summary>
        public string IPAddress => _productModel.CurrentStatus.DefaultIPAddress;
        public string FirmwareVersion => _productModel.FirmwareVersion;
        public string Hostname => _productModel.Hostname;
        public EProductState State => _productModel.CurrentStatus.State;
        public string Description => _productModel.Description;
        public List<string> NTPServerNames => _productModel.NTPServerNames;
        public int NTPServerPort => _productModel.NTPServerPort;

        public string CssClass { get; set; }
        public int? UpdateId { get; set; }
        private ProductDTO _productModel;

        public ProductUpdateVM(ProductDTO productDTO)
        {
            _productModel = productDTO;
        }
    }
}
