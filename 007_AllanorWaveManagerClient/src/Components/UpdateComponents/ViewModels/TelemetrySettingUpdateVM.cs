/*
 * Schedule for a telemetry-setting update. When the update is delayed, Validate combines the
 * picked date and time into PredictedDateTime, and otherwise it clears that value, so validation
 * also produces the value that gets sent.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class TelemetrySettingUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize;
        public TelemetrySettingUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        public bool IsDelayed { get; set; }
        public DateTime PredictedDate { get; set; }
        public string PredictedTime { get; set; }
        public DateTime? PredictedDateTime { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (IsDelayed)
            {
                if (string.IsNullOrEmpty(PredictedTime))
                {
                    yield return new ValidationResult(_localize["Time format is required"]);
                }
                // An empty time fails both this check and the one above. A failed parse leaves
                // time at zero, so midnight of the picked date is used below.
                if (!TimeSpan.TryParse(PredictedTime, out var time))
                {
                    yield return new ValidationResult(_localize["Time format is incorrect"]);
                }
                PredictedDateTime = PredictedDate.Date.Add(time);
                // The comparison is against today's midnight, so today at 00:00 fails while today
                // at 09:30 passes.
                if (PredictedDateTime <= DateTime.Now.Date)
                {
                    yield return new ValidationResult(_localize["Date must be in the future"]);
                }
            }
            else
                PredictedDateTime = null;
        }
    }
}
