/*
 * Declares notification hooks for product deletion by id and for each new BaseNotification, on top
 * of the shared lifecycle and signal listening.
 */
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Notifications;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.NotificationServices
{
    public interface INotificationService : IOperationalService, IInterServiceSignalListener
    {
        public void HandleProductDeletion (string productId);

        public void HandleNewNotification (BaseNotification baseNotification);
    }
}
