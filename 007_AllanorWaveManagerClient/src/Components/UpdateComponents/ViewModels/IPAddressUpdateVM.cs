/*
 * Form model for assigning IP settings to products. Its Validate always checks the increment, and
 * checks the static address fields only when DHCP is off.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class IPAddressUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize { get; set; }
        public IPAddressUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }
        public bool IsDhcpEnabled { get; set; }
        public string StartingIPAddress { get; set; }
        public int Increment { get; set; }
        public string Mask { get; set; }
        public string Gateway { get; set; }
        public string Password { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Increment is checked even under DHCP, so 0 or a negative value fails either way
            // while 1 passes.
            if (Increment <= 0)
            {
                yield return new ValidationResult(_localize["Increment must be a positive value"]);
            }
            // With DHCP off, each empty address, mask or gateway adds its own message, so three
            // blanks yield three results. Only emptiness is tested here, not format.
            if(!IsDhcpEnabled)
            {
                if (string.IsNullOrEmpty(StartingIPAddress))
                {
                    yield return new ValidationResult(_localize["IPAddress is required"]);
                }
                if (string.IsNullOrEmpty(Mask))
                {
                    yield return new ValidationResult(_localize["Mask is required"]);
                }
                if (string.IsNullOrEmpty(Gateway))
                {
                    yield return new ValidationResult(_localize["Gateway is required"]);
                }
            }
           
        }
    }
}
