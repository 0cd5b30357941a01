/*
 * Wraps a current association record and an optional product record as one selectable grid row.
 * Each column property reads through to these two records, and the explicit cast returns the
 * association record given to the constructor. The SortingGrid attribute sets each column's header
 * and visibility.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.NetworkItems;

namespace Allanor.WaveManager.Client.Components.CurrentAssociationComponents.ViewModels
{
    public class CurrentAssociationVM : IIsSelectable
    {
        private CurrentAssociationDTO _model;
        private ProductDTO? _productDTO;

        public static explicit operator CurrentAssociationDTO(CurrentAssociationVM vm) => vm._model;

        public CurrentAssociationVM(CurrentAssociationDTO dto, ProductDTO? productDTO)
        {
            _model = dto;
            _productDTO = productDTO;
        }

        [SortingGrid("SSID")]
        public string Ssid => _model.Ssid;

        [SortingGrid("Product Id")]
        public string ProductId => _productDTO?.Id ?? "";

        [SortingGrid("Product Description")]
        public string ProductDescription => _productDTO?.Description ?? "";

        [SortingGrid("MAC Address")]
        public string MACAddress => _model.MACAddress;

        [SortingGrid("BSSID")]
        public string BSsid => _model.BSsid;

        [SortingGrid("Signal")]
        public int Signal_dBm => _model.Signal_dBm;

        [SortingGrid("", IsVisible = false)]
        public int SignalPrct => _model.SignalPrct;

        [SortingGrid("IsSelected", IsVisible = false)]
        public bool IsSelected { get; set; } = false;

        #region Properties

        /// <summary>
        /// The row id is the MAC address alone, so two associations with the same MAC get the same
        /// id.
        /// </summary>
        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId => MACAddress;

        #endregion
    }
}
