/*
 * Wraps one notification DTO as a selectable grid row and turns its values into display strings.
 * Id, IsClosed and FormattedId are hidden columns.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.Notifications;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.NotificationComponents.ViewModels
{
    public class NotificationVM : IIsSelectable
    {
        public NotificationVM(NotificationDTO d)
        {
            _model = d;
        }

        [SortingGrid("Id", IsVisible = false)]
        public int Id => _model.Id;

        [SortingGrid("IsSelected", IsVisible = false)]
        public bool IsSelected { get; set; }

        [SortingGrid("IsClosed", IsVisible = false)]
        public bool IsClosed => _model.IsClosed;

        [SortingGrid("Product Id")]
        public string ProductId => _model.ProductId ?? "Application";

        [SortingGrid("Alarm Type")]
        public string AlarmType => _model.AlarmType.GetDescription();

        [SortingGrid("Trigger Date Time")]
        public string TriggerDateTime => _model.TriggerDateTime_Utc?.ToLocalTime().ToString() ?? string.Empty;

        [SortingGrid("Occurrences Number")]
        public int OccurrencesNumber => _model.OccurrencesNumber;

        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId => _model.Id.ToString();

        private NotificationDTO _model;
    }
}
