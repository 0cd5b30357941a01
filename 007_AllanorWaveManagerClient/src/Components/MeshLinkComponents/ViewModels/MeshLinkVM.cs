/*
 * Wraps one mesh-link status DTO as a selectable grid row, exposing its fields as read-only
 * columns whose headers come from the SortingGrid attributes. Only IsSelected holds state of its
 * own, and the explicit cast gives back the wrapped DTO.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.MeshLinkComponents.ViewModels
{
    public class MeshLinkVM : IIsSelectable
	{
		private MeshLinkStatusDTO _model;

		/// <summary>
		/// The cast returns the same DTO instance passed to the constructor, so changes made
		/// through it are visible in the row.
		/// </summary>
		public static explicit operator MeshLinkStatusDTO(MeshLinkVM vm)
		{
			return vm._model;
		}

		public MeshLinkVM(MeshLinkStatusDTO dto)
		{
			_model = dto;
		}

		[SortingGrid("Product Id")]
		public string ProductId => _model.ProductId;
		[SortingGrid("MAC Address")]
		public string MacAddress => _model.DestinationMacAddress;
		[SortingGrid("Next Hop")]
		public string NextHop => _model.NextHopMacAddress;
		[SortingGrid("Metric")]
		public int Metric => _model.Metric;
		[SortingGrid("Discovery TimeOut")]
		public int DiscoveryTimeOut => _model.DiscoveryTimeout;
		[SortingGrid("Discovery Retries")]
		public int DiscoveryRetries => _model.DiscoveryRetries;
		[SortingGrid("State")]
		public string Status => _model.State.GetDescription();
		[SortingGrid("IsSelected", IsVisible = false)]
		public bool IsSelected { get ; set ; }
        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId => ProductId + MacAddress;
    }
}
