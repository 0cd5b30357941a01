/*
 * Form model for a network interface update: Filter chooses which interfaces are targeted, Data
 * holds the settings to apply and PredictedDateTime the optional schedule. Validate checks them in
 * that order.
 */
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class NetworkInterfaceUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize { get; set; }

        public NetworkInterfaceUpdateFilterVM Filter { get; set; } = new();
        public DateTime? PredictedDateTime { get; set; }
        public NetworkInterfaceDataVM Data { get; set; } = new()
        {
            IsSelectionActivated = true
        };

        public NetworkInterfaceUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (!Filter.HasAnySelectedUpdateField())
            {
                yield return new ValidationResult(_localize["You must specify at least one selection criteria"]);
            }

            // Field errors from Data are reported only when at least one field is picked, so the
            // form never shows both the empty-selection message and field errors from Data.
            if (!Data.HasAnySelectedField())
            {
                yield return new ValidationResult(_localize["You must specify at least one update item"]);
            }
            else
            {
                foreach (var validationResult in Data.Validate(_localize))
                {
                    yield return validationResult;
                }
            }

            // A null date skips the check; a time equal to or before the local current time is
            // rejected.
            if (PredictedDateTime != null && PredictedDateTime <= DateTime.Now)
            {
                yield return new ValidationResult(_localize["You must specify a valid update date and time"], [nameof(PredictedDateTime)]);
            }
        }
    }
}
