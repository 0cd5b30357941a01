/*
 * Form model for changing a product SSID and optionally its security key. Validate both checks the
 * values and fills in a missing new SSID.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;

public class SsidUpdateVM : IValidatableObject
{
    private IStringLocalizer _localize { get; set; }
    public SsidUpdateVM(IStringLocalizer localize)
    {
        _localize = localize;
    }
    [Required]
    public string OldSsid { get; set; }
    public string NewSsid { get; set; }
    public bool CanModifySecurityKey { get; set; }
    public string SecurityKey { get; set; } = "";
    public string SecurityKeyMode { get; set; } = "1";

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (string.IsNullOrEmpty(OldSsid))
        {
            yield return new ValidationResult(_localize["Old Ssid must be specified"], new[] { nameof(OldSsid) });
        }
        else if(string.IsNullOrEmpty(NewSsid))
        {
            // An empty new SSID means keep the old one, so the old SSID is copied in and then goes
            // through the length check below.
            NewSsid = OldSsid;
        }
        // When OldSsid is empty, an empty NewSsid also fails here, giving two messages.
        if (string.IsNullOrEmpty(NewSsid) || NewSsid.Length > 32)
        {
            yield return new ValidationResult(_localize["Ssid must have between 1 and 32 characters"], new[] { nameof(NewSsid) });
        }
        if (CanModifySecurityKey && SecurityKeyMode != "1")
        {
            // The key is checked only when it may be changed and the mode is anything other than
            // "1": a 7-character key fails, and keys of 8 to 63 characters pass.
            if (SecurityKey.Length < 8 || SecurityKey.Length > 63)
            {
                yield return new ValidationResult(_localize["Key must have between 8 and 63 characters"], new[] { nameof(SecurityKey) });
            }
        }
    }
}
