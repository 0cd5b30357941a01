/*
 * Declares the notification service contract with two synchronous handlers, one for notification
 * changes and one for notification setting changes, both given the application context.
 */
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.NotificationServiceInterfaces
{
    public interface INotificationServiceInterface : IOperationalServiceInterface, IInterServiceHttpInterface
    {
        void HandleNotificationChanges(ApplicationContext applicationContext);
        void HandleNotificationSettingChanges(ApplicationContext applicationContext);
    }
}
