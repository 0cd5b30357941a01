/*
 * Deployment settings for the cloud variant: not on-premise, with multiple organisations and
 * advanced features allowed.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Collections.Generic;

namespace Allanor.WaveManager.Shared.DeploymentManagers
{
    public class AwsDeploymentManager: IDeploymentManager
    {
        public bool IsOnPremiseActivated => false;
        public bool AreMultiOrganisationsAllowed => true;
        public bool AreAdvancedUsedFeaturesAllowed => true;

        /// <summary>
        /// In the cloud version, all license features are active
        /// </summary>
        public IEnumerable<ELicenseLevel> GetUnSupportedLicenseLevels()
        {
            // An empty list makes the interface's default GetSupportedLicenseLevels return every
            // ELicenseLevel value.
            return new List<ELicenseLevel>();
        }

    }
}
