/*
 * Carries an optional group id that may be null; GetId returns the runtime class name, so a
 * subclass would report its own.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceSignals;

public class DeploymentUpdatedInterServiceSignal : IInterServiceSignal
{
    #region Public properties

    public int? GroupId { get; set; }

    #endregion
    
    #region Implementation of IInterServiceSignal

    public string GetId()
    {
        return GetType().Name;
    }

    #endregion
}
