using Allanor.WaveManager.Shared.Enums;
using System.Collections.Generic;

namespace Allanor.WaveManager.Shared.DeploymentManagers
{
    public class LocalDeploymentManager: IDeploymentManager
    {
        /// <summary>
        /// On premise: no expiry check, a single organisation, and advanced features off.
        /// </summary>
        public bool IsOnPremiseActivated => true;
        public bool AreMultiOrganisationsAllowed => false;
        public bool AreAdvancedUsedFeaturesAllowed => false;

        /// <summary>
        /// In the on premise version, all license features are not active as the license is unique and always coherent
        /// </summary>
        public IEnumerable<ELicenseLevel> GetUnSupportedLicenseLevels()
        {
            // Basic is always active on premise, so it is excluded here. GetSupportedLicenseLevels
            // then returns every other level.
            return new List<ELicenseLevel> { ELicenseLevel.Basic };
        }
    }
}
