using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    /// <summary>
    /// Holds the web server settings being edited, with one selection flag per field; only selected
    /// fields are sent, and unselected ones are left unchanged.
    /// </summary>
    public class WebServerUpdateDataVM
    {
        #region Properties

        /// <summary>
        /// Selects the access mode to the web server: HTTP or HTTPS or both
        /// </summary>
        public EWebServerMode WebServerMode { get; set; } = EWebServerMode.OnlyHttp;

        /// <summary>
        /// Indicates if the WebServerMode field is selected in the WebServerUpdateVM.UpdateDataList
        /// </summary>
        public bool IsWebServerModeFieldSelected { get; set; } = false;

        /// <summary>
        /// HTTP port to use (to access the Web Server). The range must be [1 .. 65535]
        /// </summary>
        public int HttpPort { get; set; } = 80;

        /// <summary>
        /// Indicates if the HttpPort field is selected in the WebServerUpdateVM.UpdateDataList
        /// </summary>
        public bool IsHttpPortFieldSelected { get; set; } = false;

        /// <summary>
        /// HTTPS port to use (to access the Web Server). The range must be [1 .. 65535]
        /// </summary>
        public int HttpsPort { get; set; } = 443;

        /// <summary>
        /// Indicates if the HttpsPort field is selected in the WebServerUpdateVM.UpdateDataList
        /// </summary>
        public bool AreHttpsFieldsSelected { get; set; } = false;


        /// <summary>
        /// Used when uploading a PEM file certification (must contain a fullchain.pem and its privkey.pem)
        /// </summary>
        public IBrowserFile? PemCertificationFile { get; set; }

        #endregion

        #region Publics

        /// <summary>
        /// Both counts as HTTP enabled, so HTTP fields stay relevant when the mode is Both.
        /// </summary>
        public bool IsHttpEnabled => WebServerMode == EWebServerMode.OnlyHttp || WebServerMode == EWebServerMode.MixedHttpHttps;

        public bool IsHttpsEnabled => WebServerMode == EWebServerMode.OnlyHttps || WebServerMode == EWebServerMode.MixedHttpHttps;

        public bool HasAnySelectedUpdateField()
        {
            return IsWebServerModeFieldSelected || IsHttpPortFieldSelected || AreHttpsFieldsSelected;
        }

        /// <summary>
        /// Each unselected field becomes null in the request, which separates "do not change" from
        /// a real value such as the default port 80.
        /// </summary>
        public WebServerUpdateRequestDTO GetUpdateRequestDTO()
        {
            return new WebServerUpdateRequestDTO()
            {
                WebServerMode = IsWebServerModeFieldSelected == false ? null : WebServerMode,
                HttpPort = IsHttpPortFieldSelected == false ? null : HttpPort,
                HttpsPort = AreHttpsFieldsSelected == false ? null : HttpsPort
            };
        }


        #endregion

        #region IValidatableObject

        /// <summary>
        /// Checks only selected fields, so an out-of-range port that is not selected never produces
        /// an error.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(IStringLocalizer _localize)
        {
            // HTTP port
            if (IsHttpPortFieldSelected)
            {
                if (HttpPort < 1 || HttpPort > 65535)
                {
                    yield return new ValidationResult(_localize["You must select a valid HTTP port"],
                        new[] { nameof(HttpPort) });
                }
            }

            // The HTTPS flag covers both the port and the certificate, so selecting it requires a
            // PEM file as well as a port in 1..65535.
            if (AreHttpsFieldsSelected)
            {
                if (HttpsPort < 1 || HttpsPort > 65535)
                {
                    yield return new ValidationResult(_localize["You must select a valid HTTPS port"],
                        new[] { nameof(HttpsPort) });
                }
            }

            if (AreHttpsFieldsSelected && PemCertificationFile == null)
            {
                yield return new ValidationResult(_localize["You must select a certification PEM file"],
                    new[] { nameof(PemCertificationFile) });
            }
        }

        #endregion
    }


    /// <summary>
    /// Validates the whole web server update form: field errors come first, then the "nothing
    /// selected" error, then the schedule date.
    /// </summary>
    public class WebServerUpdateVM : IValidatableObject
    {
        #region Properties

        public WebServerUpdateDataVM Data { get; set; } = new WebServerUpdateDataVM();

        /// <summary>
        /// Null means no scheduled date, and in that case the date is not checked.
        /// </summary>
        public DateTime? PredictedDateTime { get; set; } // Date and Time where the update must be sent to the elements

        #endregion

        #region Localization

        private IStringLocalizer _localize;

        #endregion


        #region constructor

        public WebServerUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        #endregion

        #region IValidatableObject

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Data Validation
            foreach (var validationResult in Data.Validate(_localize))
            {
                yield return validationResult;
            }

            // Update fields
            if (Data.HasAnySelectedUpdateField() == false)
            {
                yield return new ValidationResult(_localize["You must specify at least one update item"]);
            }

            // Predicted date and Time
            if (PredictedDateTime != null)
            {
                // Compared with local time, so the date must be stored as local and lie strictly
                // in the future; a value equal to now is rejected.
                if (PredictedDateTime <= DateTime.Now)
                {
                    yield return new ValidationResult(_localize["You must specify a valid update date and time"],
                        new[] { nameof(PredictedDateTime) });
                }
            }
        }

        #endregion
    }
}
