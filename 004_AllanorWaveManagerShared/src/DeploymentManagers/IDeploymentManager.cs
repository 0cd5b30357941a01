using Allanor.WaveManager.Shared.Enums;
using System.Collections.Generic;
using System.Linq;

namespace Allanor.WaveManager.Shared.DeploymentManagers
{
    /// <summary>
    /// Interface used to know the platform deployment type (AWS or Local)
    /// </summary>
    public interface IDeploymentManager
    {
        /// <summary>
        /// If false, the license is checked against the expiration date. Otherwise, no check is needed.
        /// </summary>
        public bool IsOnPremiseActivated { get; }
        /// <summary>
        /// In WaveManager Cloud, multiple organisations are a plan option while, in On-Premise version, they are always allowed
        /// </summary>
        public bool AreMultiOrganisationsAllowed { get; }
        /// <summary>
        /// In WaveManager Cloud, multiple rolling, periodic rebooot and high frequency are a plan option while, in On-Premise version, they are always allowed
        /// </summary>

        public bool AreAdvancedUsedFeaturesAllowed { get; }

        /// <summary>
        /// In WaveManager Cloud, all license options are available so no unsupported license level (as it is a plan option). In On-Premise version, Basic license is always active so cannot be used.
        /// </summary>
        public IEnumerable<ELicenseLevel> GetUnSupportedLicenseLevels();

        /// <summary>
        /// Returns all license levels except the unsupported ones.
        /// </summary>
        public IEnumerable<ELicenseLevel> GetSupportedLicenseLevels()
        {
            // A default interface method, so implementations get it without overriding it. It
            // lists every declared value, so a level added to ELicenseLevel becomes supported
            // unless an implementation lists it as unsupported.
            var allLicenseLevels = Enum.GetValues(typeof(ELicenseLevel)).Cast<ELicenseLevel>();
            // Fetched once and reused in the filter. A lazy result would still be enumerated again
            // for each level tested.
            var unsupportedLicenseLevels = GetUnSupportedLicenseLevels();

            // Returns a lazy sequence in declaration order that is re-evaluated on each
            // enumeration. Example: with only Basic unsupported, every level except Basic is
            // returned.
            return allLicenseLevels.Where(ll => !unsupportedLicenseLevels.Contains(ll));

        }
    }
}
