/*
 * Holds the fields of a license request form, checked by data annotations. Company, contact, email
 * and unique machine id are required, email and phone must match their formats, and address is
 * optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;

public class LicenceRequestVM
{
    [Required(ErrorMessage = "Company is required")]
    public string Company { get; set; }

    [Required(ErrorMessage = "Contact is required")]
    public string Contact { get; set; }

    /// <summary>
    /// Phone is not Required, and PhoneAttribute treats null as valid, so only a non-empty value is
    /// format-checked.
    /// </summary>
    [Phone(ErrorMessage = "Invalid phone number format")]
    public string Phone { get; set; }

    [Required(ErrorMessage = "Email is required")]
    [EmailAddress(ErrorMessage = "Invalid email format")]
    public string Email { get; set; }

    public string MailTo { get; set; } = "sales@vendor.example";

    [Required(ErrorMessage = "Unique machine Id is required")]
    public string UniqueMachineId { get; set; }

    public string? Address { get; set; }

    /// <summary>
    /// Defaults to 1 so a fresh form passes; 0 or any negative value fails the range.
    /// </summary>
    [Range(1, int.MaxValue, ErrorMessage = "Number of routers must be greater than 0")]
    public int RoutersNumber { get; set; } = 1;

    // Validation personnalisée
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Repeats the Range rule: a RoutersNumber of 0 yields one result naming RoutersNumber.
        if (RoutersNumber < 1)
            yield return new ValidationResult(
                "Number of routers must be greater than 0",
                new[] { nameof(RoutersNumber) });
    }
}
