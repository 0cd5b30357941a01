/*
 * Adapts a WmlogDTO for SortingGrid and for ExportedWmlogVM: local creation time, type description
 * and description are visible, and the selection flag and id are hidden. The explicit cast gives
 * back the wrapped DTO.
 */
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.ProductLogComponents.ViewModels
{
    public class WmlogVM : IIsSelectable
    {
        WmlogDTO _model { get; set; }
        public static explicit operator WmlogDTO(WmlogVM vm)
        {
            return vm._model;
        }

        public WmlogVM(WmlogDTO dto)
        {
            _model = dto;
        }

        [SortingGrid("Date and time")]
        public string CreationDateTime => _model.CreationDateTime_Utc.ToLocalTime().ToString();
        [SortingGrid("Type")]
        public string Type => _model.Type.GetDescription();
        [SortingGrid("Description")]
        public string Description => _model.Description;
        [SortingGrid("IsSelected", IsVisible = false)]
        public bool IsSelected { get; set; }
        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId => _model.Id.ToString();
    }
}
