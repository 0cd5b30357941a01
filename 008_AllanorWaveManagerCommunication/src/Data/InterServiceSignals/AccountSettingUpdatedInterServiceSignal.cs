/*
 * Empty signal whose only data is its id, the runtime class name from GetType().Name.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceSignals;

public class AccountSettingUpdatedInterServiceSignal : IInterServiceSignal
{
    #region Implementation of IInterServiceSignal

    public string GetId()
    {
        return GetType().Name;
    }

    #endregion
}
