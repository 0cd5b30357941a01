/*
 * Holds the choices for updating a product license, defaulting to Enterprise level, one month and
 * automatic renewal enabled. As an IValidatableObject it adds two checks, with messages from the
 * injected localizer: the level must be Basic or Enterprise, and the duration must be at least one
 * month. Both checks can fail at once; for example, DurationMonths 0 yields one result naming
 * DurationMonths.
 */
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;
public class ProductLicenseUpdateVM: IValidatableObject
{
    private IStringLocalizer _localize;

    public ELicenseLevel LicenseLevel { get; set; } = ELicenseLevel.Enterprise;

    public int DurationMonths { get; set; } = 1;

    public EState AutomaticRenewalState { get; set; } = EState.Enabled;

    public ProductLicenseUpdateVM(IStringLocalizer localize)
    {
        _localize = localize;
    }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (LicenseLevel != ELicenseLevel.Basic && LicenseLevel != ELicenseLevel.Enterprise)
            yield return new ValidationResult(_localize["You must select a valid license level"], new[] { nameof(LicenseLevel) });
        if (DurationMonths < 1)
            yield return new ValidationResult(_localize["You must select a valid number of months"], new[] { nameof(DurationMonths) });
    }
}
