/*
 * Validates a password change request through data annotations and IValidatableObject. The
 * attributes require all four fields and require the confirmation to equal NewPassword. Validate
 * also rejects a new password that is the same as the old one.
 */
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Users;

/// <summary>
/// Data transfer object used for the user password update request
/// </summary>
public class UserPasswordUpdateRequestDTO : IValidatableObject
{
    [Required(ErrorMessage = "Please enter the username (email)")]
    public string UserName { get; set; }
    [Required(ErrorMessage = "Please enter the old password")]
    [DataType(DataType.Password)]
    public string OldPassword { get; set; }
    [Required(ErrorMessage = "Please enter the new password")]
    [DataType(DataType.Password)]
    public string NewPassword { get; set; }
    [Required(ErrorMessage = "Please confirm the new password")]
    [DataType(DataType.Password)]
    [Compare("NewPassword", ErrorMessage = "The password field confirmation does not match")]
    public string ConfirmNewPassword { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Uses ordinal == comparison, so a new password that differs only in letter case is
        // accepted; the error is attached to the NewPassword member.
        if (OldPassword == NewPassword)
        {
            yield return new ValidationResult("The new password cannot be the same as to the old password", new[] { nameof(NewPassword) });
        }
    }
}
