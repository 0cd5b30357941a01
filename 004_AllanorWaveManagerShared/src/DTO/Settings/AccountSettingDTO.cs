using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Settings
{
    /// <summary>
    /// Settings for password policy, account lockout and token lifetimes. Data annotations check
    /// that values are present; Validate applies range and cross-field rules.
    /// </summary>
    public class AccountSettingDTO : IValidatableObject
    {
        #region Properties

        /// <summary>
        /// Setting unique identifier
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Is password expiration enabled
        /// If false the password will never expire
        /// </summary>
        public bool IsPasswordExpirationEnabled { get; set; }
        /// <summary>
        /// Password expiration duration (days)
        /// </summary>
        [Required(ErrorMessage = "Please enter a valid value")]
        public int PasswordExpiration_D { get; set; }
        /// <summary>
        /// Password minimum length
        /// </summary>
        [Required(ErrorMessage = "Please enter a valid value")]
        public int PasswordRequiredLength { get; set; }
        /// <summary>
        /// A password must contain a lower case letter ?
        /// </summary>
        public bool IsPasswordLowercaseRequirementEnabled { get; set; }
        /// <summary>
        /// A password must contain an upper case letter ?
        /// </summary>
        public bool IsPasswordUppercaseRequirementEnabled { get; set; }
        /// <summary>
        /// A password must contain a non alphanumeric characters ?
        /// </summary>
        public bool IsPasswordNonAlphanumericRequirementEnabled { get; set; }
        /// <summary>
        /// A password must contain digits ?
        /// </summary>
        public bool IsPasswordDigitRequirementEnabled { get; set; }
        /// <summary>
        /// Maximum failed access attempts (connection)
        /// </summary>
        [Required(ErrorMessage = "Please enter a valid value")]
        public int MaxFailedAccessAttempts { get; set; }
        /// <summary>
        /// Lockout duration (minutes) when the maximum number of failed login attempts is reached
        /// </summary>
        [Required(ErrorMessage = "Please enter a valid value")]
        public int DefaultLockoutTimeSpan_M { get; set; }
        /// <summary>
        /// Validity duration date of user authorization token (minutes) before refresh
        /// </summary>
        [Required(ErrorMessage = "Please enter a valid value")]
        public int AccessTokenExpiration_M { get; set; }
        /// <summary>
        /// Save session duration (minutes). After this time, the user will have to log in again
        /// </summary>
        [Required(ErrorMessage = "Please enter a valid value")]
        public int RefreshTokenExpiration_M { get; set; }

        #endregion

        #region Override methods

        /// <summary>
        /// Implements validation logic for the AccountSettingDTO.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns>A collection of validation results.</returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // The expiration duration is only checked when expiration is enabled, so any value,
            // including zero, passes while expiration is off.
            if (IsPasswordExpirationEnabled && PasswordExpiration_D <= 0) yield return new ValidationResult("The password expiration duration is invalid, must be greater than 1", [nameof(PasswordExpiration_D)]);
            // Zero and negative lengths are rejected. A length of 1 is accepted.
            if(PasswordRequiredLength <= 0) yield return new ValidationResult("The minimum password length is invalid, must be greater than 1", [nameof(PasswordRequiredLength)]);
            if(MaxFailedAccessAttempts <= 0) yield return new ValidationResult("The maximum number of failed access attempts is invalid, must be greater than 1", [nameof(MaxFailedAccessAttempts)]);
            if(DefaultLockoutTimeSpan_M <= 0) yield return new ValidationResult("The lockout duration is invalid, must be greater than 1", [nameof(DefaultLockoutTimeSpan_M)]);
            if(AccessTokenExpiration_M <= 0) yield return new ValidationResult("The maximum authorization token duration is invalid, must be greater than 1", [nameof(AccessTokenExpiration_M)]);
            // The session (refresh) lifetime may equal the access token lifetime but never be
            // shorter. For example, access 15 and refresh 15 passes, while access 15 and refresh
            // 10 fails.
            if(RefreshTokenExpiration_M < AccessTokenExpiration_M) yield return new ValidationResult("The maximum session duration is invalid, it must be greater than the authorization token duration", [nameof(RefreshTokenExpiration_M)]);
        }

        #endregion
    }
}
