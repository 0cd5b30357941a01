/*
 * Export projection of a ProductVM in which each exported property carries a Description label and
 * simply passes through the product's value. GroupLabel is marked with ExportVisibility(false) and
 * substitutes a fixed label for products without a group.
 */
using Allanor.WaveManager.Client.Tools;
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class ExportedProductVM
    {
        private ProductVM _model { get; set; }

        public ExportedProductVM(ProductVM vm)
        {
            _model = vm;
        }

        [Description("Hostname")]
        public string Hostname => _model.Hostname;

        [Description("Model")]
        public string Model => _model.Model;

        [Description("Identifier")]
        public string UniqueId => _model.UniqueId;

        [Description("Serial number")]
        public string SerialNumber => _model.SerialNumber;

        /// <summary>
        /// The exported Firmware value is the product's FirmwareId.
        /// </summary>
        [Description("Firmware")]
        public string Firmware => _model.FirmwareId;

        [Description("Version")]
        public string Version => _model.Version;

        [Description("IPv4 address")]
        public string IPAddress => _model.IPAddress;

        [Description("Description")]
        public string Description => _model.Description;

        [ExportVisibility(false)]
        public string GroupLabel
        {
            get
            {
                // Both a null and an empty group name fall back to "Without group".
                if (string.IsNullOrEmpty(_model.GroupName))
                    return "Without group";
                return _model.GroupName;
            }
        }
    }
}
