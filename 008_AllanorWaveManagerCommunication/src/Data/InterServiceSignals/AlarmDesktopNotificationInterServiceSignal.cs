/*
 * Carries an alarm setting id, a product id and a description for a desktop notice; GetId returns
 * the runtime class name.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceSignals;

public class AlarmDesktopNotificationInterServiceSignal : IInterServiceSignal
{
    #region Public properties

    public int AlarmSettingId { get; set; }
    public string? ProductId { get; set; }
    public string? Description { get; set; }

    #endregion
    
    #region Implementation of IInterServiceSignal

    public string GetId()
    {
        return GetType().Name;
    }

    #endregion
}
