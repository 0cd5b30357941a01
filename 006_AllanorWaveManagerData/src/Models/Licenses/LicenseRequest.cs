using Allanor.WaveManager.Shared.Enums;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.Data.Models.Licenses
{
    /// <summary>
    /// Class used to parse a json license and name properties in the same way as Stripe
    /// </summary>
    public class LicenseRequest
    {
        /// <summary>
        /// Fields of a license request as parsed from JSON: level, term in months, renewal state
        /// and requesting user.
        /// </summary>
        public ELicenseLevel Level {get; set;}
        public int DurationMonths {get; set;}
        public EState AutomaticRenewalState {get; set;}
        public string UserName {get;set;}
    }
}
