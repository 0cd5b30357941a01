/*
 * Adapts a SyslogDTO for SortingGrid: the visible columns show formatted local time, enum
 * descriptions and message text, and the hidden columns carry the raw local DateTime, the
 * selection flag and the id as text. The explicit cast gives back the wrapped DTO.
 */
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.ProductLogComponents.ViewModels
{
    public class SyslogVM : IIsSelectable
    {
        SyslogDTO _model { get; set; }
        public static explicit operator SyslogDTO(SyslogVM vm)
        {
            return vm._model;
        }

        public SyslogVM(SyslogDTO dto)
        {
            _model = dto;
        }

        [SortingGrid("Date and time")]
        public string DateTime => _model.ProductionDateTime_Utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff");
        [SortingGrid("LocalDateTime", IsVisible = false)]
        public System.DateTime LocalDateTime => _model.ProductionDateTime_Utc.ToLocalTime();
        [SortingGrid("Category")]
        public string Category => _model.Facility.GetDescription();
        [SortingGrid("Severity Level")]
        public string SeverityLevel => _model.SeverityLevel.GetDescription();
        [SortingGrid("Message")]
        public string Message => _model.TextLog;
        [SortingGrid("IsSelected", IsVisible = false)]
        public bool IsSelected { get; set; }
        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId => _model.Id.ToString();
    }
}
