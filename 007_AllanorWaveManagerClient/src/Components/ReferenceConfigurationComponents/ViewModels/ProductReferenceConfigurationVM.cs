/*
 * Row view model for one product in a reference configuration list. It reads id, address,
 * firmware, model, hostname, state and description directly from the wrapped DTO on each access,
 * with no null fallbacks, so the DTO and its CurrentStatus must be non-null before those
 * properties are read. IsSelected and Result are state kept on the row itself.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels
{
    public class ProductReferenceConfigurationVM
    {
        #region Properties
        private ProductDTO _productModel { get; set; }
        public bool IsSelected { get; set; }
        public string ProductId { get { return _productModel.Id; } }
        public string IPAddress { get { return _productModel.CurrentStatus.DefaultIPAddress; } }
        public string FirmwareVersion { get { return _productModel.FirmwareVersion; } }
        public string Model { get { return _productModel.Model; } }
        public string Hostname { get { return _productModel.Hostname; } }
        public EProductState State { get { return _productModel.CurrentStatus.State; } }
        public string Description { get { return _productModel.Description; } }
        /// <summary>
        /// Set from outside the DTO, holding the outcome shown for this product.
        /// </summary>
        public string Result { get; set; }
        #endregion

        public ProductReferenceConfigurationVM(ProductDTO productDTO)
        {
            _productModel = productDTO;
        }
    }
}
