/*
 * Wraps one pending-product DTO as a selectable grid row. Its id serves as both the serial number
 * and the row key.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.NetworkItems;

namespace Allanor.WaveManager.Client.Components.PendingProductComponents.ViewModels
{
    
    public class PendingProductVM : IIsSelectable
    {
        public PendingProductVM(PendingProductDTO d)
        {
            _model = d;
        }

        [SortingGrid("IsSelected", IsVisible = false)]
        public bool IsSelected { get; set; }

        [SortingGrid("Serial Number")]
        public string SerialNumber => _model.Id;

        [SortingGrid("Group")]
        public string GroupName => _model.GroupName ?? string.Empty;

        [SortingGrid("Creation Date", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public DateTime CreationDateTime_Utc => _model.CreationDateTime_Utc.ToLocalTime();

        [SortingGrid("Actions")]
        public PendingProductDTO Model => _model;

        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId => _model.Id.ToString();

        private PendingProductDTO _model;

    }
}
