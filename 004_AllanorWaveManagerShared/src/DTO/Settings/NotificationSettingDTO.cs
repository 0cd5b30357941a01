using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Allanor.WaveManager.Shared.DTO.Settings
{
    /// <summary>
    /// Notification channel and SMTP settings. The receiving address is checked by attribute, the
    /// port by Validate.
    /// </summary>
    public class NotificationSettingDTO : IValidatableObject
    {
        #region Constructors

        /// <summary>
        /// Needed for deserialization and object initializers, since a copy constructor is also
        /// declared.
        /// </summary>
        public NotificationSettingDTO() { }

        /// <summary>
        /// Initializes a new instance of <see cref="NotificationSettingDTO"/> class by copying the properties of the
        /// specified <see cref="NotificationSettingDTO"/> object.
        /// </summary>
        /// <remarks>Only properties with matching names and compatible types are copied. Properties that
        /// do not exist on both the source and target objects are ignored.</remarks>
        /// <param name="notificationSettingDTO">An object of type <see cref="NotificationSettingDTO"/> whose property values are copied to the new instance.
        /// Must not be <see langword="null"/>.</param>
        public NotificationSettingDTO(NotificationSettingDTO notificationSettingDTO)
        {
            // Reflection copy driven by the source's runtime properties, matched by name on the
            // target.
            var sourceProperties = notificationSettingDTO.GetType().GetProperties();
            foreach (var sourceProp in sourceProperties)
            {
                var targetProp = this.GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();
                if (targetProp != null && targetProp.GetType().Name == sourceProp.GetType().Name)
                {
                    // SMTP credential strings are copied by reference into the new instance.
                    targetProp.SetValue(this, sourceProp.GetValue(notificationSettingDTO));
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting unique identifier
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Is notification enabled ?
        /// </summary>
        public bool IsNotificationEnabled { get; set;}
        /// <summary>
        /// Is desktop notification enabled ?
        /// </summary>
        public bool IsDesktopNotificationEnabled { get; set; }
        /// <summary>
        /// Is email notification enabled ?
        /// </summary>
        public bool IsEmailNotificationEnabled { get; set; }
        /// <summary>
        /// SMTP server name or IPv4
        /// </summary>
        public string SmtpServerName { get; set; }
        /// <summary>
        /// SMTP server port
        /// </summary>
        public int SmtpPort { get; set; }
        /// <summary>
        /// Is SMTP over SSL required ?
        /// </summary>
        public bool IsSmtpSSLRequired { get; set; }
        /// <summary>
        /// Is SMTP authentication required ?
        /// </summary>
        public bool IsSmtpAuthenticationRequired { get; set; }
        /// <summary>
        /// SMTP authentication username
        /// </summary>
        public string SmtpUsername { get; set; }
        /// <summary>
        /// SMTP authentication password
        /// </summary>
        public string SmtpPassword { get; set; }
        /// <summary>
        /// Sending email address
        /// </summary>
        public string SmtpEmailFrom { get; set; }
        /// <summary>
        /// Receiving email address
        /// </summary>
        [EmailAddress(ErrorMessage = "Please enter a valid receiving email address")]
        public string SmtpEmailTo { get; set; }

        #endregion


        /// <summary>
        /// Validates the notification settings and returns any validation errors.
        /// </summary>
        /// <param name="validationContext">The context in which the validation is performed.</param>
        /// <returns>A collection of validation results containing any validation errors for the notification settings.</returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Accepts 0 through 65535. Values outside that range yield an error attached to
            // SmtpPort.
            if (SmtpPort < 0 || SmtpPort > 65535) yield return new ValidationResult("The SMTP port (Notifications) must be between 1 and 65535", [nameof(SmtpPort)]);
        }

    }
}
