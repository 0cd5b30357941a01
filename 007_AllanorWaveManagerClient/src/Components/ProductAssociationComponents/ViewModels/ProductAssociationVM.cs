/*
 * A mutable grid row describing one product during association. It carries identity, network
 * settings, group, customization and update status. Most properties are hidden columns, with
 * Serial Number, Group and Result shown. Clone builds a new row with the same values.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.ProductAssociationComponents.ViewModels
{
    public class ProductAssociationVM : IIsSelectable
    {
        /// <summary>
        /// The constructor sets nothing, so every property keeps its default until it is assigned.
        /// </summary>
        public ProductAssociationVM()
        {
        }

        [SortingGrid("IsSelected", IsVisible = false)]
        public bool IsSelected { get; set; }

        [SortingGrid("Serial Number")]
        public string SerialNumber { get; set; }

        [SortingGrid("Group", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public string GroupName { get; set; }

        [SortingGrid("StateColor", IsVisible = false)]
        public string StateColor { get; set; }

        [SortingGrid("Result")]
        public string StateDetails { get; set; }

        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId => SerialNumber;

        [SortingGrid("GroupId", IsVisible = false)]
        public int? GroupId { get; set; }

        [SortingGrid("CustomizationData", IsVisible = false)]
        public CustomizationUpdateRequestDTO? CustomizationData { get; set; }

        [SortingGrid("CustomizationVersion", IsVisible = false)]
        public string CustomizationVersion { get; set; }

        [SortingGrid("Id", IsVisible = false)]
        public string Id { get; set; }

        [SortingGrid("Code", IsVisible = false)]
        public int Code { get; set; }

        [SortingGrid("IPAddress", IsVisible = false)]
        public string IPAddress { get; set; }

        [SortingGrid("BrokerPort", IsVisible = false)]
        public int BrokerPort { get; set; }

        [SortingGrid("FileTransferPort", IsVisible = false)]
        public int FileTransferPort { get; set; }

        [SortingGrid("ListeningInterfaceIPAddress", IsVisible = false)]
        public string ListeningInterfaceIPAddress { get; set; }

        [SortingGrid("ListeningInterfaceName", IsVisible = false)]
        public string ListeningInterfaceName { get; set; }

        [SortingGrid("FirmwareName", IsVisible = false)]
        public string FirmwareName { get; set; }

        [SortingGrid("NewIPAddress", IsVisible = false)]
        public string NewIPAddress { get; set; }

        [SortingGrid("IsDhcpEnabled", IsVisible = false)]
        public bool IsDhcpEnabled { get; set; }

        [SortingGrid("CssClass", IsVisible = false)]
        public string CssClass { get; set; }

        // additional information
        [SortingGrid("MACAddress", IsVisible = false)]
        public string MACAddress { get; set; }

        [SortingGrid("Description", IsVisible = false)]
        public string Description { get; set; }

        // update information
        [SortingGrid("UpdateId", IsVisible = false)]
        public int? UpdateId { get; set; }

        [SortingGrid("Status", IsVisible = false)]
        public EDiscoveredProductStatus Status { get; set; }

        [SortingGrid("HtmlStatus", IsVisible = false)]
        public string HtmlStatus { get; set; }

        // Clone method
        public ProductAssociationVM Clone()
        {
            // Copies most properties into a new instance. GroupName, GroupId, CustomizationData
            // and CustomizationVersion are not assigned here, so the copy keeps their defaults.
            // For example, a row with GroupId 5 clones to a row with a null GroupId.
            return new ProductAssociationVM
            {
                SerialNumber = this.SerialNumber,
                IsSelected = this.IsSelected,
                StateColor = this.StateColor,
                StateDetails = this.StateDetails,
                Id = this.Id,
                Code = this.Code,
                IPAddress = this.IPAddress,
                BrokerPort = this.BrokerPort,
                FileTransferPort = this.FileTransferPort,
                ListeningInterfaceIPAddress = this.ListeningInterfaceIPAddress,
                ListeningInterfaceName = this.ListeningInterfaceName,
                FirmwareName = this.FirmwareName,
                NewIPAddress = this.NewIPAddress,
                IsDhcpEnabled = this.IsDhcpEnabled,
                CssClass = this.CssClass,
                MACAddress = this.MACAddress,
                Description = this.Description,
                UpdateId = this.UpdateId,
                Status = this.Status,
                HtmlStatus = this.HtmlStatus
            };
        }
    }
}
