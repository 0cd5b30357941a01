/*
 * Presents one discovered product as a sortable grid row. Every column property reads straight
 * from the wrapped DiscoveredProductDTO. The SortingGrid attributes give each column its header
 * text, visibility and header CSS classes. IsSelected is the only state the view model keeps
 * itself, and the explicit cast returns the wrapped DTO.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Client.SortableItems;
using Allanor.WaveManager.Shared.DTO.NetworkItems;

namespace Allanor.WaveManager.Client.Components.RemoteDiscoveryComponents.ViewModel
{
    public class RemoteProductVM : IIsSelectable, IHasIp
    {
        private DiscoveredProductDTO _model { get; set; }

        public static explicit operator DiscoveredProductDTO(RemoteProductVM vm) => vm._model;

        public RemoteProductVM(DiscoveredProductDTO produit)
        {
           _model = produit;
        }

        /// <summary>
        /// Hidden column. Id and FormattedId both return the DTO's Id.
        /// </summary>
        [SortingGrid("",IsVisible = false)]
        public string Id
        {
            get
            {
                return _model.Id;
            }
        }
        /// <summary>
        /// The Model column shows the DTO's FirmwareName.
        /// </summary>
        [SortingGrid("Model")]
        public string Model
        {
            get
            {
                return _model.FirmwareName;
            }
        }
        [SortingGrid("IP Address")]
        public string IPAddress
        {
            get
            {
                return _model.IPAddress;
            }
        }
        [SortingGrid("Mac address")]
        public string MACAddress
        {
            get
            {
                return _model.MACAddress;
            }
        }
        /// <summary>
        /// Shows the DTO's FirmwareId under the header Firmware name. The Bootstrap classes d-none
        /// and d-md-table-cell hide the header on screens narrower than the md breakpoint.
        /// </summary>
        [SortingGrid("Firmware name", ClassThead = "d-none d-md-table-cell align-self-center")]
        public string FirmwareId
        {
            get
            {
                return _model.FirmwareId;
            }
        }
        [SortingGrid("Firmware version", ClassThead = "d-none d-md-table-cell align-self-center")]
        public string Version
        {
            get
            {
                return _model.FirmwareVersion;
            }
        }
        [SortingGrid("Description", ClassThead = "d-none d-md-table-cell align-self-center")]
        public string Description
        {
            get
            {
                return _model.Description;
            }
        }
        /// <summary>
        /// Kept only in this view model and never written to the DTO, so a new view model built
        /// over the same DTO starts unselected.
        /// </summary>
        [SortingGrid("", IsVisible = false)]
        public bool IsSelected
        {
            get; set;
        }
        /// <summary>
        /// Same value as Id, exposed under its own hidden column name.
        /// </summary>
        [SortingGrid("FormattedId",IsVisible = false)]
        public string FormattedId
        {
            get
            {
                return _model.Id;
            }
        }
    }
}
