/*
 * Decides, for one group assignment, whether its firmware and its configuration template still
 * need deploying. ComputeDeploymentDiff runs two independent checks and packs the results into a
 * DeploymentDiff. Firmware is compared as parsed versions after suffixes are stripped, while
 * configuration is compared as exact hash strings.
 */
using Allanor.WaveManager.Data.Models;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DeploymentServices
{
    public record DeploymentDiff(
        bool NeedsFirmwareUpdate,
        bool NeedsTemplateConfigUpdate)
    {
        /// <summary>
        /// True only when neither firmware nor configuration needs deploying.
        /// </summary>
        public bool IsEmpty => !NeedsFirmwareUpdate && !NeedsTemplateConfigUpdate;
    }

    public static class DeploymentDiffEngine
    {
        public static DeploymentDiff ComputeDeploymentDiff(
            GroupAssignment assignment,
            string? desiredFirmwareVersion,
            string? desiredConfigurationTemplateHash)
        {
            var needsFirmware = ComputeNeedsFirmware(assignment, desiredFirmwareVersion);
            var needsTemplateConfig = ComputeNeedsTemplateConfig(assignment, desiredConfigurationTemplateHash);
            return new DeploymentDiff(needsFirmware, needsTemplateConfig);
        }

        private static bool ComputeNeedsFirmware(GroupAssignment ga, string? desiredFirmwareVersion)
        {
            if (string.IsNullOrEmpty(desiredFirmwareVersion)) return false;
            // If either version fails to parse, including a null last-deployed version, the check
            // is not sufficient, so firmware is reported as needed; for example, current "4.6"
            // against desired "4.7+meta" normalizes to 4.6 < 4.7, giving true.
            return !IsVersionSufficient(ga.LastDeployedFirmwareVersion, desiredFirmwareVersion);
        }

        private static bool ComputeNeedsTemplateConfig(GroupAssignment ga, string? desiredConfigurationTemplateHash)
        {
            // If template has no hash column entry, treat as already at target (nothing to deploy).
            if (string.IsNullOrEmpty(desiredConfigurationTemplateHash)) return false;
            // Plain ordinal, case-sensitive string comparison, so a null last-deployed hash always
            // counts as needing an update.
            return ga.LastDeployedCustomizedConfigurationHash != desiredConfigurationTemplateHash;
        }

        public static bool IsVersionSufficient(string? current, string? minimum)
        {
            return Version.TryParse(Norm(current), out var curVer)
                && Version.TryParse(Norm(minimum), out var minVer)
                && curVer >= minVer;
        }

        // Strip pre-release / build suffix so "4.7@2026.3" and "4.7+meta" both parse as 4.7.
        internal static string? Norm(string? v)
            => v?.Split(new[] { '@', '-', '+' })[0];
    }
}
