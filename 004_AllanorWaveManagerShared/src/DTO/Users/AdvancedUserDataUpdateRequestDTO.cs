/*
 * Holds an administrator's edit of a user account: username, phone, validity end, names, company
 * and role. Data annotations check each field alone, then Validate adds one cross-field rule that
 * rejects a validity end for the administrator role. An empty phone string is stored as null, so
 * the Phone check sees the number as absent rather than invalid.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Tools;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.Shared.DTO.Users
{
    public class AdvancedUserDataUpdateRequestDTO : IValidatableObject
    {
        [Required(ErrorMessage = "Please enter the username (email)")]
        public string UserName { get; set; }

        private string? _phoneNumber;
        [Phone(ErrorMessage = "Please enter a valid phone number")]
        public string? PhoneNumber { get => _phoneNumber; set => _phoneNumber = (value == "") ? null : value; }
        [JsonConverter(typeof(UtcTimestampConverter))]
        public DateTime? ValidityEndDateTime_Utc { get; set; }

        /// <summary>
        /// A letter first, then up to 49 letters, spaces, hyphens or apostrophes (1 to 50
        /// characters): "Anne-Marie" passes, "3Com" fails, and the empty default is not tested
        /// against the pattern.
        /// </summary>
        [RegularExpression("^[\\p{L}][\\p{L} \\-']{0,49}$", ErrorMessage = "Please enter a valid first name")]
        public string FirstName { get; set; } = string.Empty;
        [RegularExpression("^[\\p{L}][\\p{L} \\-']{0,49}$", ErrorMessage = "Please enter a valid last name")]
        public string LastName { get; set; } = string.Empty;
        [RegularExpression("^[\\p{L}][\\p{L} \\-']{0,49}$", ErrorMessage = "Please enter a valid company name")]
        public string CompanyName { get; set; } = string.Empty;

        [Required(ErrorMessage = "Please enter the user role")]
        public string Role { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Role is compared as text, so it must equal the administrator member's Description
            // exactly, case included.
            if (Role == EUserRole.Administrator.GetDescription())//If the user is Administrator, no validity end date can be set.
            {
                if (ValidityEndDateTime_Utc != null)
                {
                    yield return new ValidationResult("The administrator user cannot have a validity end datetime", new[] { "ValidityEndDateTime_Utc" });
                }
            }
        }
    }
}
