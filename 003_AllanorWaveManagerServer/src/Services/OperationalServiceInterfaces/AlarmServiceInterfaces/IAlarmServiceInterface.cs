/*
 * Contract for the alarm service, adding to the shared lifecycle one call that handles changed
 * alarm settings for an ApplicationContext.
 */
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.AlarmServiceInterfaces
{
    public interface IAlarmServiceInterface : IOperationalServiceInterface, IInterServiceHttpInterface
    {   
        void HandleAlarmSettingChanges(ApplicationContext applicationContext);
    }
}
