/*
 * Tells other services which stores were reset: operational data, big data or both; GetId returns
 * the runtime class name.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceSignals;

public class DatabaseResetInterServiceSignal : IInterServiceSignal
{
    #region Public properties

    public bool IsOperationalDataReset { get; set; }
    public bool IsBigDataReset { get; set; }

    #endregion
    
    #region Implementation of IInterServiceSignal

    public string GetId()
    {
        return GetType().Name;
    }

    #endregion
}
