/*
 * Wraps a current mesh link record as a selectable grid row, with each column read straight from
 * the record. The explicit cast returns the record given to the constructor. The status column
 * uses the enum's description text, and the row id joins three fields.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.CurrentMeshLinkComponents.ViewModels
{
    public class CurrentMeshLinkVM : IIsSelectable
    {
        private CurrentMeshLinkDTO _model;

        public static explicit operator CurrentMeshLinkDTO(CurrentMeshLinkVM vm) => vm._model;

        public CurrentMeshLinkVM(CurrentMeshLinkDTO dto)
        {
            _model = dto;
        }

        [SortingGrid("Index")]
        public int Index => _model.Index;

        [SortingGrid("Product Id")]
        public string ProductId => _model.ProductId;

        [SortingGrid("MAC Address")]
        public string MACAddress => _model.MACAddress;

        [SortingGrid("Next Hop")]
        public string NextHop => _model.NextHop;

        [SortingGrid("Metric")]
        public int Metric => _model.Metric;

        [SortingGrid("Discovery TimeOut")]
        public int DiscoveryTimeOut => _model.DiscoveryTimeOut;

        [SortingGrid("Discovery Retries")]
        public int DiscoveryRetries => _model.DiscoveryRetries;

        /// <summary>
        /// Shows the status through its description text instead of the enum member name.
        /// </summary>
        [SortingGrid("Status")]
        public string Status => _model.Status.GetDescription()!;


        [SortingGrid("IsSelected", IsVisible = false)]
        public bool IsSelected { get; set; } = false;

        #region Properties

        /// <summary>
        /// Joins index, product id and MAC with no separator, so index 3, product "P1" and MAC "AA"
        /// give "3P1AA".
        /// </summary>
        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId => Index.ToString() + ProductId + MACAddress;

        #endregion

    }
}
