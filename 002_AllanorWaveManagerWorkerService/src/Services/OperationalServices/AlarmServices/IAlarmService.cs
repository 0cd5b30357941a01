/*
 * Declares the hooks through which the alarm service is told about product events, such as
 * deletion, configuration, reachability, signal, storage, license and reboot changes. Every hook
 * returns void, so callers get no result back.
 */
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.AlarmServices
{
    public interface IAlarmService : IOperationalService, IInterServiceSignalListener
    {
        public void HandleProductDeletion (string productId);

        public void HandleProductConfigurationChanges (Product product);

        public void HandleProductReachabilityChanges (Product product);

        public void HandleWirelessInterfaceSignalChanges (Product product, WirelessInterface wirelessInterface);

        public void HandleProductStorageChanges (Product product);

        /// <summary>
        /// This handler takes no product and receives a single UTC date that concerns the license
        /// as a whole.
        /// </summary>
        public void HandleLicenseDepletionDateTime(DateTime licenseDepletionDateTime_Utc);

        public void HandleProductLicenseExpiration (Product product, DateTime productLicenseExpiration_Utc);

        public void HandleProductReboot(Product product);
    }
}
