/*
 * Holds the form values for an IP address update and validates them. The increment must always be
 * above zero. The three address fields must hold valid IPv4 addresses only when DHCP is off.
 * Messages are taken from the localizer given to the constructor.
 */
using Allanor.WaveManager.Shared.Tools;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.ProductAssociationComponents.ViewModels
{
    public class IPAddressUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize { get; set; }
        public bool IsDhcpEnabled { get; set; }
        public string StartingIPAddress { get; set; }
        public int Increment { get; set; }
        public string Mask { get; set; }
        public string Gateway { get; set; }
        public string Password { get; set; }

        public IPAddressUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Zero and negative increments are rejected whatever the DHCP setting.
            if(Increment <= 0)
                yield return new ValidationResult(_localize["Increment must be a positive value"]);

            // When DHCP is on, the address, mask and gateway are not checked, even if they are
            // empty.
            if (!IsDhcpEnabled)
            {
                // Each field is checked on its own, so with DHCP off and all three fields empty,
                // three errors are returned.
                if(string.IsNullOrEmpty(StartingIPAddress) || !IPAddressValidityChecker.IsIPv4AddressValid(StartingIPAddress))
                    yield return new ValidationResult(_localize["Valid IPAddress is required"]);

                if (string.IsNullOrEmpty(Mask) || !IPAddressValidityChecker.IsIPv4AddressValid(Mask))
                    yield return new ValidationResult(_localize["Valid Mask is required"]);

                if (string.IsNullOrEmpty(Gateway) || !IPAddressValidityChecker.IsIPv4AddressValid(Gateway))
                    yield return new ValidationResult(_localize["Valid Gateway is required"]);
            }
        }
    }
}
