/*
 * Holds the license settings for a product association update together with its list of product
 * rows. Defaults are automatic activation and renewal enabled, premium level and one month.
 * Validation checks only the month count.
 */
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.ProductAssociationComponents.ViewModels
{
    public class ProductAssociationUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize;

        public List<ProductAssociationVM> ProductAssociationVMs { get; set; } = new List<ProductAssociationVM>(); 
        public EState AutomaticLicenseActivationState { get; set; } = EState.Enabled;
        /// <summary>
        /// True only when the activation state is Enabled.
        /// </summary>
        public bool IsAutomaticLicenseActivationEnabled => AutomaticLicenseActivationState == EState.Enabled;
        public ELicenseLevel LicenseLevel { get; set; } = ELicenseLevel.PREMIUM_LEVEL;
        /// <summary>
        /// One month is the lowest duration that passes Validate.
        /// </summary>
        public int LicenseDurationMonths { get; set; } = 1;
        public EState AutomaticLicenseRenewalState { get; set; } = EState.Enabled;

        public ProductAssociationUpdateVM(IStringLocalizer localize) 
        {
            _localize = localize;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // The error names LicenseDurationMonths, so a form can show it beside that field.
            if (LicenseDurationMonths < 1)
                yield return new ValidationResult(_localize["You must select a valid number of months"], new[] { nameof(LicenseDurationMonths) });
        }
    }
}
