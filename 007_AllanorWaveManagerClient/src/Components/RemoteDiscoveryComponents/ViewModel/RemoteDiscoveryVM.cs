/*
 * Wraps a remote discovery request DTO so an edit form can bind to its IP range and validate it.
 * Both properties read and write the DTO directly, and the explicit cast returns that same DTO.
 * The Required attributes catch missing values. Validate checks that both strings parse as IP
 * addresses and that the range is in order, using the localizer passed to the constructor for its
 * messages.
 */
using Allanor.WaveManager.Client.Helpers;
using Allanor.WaveManager.Shared.DTO.Tools;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;
using System.Net;

namespace Allanor.WaveManager.Client.Components.RemoteDiscoveryComponents.ViewModel
{
    public class RemoteDiscoveryVM : IValidatableObject
    {

        private IStringLocalizer _localize { get; set; }
        private RemoteDiscoveryRequestDTO _model { get; set; }

        public static explicit operator RemoteDiscoveryRequestDTO(RemoteDiscoveryVM vm) => vm._model;

        [Required(ErrorMessage = "The starting Ip must be specified")]
        public string BeginningIP
        {
            get { return _model.BeginningIP; }
            set { _model.BeginningIP = value; }
        }

        [Required(ErrorMessage = "The ending Ip must be specified")]
        public string EndingIP
        {
            get { return _model.EndingIP; }
            set { _model.EndingIP = value; }
        }
        public RemoteDiscoveryVM(RemoteDiscoveryRequestDTO dTO, IStringLocalizer localize)
        {
            _model = dTO;
            _localize = localize;
        }
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // When parsing fails, beginIp is null, which skips the order check further down; a
            // null string fails the parse here as well.
            if (!IPAddress.TryParse(BeginningIP, out IPAddress beginIp))
            {
                yield return new ValidationResult(_localize["The starting IP provided is not an IP"], new[] { "BeginningIP" });
            }
            if (!IPAddress.TryParse(EndingIP, out IPAddress endIp))
            {
                yield return new ValidationResult(_localize["The ending IP provided is not an IP"], new[] { "EndingIP" });
            }
            // Order is compared only when both addresses parsed. The error is tied to EndingIP, so
            // it shows beside that field.
            if (beginIp != null && endIp != null && IPAdressHelper.IsGreater(beginIp, endIp))
            {
                yield return new ValidationResult(_localize["The starting IP is greater than the ending IP"], new[] { "EndingIP" });
            }
        }
    }
}
