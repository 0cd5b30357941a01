/*
 * Declares update hooks for automatic update changes and product deletion. It also sends status
 * setting update requests for many products, all using one license status interval.
 */
using Allanor.WaveManager.Communication.Services.InterServices;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices
{
    public interface IUpdateService : IOperationalService, IInterServiceSignalListener
    {
        public void HandleAutomaticUpdateChanges ();

        public void HandleProductDeletion (string productId);

        public void SendAutomaticMultipleStatusSettingUpdateRequests (IEnumerable<string> productIds, int licenseStatusInterval);
    }
}
