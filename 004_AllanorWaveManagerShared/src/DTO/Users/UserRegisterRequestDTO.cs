/*
 * Validates a user registration request with data annotations and IValidatableObject. The UserName
 * and PhoneNumber setters turn an empty string into null, so Required then rejects an empty email,
 * and Phone accepts an empty phone number instead of failing it. System.Text.Json reads and writes
 * ValidityEndDateTime_Utc through UtcTimestampConverter. Validate also compares Password with
 * ConfirmPassword and reports a mismatch on ConfirmPassword.
 */
using Allanor.WaveManager.Shared.Tools;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.Shared.DTO.Users;

/// <summary>
/// Data transfer object used for the user registering request
/// </summary>
public class UserRegisterRequestDTO : IValidatableObject
{
    [Required(ErrorMessage = "Email address is required")]
    [EmailAddress(ErrorMessage = "Please enter a valid email address")]
    public string? UserName
    {
        get => _email;
        set
        {
            // Only the exact empty string is mapped to null; a whitespace value such as " " is
            // stored as given.
            if (value == "")
            {
                _email = null;
                return;
            }
            _email = value;
        }
    }
    private string? _email;
    public string LastName { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    [Phone(ErrorMessage = "Please enter a valid phone number")]
    public string? PhoneNumber
    {
        get => _phoneNumber;
        set
        {
            if (value == "")
            {
                _phoneNumber = null;
                return;
            }
            _phoneNumber = value;
        }
    }
    private string? _phoneNumber;
    [JsonConverter(typeof(UtcTimestampConverter))]
    public DateTime? ValidityEndDateTime_Utc { get; set; }
    [Required(ErrorMessage = "Please enter the user role")]
    public string? Role { get; set; }
    [Required(ErrorMessage = "Please enter the user password")]
    [DataType(DataType.Password)]
    public string? Password { get; set; }
    [Required(ErrorMessage = "Please confirm the user password")]
    [DataType(DataType.Password)]
    [Compare("Password", ErrorMessage = "The password field confirmation does not match")]
    public string? ConfirmPassword { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Two null values compare equal here, so a pair of missing passwords is left for Required
        // to report.
        if (Password != ConfirmPassword)
        {
            yield return new ValidationResult("The password confirmation does not match", new[] { nameof(ConfirmPassword) });
        }
    }
}
